/*
 * Fills in building metadata on a footprint curve and writes it back into the curve's user
 * dictionary, together with an amenity record. Floors, residential and office population and
 * height are each inferred from whatever values are present. Each Parse method keeps a stored
 * value when it is valid, and otherwise derives one from other keys or from the public static
 * defaults. ParseBuildingCurve stores floors first, because office population and height read that
 * stored floor count.
 */
using Rhino.Collections;
using Rhino.Geometry;

namespace Prisarix.Core
{
    public class BuildingParser
    {
        /// <summary>
        /// These defaults are mutable statics, so changing one affects every later parse.
        /// </summary>
        public static int DEFAULT_FLOORS = 1;
        public static double DEFAULT_HEIGHT_PER_FLOOR = 3.5;

        public static double DEFAULT_RESIDENTIAL_AREA = 250;
        public static double DEFAULT_RESIDENTIAL_AREA_PER_PERSON = 18.58;
        public static double DEFAULT_OFFICE_AREA = 0;
        public static double DEFAULT_OFFICE_AREA_PER_PERSON = 3;
        public static double DEFAULT_LOGISTICS_AREA_PROPORTION = 0.2;

        public static Curve ParseBuildingCurve(Curve curve, Metadata metadata, ArchivableDictionary amenities)
        {
            // Clearing first drops any previous entries on the curve. Metadata and amenities are
            // then stored under their top-level keys, and the same curve instance is returned.
            curve.UserDictionary.Clear();

            /* Parse amenities */
            if (TryParseAmenity(metadata, out var amenityDict))
            {
                // The caller's amenities dictionary is changed in place. A building tagged with an
                // amenity contributes a copy of its whole metadata under the key default.
                amenities.Set("default", amenityDict);
            }

            /* Calculate floors inferring default if not given */
            metadata.Set(Key.FLOORS, ParseFloors(metadata));

            /* Calculate residential population inferring default if not given */
            metadata.Set(Key.RESIDENTIAL_POPULATION, ParseResidentialPopulation(metadata, curve));

            /* Calculate office population inferring default if not given */
            metadata.Set(Key.OFFICE_POPULATION, ParseOfficePopulation(metadata));

            /* Calculate building height inferring default if not given */
            metadata.Set(Key.HEIGHT, ParseHeight(metadata));

            /* Set metadata and amenities into geometry */
            curve.UserDictionary.Set(Key.METADATA, metadata);
            curve.UserDictionary.Set(Key.AMENITIES, amenities);

            return curve;
        }

        /// <summary>
        /// floors is truncated to int before multiplying. Example: area 250, 18.58 per person,
        /// logistics 0.2 and 2 floors give 250 * 2 * 0.8 / 18.58 ≈ 21.5, returned as 21.
        /// </summary>
        public static int CalculatePopulation(double area, double areaPerPerson, double logProp, double floors = 1)
        {
            return (int)(area * (int)floors * (1 - logProp) / areaPerPerson);
        }

        public static bool TryParseAmenity(ArchivableDictionary metadata, out ArchivableDictionary amenityOutput)
        {
            if (metadata.ContainsKey(Key.AMENITY))
            {
                amenityOutput = metadata.Clone();
                return true;
            }
            else
            {
                amenityOutput = null;
                return false;
            }
        }

        /// <summary>
        /// The keys in Key.FLOORS_INPUT are tried in order, and the first numeric one wins.
        /// Otherwise floors come from height: height 10 gives (int)(10 / 3.5) = 2. With neither key
        /// present, DEFAULT_FLOORS is used.
        /// </summary>
        public static int ParseFloors(Metadata metadata)
        {
            foreach (var key in Key.FLOORS_INPUT)
            {
                if (metadata.TryGetNumber(key, out double floors))
                {
                    return (int)floors;
                }
            }

            if (metadata.TryGetNumber(Key.HEIGHT, out double height))
            {
                return (int)(height / DEFAULT_HEIGHT_PER_FLOOR);
            }

            return DEFAULT_FLOORS;
        }

        public static int ParseResidentialPopulation(Metadata metadata, Curve curve)
        {
            if (metadata.TryGetNumber(Key.RESIDENTIAL_POPULATION, out double populationNumber) && populationNumber >= 0)
            {
                return (int)populationNumber;
            }
            else
            {
                var floors = ParseFloors(metadata);

                // The !(x >= 0) form also rejects NaN, so negative or NaN inputs fall back to
                // defaults. A missing area uses the plan area of a closed curve, or the fixed
                // default area for an open one.
                if (!metadata.TryGetNumber(Key.RESIDENTIAL_AREA, out double area) || !(area >= 0))
                {
                    area = curve.IsClosed ? AreaMassProperties.Compute(curve).Area : DEFAULT_RESIDENTIAL_AREA;
                }
                if (!metadata.TryGetNumber(Key.RESIDENTIAL_AREA_PER_PERSON, out double areaPerPerson) || !(areaPerPerson >= 0))
                {
                    areaPerPerson = DEFAULT_RESIDENTIAL_AREA_PER_PERSON;
                }
                if (!metadata.TryGetNumber(Key.LOGISTICS_AREA_PROPORTION, out double logisticsProportion) || !(logisticsProportion >= 0))
                {
                    logisticsProportion = DEFAULT_LOGISTICS_AREA_PROPORTION;
                }
                return CalculatePopulation(area, areaPerPerson, logisticsProportion, floors);
            }
        }

        public static int ParseOfficePopulation(Metadata metadata)
        {
            if (metadata.TryGetNumber(Key.OFFICE_POPULATION, out double populationNumber) && populationNumber >= 0)
            {
                return (int)populationNumber;
            }
            else
            {
                // Office area defaults to 0, so a building without office_area gets an office
                // population of 0.
                if (!metadata.TryGetNumber(Key.FLOORS, out double floors) || !(floors > 0))
                {
                    floors = 1;
                }
                if (!metadata.TryGetNumber(Key.OFFICE_AREA, out double area) || !(area >= 0))
                {
                    area = DEFAULT_OFFICE_AREA;
                }
                if (!metadata.TryGetNumber(Key.OFFICE_AREA_PER_PERSON, out double areaPerPerson) || !(areaPerPerson >= 0))
                {
                    areaPerPerson = DEFAULT_OFFICE_AREA_PER_PERSON;
                }
                if (!metadata.TryGetNumber(Key.LOGISTICS_AREA_PROPORTION, out double logisticsProportion) || !(logisticsProportion >= 0))
                {
                    logisticsProportion = DEFAULT_LOGISTICS_AREA_PROPORTION;
                }
                return CalculatePopulation(area, areaPerPerson, logisticsProportion, floors);
            }
        }

        public static double ParseHeight(Metadata metadata)
        {
            // Only a positive stored height is kept. Otherwise, for example, 3 floors at the
            // default 3.5 per floor give 10.5.
            if (metadata.TryGetNumber(Key.HEIGHT, out double height) && height > 0)
            {
                return height;
            }
            else
            {
                if (!metadata.TryGetNumber(Key.FLOORS, out double floors) || !(floors > 0))
                {
                    floors = DEFAULT_FLOORS;
                }
                if (!metadata.TryGetNumber(Key.HEIGHT_PER_FLOOR, out double heightPerFloor) || !(heightPerFloor > 0))
                {
                    heightPerFloor = DEFAULT_HEIGHT_PER_FLOOR;
                }
                return heightPerFloor * floors;
            }
        }
    }
}
