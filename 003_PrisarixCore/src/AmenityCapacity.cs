/*
 * Estimates how many people an amenity holds for an activity key. When a floor area is given, the
 * usable part left after removing a logistics share is divided by an area-per-person figure.
 * Without an area, a fixed default capacity for the activity is used. Both lookup tables are
 * filled once by the static constructor, before any member runs.
 */
using System.Collections.Generic;

namespace Prisarix.Core
{
    public static class AmenityCapacity
    {
        private static Dictionary<string, double> _areaPerPersonByActivity;

        private static Dictionary<string, int> _defaultCapacityByActivity;

        /// <summary>
        /// An unknown activity gets 1 area unit per person, so Calculate then counts one person per
        /// unit of usable area.
        /// </summary>
        public static double AreaPerPerson(string activity)
        {
            return _areaPerPersonByActivity.ContainsKey(activity) ? _areaPerPersonByActivity[activity] : 1;
        }

        static AmenityCapacity()
        {
            _areaPerPersonByActivity = new Dictionary<string, double>()
            {
                { "post_office", 4.65 },
                { "bank", 4.65 },
                { "cinema", 0.6 },
                { "theatre", 0.6 },
                { "arts_centre", 2.78 },
                { "department_store", 1.39 },
                { "supermarket", 2 },
                { "convenience", 1.39 },
                { "hardware", 1.39 },
                { "pharmacy", 1.39 },
                { "restaurant", 1.5 },
                { "fast_food", 1.0 },
                { "cafe", 1.0 },
                { "bar_pub", 1.39 },
                { "clothes", 2 },
                { "books", 1.39 },
                { "beauty", 1.39 },
                { "shoes", 1.39 },
            };

            _defaultCapacityByActivity = new Dictionary<string, int>()
            {
                { "post_office", 15 },
                { "bank", 15 },
                { "cinema", 248 },
                { "theatre", 215 },
                { "arts_centre", 20 },
                { "department_store", 78 },
                { "supermarket", 32 },
                { "convenience", 39 },
                { "hardware", 50 },
                { "pharmacy", 42 },
                { "restaurant", 35 },
                { "fast_food", 36 },
                { "cafe", 50 },
                { "bar_pub", 47 },
                { "clothes", 21 },
                { "books", 26 },
                { "beauty", 27 },
                { "shoes", 38 },
            };
        }

        /// <summary>
        /// Example: a supermarket with area 500 and the default proportion 0.2 gives 500 * 0.8 / 2
        /// = 200, and the int cast truncates toward zero. An area of 0 or less switches to the
        /// default table, where an unknown activity yields 0.
        /// </summary>
        public static int Calculate(string activity, double area = 0, double logisticsAreaProportion = 0.2)
        {
            if (area > 0)
            {
                return (int)(area * (1 - logisticsAreaProportion) / AreaPerPerson(activity));
            } else
            {
                if (_defaultCapacityByActivity.TryGetValue(activity, out int capacity))
                {
                    return capacity;
                } else
                {
                    return 0;
                }
            }
        }
    }
}
