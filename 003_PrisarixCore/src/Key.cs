/*
 * Shared string keys for building and entity metadata. METADATA and AMENITIES name the top-level
 * entries in a geometry's user dictionary, and the other keys name values inside the metadata.
 */
namespace Prisarix.Core
{
    public static class Key
    {
        /* TOP LEVEL KEYS */
        public static string METADATA = "metadata";
        public static string AMENITIES = "amenities";

        /* KEYS */
        public static string NAME = "name";
        /// <summary>
        /// These are mutable static fields read on each use, so reassigning one changes every later
        /// lookup.
        /// </summary>
        public static string RESIDENTIAL_POPULATION = "residential_population";
        public static string OFFICE_POPULATION = "office_population";
        public static string RESIDENTIAL_AREA = "residential_area";
        public static string RESIDENTIAL_AREA_PER_PERSON = "residential_area_per_person";
        public static string OFFICE_AREA = "office_area";
        public static string OFFICE_AREA_PER_PERSON = "office_area_per_person";
        public static string LOGISTICS_AREA_PROPORTION = "logistics_area_proportion";
        public static string FLOORS = "floors";
        public static string HEIGHT = "height";
        public static string HEIGHT_PER_FLOOR = "height_per_floor";

        public static string AMENITY = "amenity";
        public static string SHOP = "shop";

        public static string ID = "id";
        public static string PLACE_ID = "place_id";
        public static string AMENITY_CAPACITY = "amenity_capacity";
        public static string BUILDING_AREA = "building_area";

        /// <summary>
        /// Alternative tag names for a floor count, tried in this order by
        /// BuildingParser.ParseFloors; the first that holds a number wins.
        /// </summary>
        public static string[] FLOORS_INPUT = { "floors", "levels", "num_floors", "building:levels" };
    }
}
