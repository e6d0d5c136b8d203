/*
 * Holds the program's shared constants and lookup tables as public statics: data-layer and
 * file-name keys, census, OSM and transit tag names, ordered model input names, COUNT_* sizes for
 * seasons, time periods, modes, duration levels, activities and clusters, and the option lists
 * offered to users. The Parse*Index methods turn an option string into an integer. They try
 * Convert.ToInt16 first and fall back to the string's position in the matching option list. The
 * Parse*Indices methods expand a list that contains that option list's last entry ("all") into the
 * full index range. The index formulas (weather, ACC, mode-duration, origin-destination activity)
 * and the UpdateFeature* extensions, which write one-hot blocks into a float array at fixed
 * offsets, are built from the COUNT_* values, so changing a count or reordering an option list
 * moves every dependent index. Static initializers run in textual order, so each field computed
 * from other fields relies on those being declared above it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prisarix.Data.Origin;
using Epsilon = Prisarix.Data.Origin.Epsilon;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Store global variable: key names.
    /// </summary>
    public static class Key
    {
        #region DATA
        // project settings
        public static string PROJECTSETTING_FOLDER_CACHE_FILENAME = ".cache";
        public static string PROJECTSETTING_DATA_LAYER_NAME_OSM = "OSM";
        public static string PROJECTSETTING_DATA_LAYER_NAME_OVERTURE = "Overture";
        public static string PROJECTSETTING_DATA_LAYER_NAME_CENSUS = "Census";
        public static string PROJECTSETTING_DATA_LAYER_NAME_CLIMATE = "Climate";
        public static string PROJECTSETTING_DATA_LAYER_NAME_ELEVATION = "Elevation";

        /// <summary>
        /// Download addresses are mutable statics, so any code can reassign them at run time and
        /// later readers see the new value.
        /// </summary>
        public static string DATA_URL_SRTM = "https://files.example/public/SRTM_KOREA_USA_251.zip";
        public static string DATA_URL_SRTM2 = "https://files.example/public/SRTM_1x1_REAL_all.zip";
        public static string DATA_URL_PUMA = 
            @"https://files.example/public/tl_2019_17_puma10.zip";

       
        // general type
        public static string GENERAL_URBAN = Vocabulary.GENERAL_URBAN;
        /// <summary>
        /// Both general labels are copied from Vocabulary once, when the class initializes. The two
        /// predictable-city methods append them after the city entries, urban first and then rural.
        /// </summary>
        public static string GENERAL_RURAL = Vocabulary.GENERAL_RURAL;

        // state fips name
        public static Dictionary<string, (string /*abbr*/, string /*full*/)> StateFips_ShortName = new Dictionary<string, (string, string)>() {
            { "0", ("GUM", "Guam") },
            { "2", ("AK", "Alaska") },
            { "17", ("IL", "Illinois") },
            { "18", ("IN", "Indiana") },
            { "25", ("MA", "Massachusetts") },
            { "26", ("MI", "Michigan") },
            { "31", ("NE", "Nebraska") },
            { "35", ("NM", "New Mexico") },
            { "36", ("NY", "New York") },
            { "37", ("NC", "North Carolina") },
            { "39", ("OH", "Ohio") },
            { "41", ("OR", "Oregon") },
            { "45", ("SC", "South Carolina") },
            { "49", ("UT", "Utah") },
        };

        /// <summary>
        /// Maps a two-letter abbreviation to a full state name, written with spaces. Only the ten
        /// listed abbreviations are keys. An abbreviation used elsewhere in this class, such as
        /// "CA", is absent, so the indexer throws KeyNotFoundException for it and TryGetValue
        /// returns false.
        /// </summary>
        public static Dictionary<string, string> StateToFull = new Dictionary<string, string>() {
            { "MA", "Massachusetts"},
            { "MI", "Michigan"},
            { "IN", "Indiana" },
            { "OH", "Ohio" },
            { "OR", "Oregon" },
            { "NY", "New York" },
            { "UT", "Utah" },
            { "AZ", "Arizona" },
            { "NM", "New Mexico" },
            { "IL", "Illinois" }
        };

        /// <summary>
        /// Private table from short city code to (state abbreviation, display name). Every public
        /// city method indexes it with keys taken from CountyFIPSDict, so a code added there must
        /// also be added here or those methods throw KeyNotFoundException. Codes that appear only
        /// here, such as "longbeach", are never reached by those methods.
        /// </summary>
        private static Dictionary<string, (string /* state */, string /* full name */)> CityDict = new Dictionary<string, (string, string)>()
        {
            { "cbm", ("MI", "Battle Creek") },
            { "imd", ("IN", "Indianapolis") },
            { "phx", ("AZ", "Phoenix") },
            { "chi", ("IL", "Chicago") },
            { "cbh", ("OH", "Columbus") },
            { "la", ("CA", "Los Angeles") },
            { "abq", ("NM", "Albuquerque") },
            { "bos", ("MA", "Boston") },
            { "nyc", ("NY", "New York") },
            { "cleve", ("OH", "Cleveland") },
            { "mauldin", ("SC", "Mauldin") },
            { "sanjuan", ("PR", "San Juan") },
            { "longbeach", ("CA", "Long Beach") },
            { "denver", ("CO", "Denver") },
            { "sunnyvale", ("CA", "Sunnyvale") },
            { "atlanta", ("GA", "Atlanta") },
            { "anchorage", ("AK", "Anchorage") },
            { "collegestation", ("TX", "College Station") },
            { "bryancity", ("TX", "Bryan") },
            { "dc", ("DC", "Washington") },
            { "goldsboro", ("NC", "Goldsboro") },
            { "annarbor", ("MI", "Ann Arbor") },
            { "chapelhill", ("NC", "Chapel Hill") },
            { "fayettenc", ("NC", "Fayetteville") },
            { "raleighcdc", ("NC", "Raleigh") },
            { "tustin", ("CA", "Tustin") },
            { "providence", ("RI", "Providence") },
            { "houston", ("TX", "Houston") },
            { "irvine", ("CA", "Irvine") },
            { "philly", ("PA", "Philadelphia") },
            { "sanbruno", ("CA", "San Bruno") },
            { "seattle", ("WA", "Seattle") },
            { "durham", ("NC", "Durham") },
            { "saintlouis", ("MO", "Saint Louis") },
            { "normalil", ("IL", "Normal") },
            { "sanantonio", ("TX", "SanAntonio") },
            { "newberry", ("SC", "Newberry") },
            { "detroit", ("MI", "Detroit") },
            { "sanjose", ("CA", "San Jose") },
            { "dayton", ("OH", "Dayton") },
            { "santacruz", ("CA", "Santa Cruz") },
            { "saintpaul", ("MN", "Saint Paul") },
            { "tucson", ("AZ", "Tucson") },
            { "sacramento", ("CA", "Sacramento") },
            { "honolulu", ("HI", "Honolulu") },
            { "sanford", ("NC", "Sanford") },
            { "championurb", ("IL", "Champaign") }
        };

        /// <summary>
        /// Its key set decides which city codes count as predictable. The tuple holds the state
        /// abbreviation, the state name and the county name, the last two written without spaces
        /// (e.g. "NorthCarolina"). CityToState reads the abbreviation from here, not from CityDict,
        /// so "dc" yields "VA". Lookups use the default, case-sensitive string comparer.
        /// </summary>
        public static Dictionary<string, (string /* state */, string /* state_full */, string /* county_full */)> CountyFIPSDict = new Dictionary<string, (string, string, string)>()
        {
            { "cbm", ("MI", "Michigan", "Calhoun") },
            { "imd", ("IN", "Indiana", "Marion") },
            { "phx", ("AZ", "Arizona", "Maricopa") },
            { "chi", ("IL", "Illinois", "Cook") },
            { "cbh", ("OH", "Ohio", "Franklin") },
            { "la", ("CA", "California", "LosAngeles") },
            { "abq", ("NM", "NewMexico", "Bernalillo") },
            { "bos", ("MA", "Massachusetts", "Suffolk") },
            { "nyc", ("NY", "NewYork", "NewYork") },
            { "cleve", ("OH", "Ohio", "Cuyahoga") },
            { "mauldin", ("SC", "SouthCarolina", "Greenville") },
            { "sanjuan", ("PR", "PuertoRico", "SanJuan") },
            { "denver", ("CO", "Colorado", "Denver") },
            { "sunnyvale", ("CA", "California", "SantaClara") },
            { "atlanta", ("GA", "Georgia", "Fulton") },
            { "anchorage", ("AK", "Alaska", "Anchorage") },
            { "collegestation", ("TX", "Texas", "Brazos") },
            { "bryancity", ("TX", "Texas", "Brazos") },
            { "dc", ("VA", "Virginia", "Arlington") },
            { "goldsboro", ("NC", "NorthCarolina", "Wayne") },
            { "annarbor", ("MI", "Michigan", "Washtenaw") },
            { "chapelhill", ("NC", "NorthCarolina", "Orange") },
            { "fayettenc", ("NC", "NorthCarolina", "Cumberland") },
            { "raleighcdc", ("NC", "NorthCarolina", "Wake") },
            { "tustin", ("CA", "California", "Orange") },
            { "providence", ("RI", "RhodeIsland", "Providence") },
            { "houston", ("TX", "Texas", "Harris") },
            { "irvine", ("CA", "California", "Orange") },
            { "philly", ("PA", "Pennsylvania", "Philadelphia") },
            { "seattle", ("WA", "Washington", "King") },
            { "durham", ("NC", "NorthCarolina", "Durham") },
            { "saintlouis", ("MO", "Missouri", "StLouis") },
            { "sanantonio", ("TX", "Texas", "Bexar") },
            { "newberry", ("SC", "SouthCarolina", "Newberry") },
            { "detroit", ("MI", "Michigan", "Wayne") },
            { "sanjose", ("CA", "California", "SantaClara") },
            { "dayton", ("OH", "Ohio", "Montgomery") },
            { "santacruz", ("CA", "California", "SantaCruz") },
            { "saintpaul", ("MN", "Minnesota", "RamseyMN") },
            { "tucson", ("AZ", "Arizona", "Pima") },
            { "sacramento", ("CA", "California", "Sacramento") },
            { "honolulu", ("HI", "Hawaii", "Honolulu") },
            { "sanford", ("NC", "NorthCarolina", "Lee") },
            { "championurb", ("IL", "Illinois", "Champaign") },
        };

        /// <summary>
        /// Returns the display name of every CountyFIPSDict city, in that dictionary's enumeration
        /// order, followed by the two general labels; with the 44 entries shown that is 46 strings.
        /// </summary>
        public static List<string> GetAllPredictableCityFull()
        {
            // Each key is resolved through CityDict's indexer, so "bos" contributes "Boston"; a
            // key missing from CityDict throws KeyNotFoundException here.
            List<string> cityAbbrs = CountyFIPSDict.Keys.Select(k => CityDict[k].Item2).ToList();
            // The general labels go last, so index i here lines up with index i of
            // GetAllPredictableCityAbbr; both walk CountyFIPSDict.Keys in the same order.
            cityAbbrs.Add(GENERAL_URBAN);
            cityAbbrs.Add(GENERAL_RURAL);
            return cityAbbrs;
        }

        public static List<string> GetAllPredictableCityAbbr()
        {
            // ToList makes a new list, so adding the two labels or any later change by a caller
            // leaves CountyFIPSDict untouched.
            List<string> cityAbbrs = CountyFIPSDict.Keys.ToList();
            cityAbbrs.Add(GENERAL_URBAN);
            cityAbbrs.Add(GENERAL_RURAL);
            return cityAbbrs;
        }

        /// <summary>
        /// Membership is checked against CountyFIPSDict and the name is then read from CityDict.
        /// "bos" gives "Boston", while "longbeach" gives null because it is not in CountyFIPSDict.
        /// A null argument makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static string GetCityFullName(string cityNameAbbr)
        {
            if (CountyFIPSDict.TryGetValue(cityNameAbbr, out (string, string, string) val))
                return CityDict[cityNameAbbr].Item2;

            return null;
        }

        /// <summary>
        /// Reverse lookup by display name with OrdinalIgnoreCase, so "boston" and "BOSTON" both
        /// give "bos". With no match, FirstOrDefault returns a default KeyValuePair whose Key is
        /// null. Only names as stored match: "SanAntonio" is stored without a space, so "San
        /// Antonio" returns null.
        /// </summary>
        public static string GetCityAbbrName(string fullName)
        {
            return CountyFIPSDict.FirstOrDefault(x =>
                CityDict[x.Key].Item2.Equals(fullName, StringComparison.OrdinalIgnoreCase)).Key;
        }

        /// <summary>
        /// Returns the first tuple item from CountyFIPSDict, for example "OH" for "cbh"; a code
        /// that is not a key gives null.
        /// </summary>
        public static string CityToState(string cityNameAbbr)
        {
            if (CountyFIPSDict.TryGetValue(cityNameAbbr, out (string, string, string) val))
                return val.Item1;

            return null;
        }

        // Seasons to months translation
        public static Dictionary<string, int[]> SeasonToMonths = new() {
            { "spring", new [] { 3, 4, 5 }},
            { "summer", new [] { 6, 7, 8 }},
            { "fall", new [] { 9, 10, 11 }},
            { "winter", new [] { 12, 1, 2 }},
        };

        // Time Period to hour translation
        public static Dictionary<string, int[]> TimePeriodToHour = new() {
            { "early morning (12-6)", new [] { 0, 1, 2, 3, 4, 5, 6 }},
            { "morning (6-11)", new [] { 7, 8, 9, 10, 11 }},
            { "noon (11-15)", new [] { 12, 13, 14, 15 }},
            { "afternoon (15-17)", new [] { 16, 17 }},
            { "evening (17-21)", new [] { 18, 19, 20, 21 }},
            { "night (21-24)", new [] { 22, 23, 24 }}
        };

        /// <summary>
        /// Auto-properties with public setters and defaults of 150 and 300; any code can change
        /// them at run time, and every later reader sees the new value.
        /// </summary>
        public static double MAX_AGENT_SAMPLE_PER_BLOCK { get; set; } = 150d;
        public static double AGENT_REPRESENT_POPULATION { get; set; } = 300d;

        /// <summary>
        /// Maps each attribute name to the integer category codes it may take. The entries under
        /// the survey-table comment use consecutive zero-based codes: "AGE" has four categories, 0
        /// to 3, and "OCCAT" has seven, 0 to 6.
        /// </summary>
        public static Dictionary<string, int[]> PERSON_ATTRIBUTES = new Dictionary<string, int[]>()
        {
            //SEX
            { "SEX", new int[] { 1, 2 } },
            //AGEP
            { "AGEP", new int[] { 16,	17,	18,	19,	20,	21,	22,	23,	24,	25,	26,	27,	28,	29,	30,	31,	32,	33,	34,	35,	36,	37,	38,	39,	40,	41,	42, 53, 54,	55,	56,	57,	58,	59,	60,	61,	62,	63,	64 } },
            //RELP
            { "RELP", new int[] { 0,	1,	2,	3,	4,	5,	6,	7,	8,	9,	10,	11,	12,	13,	14,	15,	16,	17} },
            //SCHL
            { "SCHL", new int[] { 1, 8, 10, 14, 17, 21 } },
            //COW_5
            { "COW_5", new int[] { 1,	2,	3,	4,	5,	6,	7,	8,	9} },
            //occp
            {"OCCP", new int[] { 2006, 2007, 2010, 2016, 2017, 2024, 2027, 2032, 2033, 2034, 2035, 2040, 2046, 2055, 2064, 2067, 2072, 2073, 2096, 2100, 2105, 2106, 2107, 2114, 2137, 2145, 2171, 2175, 2177, 2183, 2186, 2189, 2195, 2205, 2214, 2222, 2225, 2244, 2247, 2252, 2255, 2261, 2267, 2300, 2305, 2310, 2311, 2316, 2322, 2334, 2335, 2337, 2350, 2361, 2362, 2363, 2365, 2401, 2416, 2422, 2425, 2430, 2432, 2435, 2436, 2440, 2441, 2445, 2451, 2452, 2473, 2470, 2440, 2550, 2554, 2560, 2563, 2567, 2574, 2575, 2576, 2581, 2582, 2584, 2586, 2592, 2593, 2594, 2595, 2596, 2611, 2612, 2623, 2630, 2631, 2633, 2635, 2636, 2637, 2640, 2642, 2643, 2645, 2651, 2654, 2655, 2656, 2661, 2662, 2663, 2670, 2673, 2674, 2676, 2677, 2724, 2742, 2760, 2762, 2763, 2770, 2773, 2776, 2781, 2782, 2784, 2785, 2786, 2791, 2791} },
            //the survey table's categories (GibbsSampler)
            { "HHSIZE", new int[] { 0, 1, 2 } },
            { "AGE", new int[] { 0, 1, 2, 3 } },
            { "EDUC", new int[] { 0, 1 } },
            { "OCCAT", new int[] { 0, 1, 2, 3, 4, 5, 6 } },
            { "HHVEHCNT", new int[] { 0, 1 } },
            { "HHCHILD", new int[] { 0, 1 } },
        };
        #endregion

        #region PUMSOccuCategories

        ///     Code indicating the major group that the occupation is
        ///     in. These major groups are based on Bureau of Labor Statistics data
        ///     as follows: 
        ///    1: Educational instruction and library occupations (02000 - 20205)  
        ///     2: Management occupations (00010 - 00950) 
        ///     3: Business and financial operations occupations (01005 - 01965) 
        ///     4: Computer, engineering, and science occupations (01007 - 0970) 
        ///     5: Community, social service, legal, arts, design, entertainment, sports, and media occupations (02001 - 03600) 
        ///     6: Healthcare occupations (03601 - 04655) 
        ///     7: Transportation, material moving, and other machine operators (09201 - 09750) 
        ///     8: Food preparation and serving related occupations; Building and grounds cleaning and maintenance occupations; and personal care and service occupations (03901 - 04655; 04701 - 05940) 
        ///     9: Sales and related occupations (04800 - 05940) 
        ///     10: Office and administrative support occupations (05000 - 05930) 
        ///     11: Farming, fishing and forestry occupations (06005 - 06130) 
        ///     12: Construction and extraction occupations (06200 - 693) 
        ///     13: Installation, maintenance, and repair occupations (07000 - 07630) 
        ///     14: Production occupations (07700 - 08930) 
        ///     15: Military specific occupations (09800 - 09830) 
        ///     -1: Not specified/all
        public static Dictionary<string, string> PUMSOCCP = new()
        {
            {"Educational instruction and library occupations", "1" },
            {"Management occupations", "2" },
            {"Business and financial operations occupations", "3" },
            {"Computer, engineering, and science occupations", "4" },
            {"Community, social service, legal, arts, design, entertainment, sports, and media occupations", "5" },
            {"Healthcare occupations", "6" },
            {"Transportation, material moving, and other machine operators", "7" },
            {"Food preparation and serving related occupations; Building and grounds cleaning and maintenance occupations; and personal care and service occupations", "8" },
            {"Sales and related occupations", "9" },
            {"Office and administrative support occupations", "10" },
            {"Farming, fishing and forestry occupations", "11" },
            {"Construction and extraction occupations", "12" },
            {"Installation, maintenance, and repair occupations", "13" },
            {"Production occupations", "14" },
            {"Military specific occupations", "15" },
            {"Not specified/all", "-1"}
        };
        #endregion

        #region tags

        /// <summary>
        /// Attribute names as they appear in census geography records: land area, water area,
        /// population count and geographic identifier.
        /// </summary>
        public static string TIGERKEY_AREALAND = "AREALAND";
        public static string TIGERKEY_AREAWATER = "AREAWATER";
        public static string TIGERKEY_POP = "POP100";
        public static string TIGERKEY_GEOID = "GEOID";

        public static string BLOCK_GRANULARITY_BLOCKGROUP = "a blockgroup";

        public static string BLOCK_GRANULARITY_TRACT = "a tract";

        public static string BLOCK_GRANULARITY_BLOCK = "a census block";

        public static string BLOCK_GRANULARITY_COUNTY = "a county";

        public static string BLOCK_GRANULARITY_STATE = "a state";
        #endregion

        #region data

        // data cache path
        public static string lascodesstring = "urbanopublic/LAStoCounty/lacounty_names.csv";

        // maximum number of search when resolving dataset type
        public static int MaxResolveSearch = 5;

        // dataset urls
        public static string PRISARIX_DROPBOX_DATA_PUMA20 = @"https://files.example/public/tl_2020_us_puma20.zip";

        // GTFS stop id key as in stop.txt
        public static string PRISARIX_TRANSIT_STOP_ID = "stop_id";

        // Onnx models' file names

        public static string PRISARIX_ONNX_MODEL_FILENAME_TRAVELER = "traveler_labels.onnx";
        public static string PRISARIX_ONNX_MODEL_FILENAME_TRIPCOUNT = "tour_labels.onnx";
        public static string PRISARIX_CHOICE_MODEL_FILENAME_DESTINATION = "dest_oc.onnx";
        public static string PRISARIX_ONNX_MODEL_FILENAME_ACTIVITY = "activity_types.onnx";
        public static string PRISARIX_ONNX_MODEL_FILENAME_MODEDURATION = "mode_duration.onnx";
        public static string PRISARIX_ONNX_MODEL_FILENAME_STARTTIME = "start_time.onnx";

        /// <summary>
        /// The input-name arrays are ordered, so position carries meaning and reordering one
        /// changes which name sits at each index. The trip-count and activity lists share their
        /// first five names and differ only in the last one.
        /// </summary>
        public static string[] OnnxInputFeatures_TripCount = new string[] { "label", "time_period", "season", "tdwknd", "origin", "previous_trip_count" };
        public static string[] OnnxInputFeatures_TravelerClassification = new string[] { "r_age_imp", "educ", "occat", "hhsize", "hhvehcnt", "hhchild" };
        public static string[] OnnxInputFeatures_Activity = new string[] { "label", "time_period", "season", "tdwknd", "origin", "trip_count" };
        /// <summary>
        /// Twelve entries, several containing spaces and capitals; any exact string comparison
        /// against them needs the same spelling and case.
        /// </summary>
        public static string[] OnnxInputFeatures_StartTime = new string[] { "Month", "Identifies Place", "Season Index", "Activity Index", "Contains Multiple Activities", "Has Vehicle Access", "Mode Index", "Mode Duration", "From Activity Index", "Available Time Period Index", "Is Weekend", "Random Exploration" };

        /// <summary>
        /// Seven context names, then six repeated blocks of seventeen area features each (seven job
        /// counts, three size measures, six POI counts and a POI total), then six weather names: 7
        /// + 6 × 17 + 6 = 115 entries.
        /// </summary>
        public static string[] OnnxInputFeatures_ModeDuration = new string[] { "pre_mode_duration_level", "label", "time_period", "season", "tdwknd", "origin", "dest", "m0_d0_JobCount_0", "m0_d0_JobCount_1", "m0_d0_JobCount_2", "m0_d0_JobCount_3", "m0_d0_JobCount_4", "m0_d0_JobCount_5", "m0_d0_JobCount_6", "m0_d0_TotalPopulation", "m0_d0_AreaLandSqm", "m0_d0_AreaLeisureParkSqm", "m0_d0_PoiCount_Leisure", "m0_d0_PoiCount_Shop", "m0_d0_PoiCount_Food", "m0_d0_PoiCount_Parking", "m0_d0_PoiCount_Hotel", "m0_d0_PoiCount_School", "m0_d0_TotalPoiCount", "m0_d4_JobCount_0", "m0_d4_JobCount_1", "m0_d4_JobCount_2", "m0_d4_JobCount_3", "m0_d4_JobCount_4", "m0_d4_JobCount_5", "m0_d4_JobCount_6", "m0_d4_TotalPopulation", "m0_d4_AreaLandSqm", "m0_d4_AreaLeisureParkSqm", "m0_d4_PoiCount_Leisure", "m0_d4_PoiCount_Shop", "m0_d4_PoiCount_Food", "m0_d4_PoiCount_Parking", "m0_d4_PoiCount_Hotel", "m0_d4_PoiCount_School", "m0_d4_TotalPoiCount", "m1_d0_JobCount_0", "m1_d0_JobCount_1", "m1_d0_JobCount_2", "m1_d0_JobCount_3", "m1_d0_JobCount_4", "m1_d0_JobCount_5", "m1_d0_JobCount_6", "m1_d0_TotalPopulation", "m1_d0_AreaLandSqm", "m1_d0_AreaLeisureParkSqm", "m1_d0_PoiCount_Leisure", "m1_d0_PoiCount_Shop", "m1_d0_PoiCount_Food", "m1_d0_PoiCount_Parking", "m1_d0_PoiCount_Hotel", "m1_d0_PoiCount_School", "m1_d0_TotalPoiCount", "m1_d4_JobCount_0", "m1_d4_JobCount_1", "m1_d4_JobCount_2", "m1_d4_JobCount_3", "m1_d4_JobCount_4", "m1_d4_JobCount_5", "m1_d4_JobCount_6", "m1_d4_TotalPopulation", "m1_d4_AreaLandSqm", "m1_d4_AreaLeisureParkSqm", "m1_d4_PoiCount_Leisure", "m1_d4_PoiCount_Shop", "m1_d4_PoiCount_Food", "m1_d4_PoiCount_Parking", "m1_d4_PoiCount_Hotel", "m1_d4_PoiCount_School", "m1_d4_TotalPoiCount", "m3_d0_JobCount_0", "m3_d0_JobCount_1", "m3_d0_JobCount_2", "m3_d0_JobCount_3", "m3_d0_JobCount_4", "m3_d0_JobCount_5", "m3_d0_JobCount_6", "m3_d0_TotalPopulation", "m3_d0_AreaLandSqm", "m3_d0_AreaLeisureParkSqm", "m3_d0_PoiCount_Leisure", "m3_d0_PoiCount_Shop", "m3_d0_PoiCount_Food", "m3_d0_PoiCount_Parking", "m3_d0_PoiCount_Hotel", "m3_d0_PoiCount_School", "m3_d0_TotalPoiCount", "m3_d4_JobCount_0", "m3_d4_JobCount_1", "m3_d4_JobCount_2", "m3_d4_JobCount_3", "m3_d4_JobCount_4", "m3_d4_JobCount_5", "m3_d4_JobCount_6", "m3_d4_TotalPopulation", "m3_d4_AreaLandSqm", "m3_d4_AreaLeisureParkSqm", "m3_d4_PoiCount_Leisure", "m3_d4_PoiCount_Shop", "m3_d4_PoiCount_Food", "m3_d4_PoiCount_Parking", "m3_d4_PoiCount_Hotel", "m3_d4_PoiCount_School", "m3_d4_TotalPoiCount", "temperature", "wind_speed", "relative_humidity", "ghi", "dhi", "dni" };
        #endregion

        #region national park

        /// <summary>
        /// TOURIST_CLUSTER_LABEL is 7, inside the labels 1 to COUNT_OF_CLUSTER that
        /// ParseClusterLabels yields for "all".
        /// </summary>
        public static int ESTIMATED_TOURIST_POPULATION_PER_HOTEL = 400;
        public static int TOURIST_CLUSTER_LABEL = 7;

        public static double DEFAULT_OSM_LEISURE_PARK_AREA = 25d;
        #endregion

        #region OSM
        // OSM preset tags
        public static string PRISARIX_META_GROUP = "Prisarix_Grouping";

        // stop point coordinate matching threshold
        public static double PUBLIC_TRANSIT_MATCH_STOP_TO_URBANOWAY_MAX_DISTANCE = 30;//in meters,30m maximum distance

        public static string MONGODB_COLLECTION_OSM_REGIONS = "osm_regions";

        /// <summary>
        /// OSM tag keys are case-sensitive and lower case in the data, so these values are written
        /// in lower case for exact comparison.
        /// </summary>
        public static string META_KEY_HIGHWAY = "highway";
        public static string META_KEY_BUILDING = "building";
        public static string META_KEY_ROUTE_MASTER = "route_master";
        public static string META_KEY_ROUTE = "route";
        public static string META_KEY_FOOT = "foot";
        public static string META_KEY_BICYCLE = "bicycle";
        public static string META_KEY_VEHICLE = "vehicle";
        public static string META_KEY_PT = "public_transport";

        /// <summary>
        /// Holds the same string, "height", as PRISARIX_METADATA_HEIGHT further down; the two are
        /// separate fields, so reassigning one does not change the other.
        /// </summary>
        public static string OVERTURE_KEY_BLDG_HEIGHT = "height";
        #endregion

        #region StreetChange/BlockChange

        /// <summary>
        /// The first option embeds its allowed range in the label text. This list has no "all"
        /// entry, unlike the option lists further down.
        /// </summary>
        public static List<string> BLOCK_CHANGE_TYPE_OPTIONS = new List<string>() {
            "change population density (0-31800)",
            "change area space composition",
            "change building use composition",
        };

        /// <summary>
        /// Seventeen highway values. The trailing comments give each a negative id equal to minus
        /// its position plus one, so "motorway" at position 0 is -1 and "yes" at 16 is -17.
        /// MapStringToStreetLevel puts every value here except "tertiary_link" into a named level;
        /// "tertiary_link" falls through to Other.
        /// </summary>
        public static List<string> STREET_CHANGE_HIGHWAY_TYPES = new List<string>()
        {
            "motorway", // id :-1
            "motorway_link", // id :-2
            "motorway_junction", // id :-3
            "trunk", // id :-4
            "trunk_link", // id :-5
            "primary", // id :-6
            "primary_link", // id :-7
            "secondary", // id :-8
            "secondary_link", // id :-9
            "tertiary", // id :-10
            "tertiary_link", // id :-11
            "residential", // id :-12
            "unclassified", // id :-13
            "living_street", // id :-14
            "service", // id :-15
            "road", // id :-16
            "yes" // id :-17
        };
        #endregion

        #region analysis
        // calibration
        public static string OD_CALIBRATION_EXTENSION = ".OdCalibration";
        public static string POPULATION_CALIBRATION_EXTENSION = ".PopCalibration";
        public static string ACTIVITY_CALIBRATION_EXTENSION = ".APCalibration";        

        // distance bias coefficient and attribute change coefficient
        public static double ELEVATION_GAIN_PER_METER_EQUIVALENT_WALKING_DISTANCE_CHANGE = 10.31512;//2700 amenity 100m LeisurePark
        /// <summary>
        /// ApplyElevationBias uses the walking coefficient for mode 0 and this one for mode 1. The
        /// ratio 52.2254 / 10.31512 ≈ 5.06, so the same climb lengthens a biking route about five
        /// times as much as a walking route.
        /// </summary>
        public static double ELEVATION_GAIN_PER_METER_EQUIVALENT_BIKING_DISTANCE_CHANGE = 52.2254;
        public static double ONE_AMENITY_EQUIVALENT_DISTANCE_CHANGE = 100d; //(all 'amenity' tag) with in 'width,m' meters round

        // router key of Itinero DB
        public static string PEDESTRIAN_ELEVATION_ROUTING_FACTOR = "pedestrianfactor";//read by the walk profile
        public static string BIKE_ELEVATION_ROUTING_FACTOR = "bikefactor"; //read by the bike profile

        public static string PEDESTRIAN_ROUTING_FACTOR = "pedestrian";
        public static string BIKE_ROUTING_FACTOR = "weight";
        public static string CAR_ROUTING_FACTOR = "concaveminutes";
        public static string TRANSIT_ROUTING_FACTOR = "transreftime";

        /// <summary>
        /// The array receives the two string values when the class initializes; assigning a new
        /// string to either field afterwards leaves the array holding the old one.
        /// </summary>
        public static string[] BIASED_ROUTING_FACTOR_KEYS = new string[] { PEDESTRIAN_ELEVATION_ROUTING_FACTOR, BIKE_ELEVATION_ROUTING_FACTOR };

        // Extension
        public static string PARQUET_EXTENSION = ".parquet";
        public static string OSM_EXTENSION = ".osm";
        /// <summary>
        /// This value has two dots, so Path.GetExtension on "x.osm.pbf" returns ".pbf" only.
        /// OsmPath writes the same two suffixes as literals.
        /// </summary>
        public static string OSM_PBF_EXTENSION = ".osm.pbf";
        public static string BLOCK_EXTENSION = ".geojson";
        public static string TRIPS_EXTENSION = ".trips";
        public static string TRAVEL_FLOW_EXTENSION = ".flows";
        /// <summary>
        /// These are name suffixes, not bare extensions. Because each still ends in ".geojson", a
        /// file such as "x_ST.geojson" also matches BLOCK_EXTENSION.
        /// </summary>
        public static string ST_NET_EXTENSION = "_ST.geojson";
        public static string PT_NET_EXTENSION = "_PT.geojson";
        public static string ELEVATION_EXTENSION = ".nc";

        // Don't include the oneway inside the bridges that users don not have access
        public static string[] UNWALKABLE_BRIDGE_HIGHWAY_TYPES = new string[] { "motorway", "trunk", "primary", "secondary", "tertiary" };

        #endregion

        #region variable and coefficient
        // coefficients
        public static int COUNT_OF_SEASON = 4;

        // Trip Options
        public static int COUNT_OF_TRIPCOUNT_OPTIONS = 4;

        //duration level
        public static int COUNT_OF_DURATION_LEVELS = 5;

        //activity attributes
        public static int COUNT_OF_ACTIVITY_TYPES = 7;
        /// <summary>
        /// Read from Keywords when the class initializes. It sets the "all" range in
        /// ParseModeIndices, COUNT_OF_MODE_DURATION_OPTIONS and the length UpdateFeatureACC
        /// expects. DURATION_LEVELS_BY_MODE, MAX_FEASIBLE_DURATION, MODE_SPEED, ModeOptions and
        /// ParseMode each hold four modes, so they agree with this count only while that array has
        /// four entries.
        /// </summary>
        public static int COUNT_OF_MODE = Keywords.prisarixModeArray.Length;
        /// <summary>
        /// Seven job types give the job stride in ParseACCIndex and feed ACC_LENGTH;
        /// MapTravelerJobIndexToJobCountIndex and MapActivityToJobCountIndex return positions
        /// within 0 to 6.
        /// </summary>
        public static int COUNT_OF_JOB_TYPE = 7;
        public static int COUNT_OF_OCCUPATION_TYPE = 9;

        //population attributes
        public static int COUNT_OF_TIME_PERIOD = 6;
        /// <summary>
        /// Eight clusters: ParseClusterLabels expands "all" to labels 1 to 8, while
        /// UpdateFeatureCluster writes only seven slots, so cluster index 7 is encoded as all
        /// zeros.
        /// </summary>
        public static int COUNT_OF_CLUSTER = 8;

        // mode durations
        public static int COUNT_OF_MODE_DURATION_OPTIONS = COUNT_OF_DURATION_LEVELS * COUNT_OF_MODE;

        // durations by modes
        public static float[,] DURATION_LEVELS_BY_MODE = new float[,]
        {
            { 2.387f, 7.823f, 14.888f, 27.695f, Epsilon.SMALLERLIMIT * 10},//walk
            { 5.707f, 10.072f, 16.322f, 25.555f, Epsilon.SMALLERLIMIT * 10},//bike
            { 7.266f, 11.208f, 16.81f, 25.932f, Epsilon.SMALLERLIMIT * 10},//car
            { 8.998f, 18.045f, 27.826f, 42.084f, Epsilon.SMALLERLIMIT * 10},//transit
        };//munites for duration levels: 1.<2 2.fin70 3.fin 4.fin90 5.no car available

        // Durations
        public static float[] MAX_FEASIBLE_DURATION = new float[]
        {
            40f,
            40f,
            45f,
            80f
        };

        //speed by modes
        public static float[] MODE_SPEED = new float[]
        {
            5f, //mph
            15f,
            30f,
            20f
        };

        // Different options for input
        public static List<string> DurationLevels = new List<string>() { "very short", "short", "medium", "long", "unavailable", "all" };

        //weather
        public static int ACC_LENGTH = 3 * 2 * (COUNT_OF_JOB_TYPE + 10);

        //options
        public static List<string> SeasonOptions = new List<string>() { "spring", "summer", "fall", "winter", "all" };
        // weekend first, so an option's position is isWeekday (1 = weekday), as the models read it
        public static List<string> WeekdayOptions = new List<string>() { "weekend", "weekday", "all" };
        /// <summary>
        /// Copied from Keywords once, at class initialization. ParseTimeOfDayIndices treats the
        /// last element as the "all" sentinel, so the copied sequence must end with its all-option
        /// for a list containing it to expand to 0 to COUNT_OF_TIME_PERIOD - 1.
        /// </summary>
        public static List<string> TimeOfDayOptions = Keywords.PrisarixTimeOfDays.ToList();
        /// <summary>
        /// Positions 0 to 3 match ParseMode, ParseModeIndex and the mode rows of the duration
        /// tables. "all" must stay last because ParseModeIndices tests Last() for it.
        /// ParseModeOptionIndex("all") on its own returns 4.
        /// </summary>
        public static List<string> ModeOptions = new List<string>() { "walk", "bike", "car", "transit", "all" };
        #endregion

        #region OSM
        //features' stream order
        public static int GH_DISPLAY_ORDER_STREET = 50;
        public static int GH_DISPLAY_ORDER_TRANSIT = 60;
        public static int GH_DISPLAY_ORDER_BUILDING = 80;
        public static int GH_DISPLAY_ORDER_GREEN_SPACE = 20;

        //building height/level keys
        public static List<string> OsmKey_Building_Height = new List<string>() { "building:height", "height" };
        public static List<string> OsmKey_Building_Levels = new List<string>() { "building:levels", "levels" };

        //stories to meters
        public static Dictionary<PrisarixBuildingType, double> ASSUMED_BUILDING_LEVEL_HEIGHT = new Dictionary<PrisarixBuildingType, double>() {
            { PrisarixBuildingType.Residential, 4 },
            { PrisarixBuildingType.Commercial, 5 },
            { PrisarixBuildingType.Industrial, 6 },
            { PrisarixBuildingType.Educational, 5 },
            { PrisarixBuildingType.Other, 4 },
        };

        //tags
        public static List<string> OsmTagsPreset = new List<string>() {
            // green spaces
            "parks generic",            
            "sports parks, athletic fields",
            "cemetery and graveyard",
            "national park",
            "parks, forests, wetlands, meadows, grass, water",

            // roads
            "roadways, bus, cars, bicycles, pedestrians, pathways",
            "airport runways, helicopter landing pads, aeroway infrastructure",

            // building
            "generic building ",
            "retail buildings, restaurant, food delivery, fast food buildings for retail ",
            "office buildings",
            "commercial buildings that are not for retail sale",
            "residential housing ( apartments, homes, living , houses other than single family residences )",
            "industry - warehousing / fulfillment center buildings",

            // amenities
            "parking ( lots , garages etc, cars only )",
            "paid customer facing parking (cars)",
            "waste disposal ",
            "automated teller machines (atm payment) ",
            "free municipal / user facing wifi hotspots",
            "bank brick and mortar location, human staffed ",
            "ATM",
            "village, town, borough ( administrative entity ) - defines a city or town boundary ",
            "town center, central business district (CBD)",

            // transit / public transport
            "railway (freight, subway, passenger, tram)",
            "bus stops ",
            "marine transportation (ferry)",
            "all public transport routes, vehicles and stops",
            "public transport stations",
            "public transport buildings such as ticket offices"
        };

        public static List<string> OsmTags_Building = new List<string>() { "building=*" };
        public static List<string> OsmTags_GreenSpaces = new List<string>() { "leisure=park", "leisure=garden", "landuse=grass", "landuse=forest", "landuse=meadow", "natural=wood", "natural=tree" };
        public static List<string> OsmTags_Street = new List<string>() { "highway=*" };
        /// <summary>
        /// Declared without an initializer, so it stays null until some code assigns it; it is not
        /// part of OsmFeatureQueries.
        /// </summary>
        public static List<string> OsmTags_Amenity;
        public static List<string> OsmTags_Transit = new List<string>() { "route=bus", "route=trolleybus", "route=tram", "route=light_rail", "route=subway", "route=train", "route=ferry" };
        public static List<string> OsmTags_TransitStops = new List<string>() { "public_transport=stop_position", "public_transport=platform", "highway=bus_stop", "railway=station" };
        public static List<string> GeoTypes = new List<string>() { "Point", "Polyline", "Polygon", "all" };
        /// <summary>
        /// Concatenated once, at class initialization, into a new list: 1 street, 1 building, 7
        /// green-space, 7 transit and 4 stop filters, 20 entries in that order. Later changes to
        /// the source lists do not reach this list.
        /// </summary>
        public static List<string> OsmFeatureQueries = OsmTags_Street.Concat(OsmTags_Building).Concat(OsmTags_GreenSpaces).Concat(OsmTags_Transit).Concat(OsmTags_TransitStops).ToList();
        /// <summary>
        /// Declared without an initializer, so it stays null until assigned.
        /// </summary>
        public static List<List<string>> OsmFeatureQueries_Real;

        // input options
        // activity type index order of ParseActiviyType, then "all"
        public static List<string> ToActivities = new List<string>() { "other", "home", "work", "school", "shoperr", "socialrec", "meal", "public_transit", "all" };
        /// <summary>
        /// Same entries as ToActivities but a separate list instance, so changing one does not
        /// change the other. Positions 0 to 7 follow ParseActiviyTypeIndex numbering ("other" 0 up
        /// to "public_transit" 7), and "all" at 8 is the sentinel tested by
        /// ParseFromActivityIndices.
        /// </summary>
        public static List<string> FromActivities = new List<string>() { "other", "home", "work", "school", "shoperr", "socialrec", "meal", "public_transit", "all" };
        // cluster labels 1 to COUNT_OF_CLUSTER, then "all"
        public static List<string> TravelerTypesOptions = new List<string>() { "traveler type 1", "traveler type 2", "traveler type 3", "traveler type 4", "traveler type 5", "traveler type 6", "traveler type 7", "traveler type 8", "all" };
        /// <summary>
        /// Declared without an initializer, so it stays null until assigned.
        /// </summary>
        public static List<string> ServiceJobTypes;

        // progress messages
        public static string PROGRESSBAR_PREFIX = "progress: ";
        public static string STEPINFO_PREFIX = "step: ";

        // bias elements
        public static string WALKING_BIAS_ELEMENT_COUNT = "walking bias element count";
        public static string BIKING_BIAS_ELEMENT_COUNT = "biking bias element count";
        public static string CAR_BIAS_ELEMENT_COUNT = "car bias element count";
        public static string TRANSIT_BIAS_ELEMENT_COUNT = "transit bias element count";
        /// <summary>
        /// The keys run walk, bike, car, transit, the same order as mode indices 0 to 3 used by
        /// ParseMode.
        /// </summary>
        public static string[] BIAS_ELEMENT_KEYS = { WALKING_BIAS_ELEMENT_COUNT, BIKING_BIAS_ELEMENT_COUNT, CAR_BIAS_ELEMENT_COUNT, TRANSIT_BIAS_ELEMENT_COUNT };
        #endregion

        #region block
        /// <summary>
        /// Keys are used by value, and several values differ from their field names:
        /// BLOCK_TOURIST_POPULATION holds "HotelCount" and BLOCK_AREAPARKSQM holds "AreaParkSqm".
        /// </summary>
        public static string BLOCK_ID = "BlockId";
        public static string BLOCK_TOURIST_POPULATION = "HotelCount";
        public static string BLOCK_RESIDENTIAL_POPULATION = "Population";
        public static string BLOCK_POPULATIONDENSITY = "PopulationDensity";
        public static string BLOCK_AREALANDSQM = "AreaLandSqm";
        public static string BLOCK_AREAPARKSQM = "AreaParkSqm";

        public static string BLOCK_JOBCOUNTS = "jobcount";

        public static string BLOCK_CLUSTER_PERCENT = "ClusterPpcnt";

        /// <summary>
        /// Declared without an initializer, so it stays null until assigned.
        /// </summary>
        public static string BLOCK_ACC;

        /// <summary>
        /// Six time periods, eight clusters, then one entry per time period and activity type: 6 +
        /// 8 + 6 × 7 = 56.
        /// </summary>
        public static int LENGTH_OF_REMAPPED_BLOCK_WEIGHT_VECTOR = COUNT_OF_TIME_PERIOD + COUNT_OF_CLUSTER + COUNT_OF_TIME_PERIOD * COUNT_OF_ACTIVITY_TYPES;

        public static string BLOCK_POI_LEISURE = "cnt_Leisure";
        public static string BLOCK_POI_SHOP = "cnt_Shop";
        public static string BLOCK_POI_FOOD = "cnt_Food";
        public static string BLOCK_POI_SCHOOL = "cnt_School";
        public static string BLOCK_POI_HOTEL = "cnt_Hotel";
        public static string BLOCK_POI_PARKING = "cnt_Park";

        public static string BLOCK_JOB_SHOP = "rtl_jobs";
        public static string BLOCK_JOB_LEISURE = "rec_jobs";
        public static string BLOCK_JOB_FOOD = "accom_food";
        public static string BLOCK_JOB_ADMIN = "health_soc";
        public static string BLOCK_JOB_MANUFACTURE = "ag_min_util_con";
        public static string BLOCK_JOB_PROFESSIONAL = "prof_sctm_adbm";
        public static string BLOCK_JOB_SCHOOL = "educ_jobs";
        public static string BLOCK_TOTAL_JOBS = "total_jobs";

        //climate params
        public static string BLOCK_CLIMATE_TEMPERATURE = "climate_temperature";
        public static string BLOCK_CLIMATE_WINDSPEED = "climate_windspeed";
        public static string BLOCK_CLIMATE_HUMIDITY = "climate_humidity";
        public static string BLOCK_CLIMATE_GHI = "climate_ghi";
        public static string BLOCK_CLIMATE_DHI = "climate_dhi";
        public static string BLOCK_CLIMATE_DNI = "climate_dni";
        #endregion

        #region graph
        /// <summary>
        /// Each pair gives a file extension and the entry name for the same content inside a zip
        /// archive; for the router database these differ (".ib" versus "routerdb.ib").
        /// </summary>
        public static string ROUTERDB_FILE_EXTENSION = ".ib";
        public static string ROUTERDB_ZIP_ENTRY_NAME = "routerdb.ib";
        public static string STRNET_FILE_EXTENSION = ".strnet";
        public static string STRNET_ZIP_ENTRY_NAME = "strnet.strnet";
        public static string TRANSNET_FILE_EXTENSION = ".transnet";
        public static string TRANSNET_ZIP_ENTRY_NAME = "transnet.transnet";

        //meta data
        public static string EDGE_ID = "edgeid";
        public static string OSM_WAY_ID = "wayid";
        public static string OSM_ROUTE_ID = "routeId";

        /// <summary>
        /// PRISARIX_TRANSIT_TYPE and PRISARIX_METADATA_TRANSITTYPE both hold "transittype", so
        /// either field reads or writes the same metadata entry.
        /// </summary>
        public static string PRISARIX_TRANSIT_TYPE = "transittype";
        public static string PRISARIX_METADATA_HEIGHT = "height";
        public static string PRISARIX_METADATA_BUILDINGTYPE = "buildingtype";
        public static string PRISARIX_METADATA_STREETTYPE = "streettype";
        public static string PRISARIX_METADATA_TRANSITTYPE = "transittype";
        public static string PRISARIX_METADATA_DATASOURCE = "data_source_overture";
        public static string METADATA_GH = "prisarix metadata";
        #endregion

        // jobtype ratios
        public static int COUNT_OF_FEATURES = // _ => Binary Features
                                              233 // OsmTagsPreset 
                                              + 6 // _ => Block numerical features (25)
                                              + 1 // _ => TimeOfDay (13)
                                              + 1 // _ => Season (16)
                                              + 1 // _ => Weekday (17)
                                              + 7 // _ => From Activity (24)
                                              + 7 // _ => To Activity (31)
                                              + 5 // _ => ACC Median Values (36)
                                              + 5 // _ => ACC Min Values (41)
                                              + 5 // _ => ACC Max Values (46)
                                              + 5 // _ => ACC Avg Values (51)
                                              + 8 // _ => Cluster Percentage (59)
                                              + 40 // _ => bias for street weight
                                              + 6
                                              + 7; // tilt and direction
        #region others
        public static double PARK_ADJUST_RECREATIONAL_JOB_COUNT_COEFFICIENT = 0.694d;

        //mode
        public static string MODE_WALK = "walk";
        /// <summary>
        /// These values equal ModeOptions' first four entries and the strings ParseMode returns for
        /// 0 to 3; MODE_OTHER has no index in either.
        /// </summary>
        public static string MODE_BIKE = "bike";
        public static string MODE_CAR = "car";
        public static string MODE_TRANSIT = "transit";
        public static string MODE_OTHER = "other";

        /// <summary>
        /// Separate from MAX_FEASIBLE_DURATION: ParseDurationLevelIndex uses that array (40 minutes
        /// for walk and bike), not these 120-minute values.
        /// </summary>
        public static float MAX_DURATION_WALK = 120f;//mins
        public static float MAX_DURATION_BIKE = 120f;

        //trip purpose
        public static int[] ONE_DAY_TIME_PERIODS = Enumerable.Range(1, COUNT_OF_TIME_PERIOD).ToArray();//1- 6

        /// <summary>
        /// ParseActiviyType returns these fields, but ParseActiviyTypeIndex and the option lists
        /// repeat the same strings as literals, so changing a value here stops names from
        /// round-tripping through the two methods.
        /// </summary>
        public static string ACTIVITY_HOME = "home";
        public static string ACTIVITY_WORK = "work";
        public static string ACTIVITY_SCHOOL = "school";
        public static string ACTIVITY_SHOPERR = "shoperr";
        public static string ACTIVITY_SOCIALREC = "socialrec";
        public static string ACTIVITY_MEAL = "meal";
        public static string ACTIVITY_OTHER = "other"; //work
        public static string ACTIVITY_TRANSIT = "public_transit";

        //transit tags
        public static string[] NonPublicTransitRouteType = new string[] { "ferryway", "trolleyway", "monorail", "tram", "funicular", "subway", "railway", "highway" };
        public static string[] PublicTransitRouteType = new string[] { "ferry", "trolleybus", "monorail_bus", "tram", "funicular", "subway", "rail", "bus" };
        /// <summary>
        /// IdentifyPtTypes treats a requested type found here as a bus request and one in
        /// SubwayRouteType as a subway request. The two lists share no entries, so each requested
        /// type sets at most one flag.
        /// </summary>
        public static string[] BusRouteType = new string[] { "ferry", "trolleybus", "monorail_bus", "bus" };
        /// <summary>
        /// TransitSpeedFactor also checks this list and returns "2.5" for any of its four values.
        /// </summary>
        public static string[] SubwayRouteType = new string[] { "tram", "funicular", "subway", "rail" };

        /// <summary>
        /// Slots read from Keywords.prisarixTransitModeArray use the PrisarixTransitMode value cast
        /// to int (Road 0, Rail 1, Water 2, Aerial 3). Enum values are constants, so declaring the
        /// enum further down works, but reordering its members changes which Keywords entry each
        /// slot picks up.
        /// </summary>
        public static string[] TransitTypeTags = new string[] {
            //Water
            Keywords.prisarixTransitModeArray[(int) PrisarixTransitMode.Water] /*Ferry*/,
            "ferryway",
            //Road
            Keywords.prisarixTransitModeArray[(int) PrisarixTransitMode.Road] /*bus*/,
            "trolleyway",
            "trackway",
            "busway",
            //Rail
            Keywords.prisarixTransitModeArray[(int) PrisarixTransitMode.Rail] /*train*/,
            "railway",
            "light_rail",
            "monorail",
            "tram",
            "funicular",
            //Aerial=3
            Keywords.prisarixTransitModeArray[(int) PrisarixTransitMode.Aerial] /*aerial*/,
        };

        /// <summary>
        /// TransitSpeedFactor returns its factors as text, such as "2.5", not as numbers.
        /// </summary>
        public static string TRANSIT_SPEED_FACTOR = "transpdfactor";
        #endregion variable

        #region enums
        /// <summary>
        /// Members take implicit values 0 to 4 in declaration order. MapStringToStreetLevel sends
        /// motorway values to Express and trunk and primary values to Primary.
        /// </summary>
        public enum PrisarixStreetLevel
        {
            Primary,
            Express,
            Secondary,
            Local,
            Other
        }

        /// <summary>
        /// Other is 0, so default(PrisarixBuildingType) and any unassigned field of this type read
        /// as Other; ASSUMED_BUILDING_LEVEL_HEIGHT has a key for each of the five members.
        /// </summary>
        public enum PrisarixBuildingType
        {
            Other,
            Residential,
            Commercial,
            Industrial,
            Educational
        }

        /// <summary>
        /// Levels ascend from 0 to 4 in the order GetPopulationLevel's thresholds assign them.
        /// </summary>
        public enum PrisarixBlockPopulationLevel
        {
            VeryLow,
            Low,
            Medium,
            High,
            VeryHigh,
        }

        /// <summary>
        /// Same member names and values as PrisarixBuildingType but a distinct type, so converting
        /// between the two needs an explicit cast.
        /// </summary>
        public enum PrisarixGreenSpaceType
        {
            Other,
            Residential,
            Commercial,
            Industrial,
            Educational
        }

        /// <summary>
        /// Road, Rail, Water and Aerial take 0 to 3, the numbers TransitTypeTags uses to index
        /// Keywords.prisarixTransitModeArray; Other (4) is what the mapping methods return for
        /// values they do not recognize.
        /// </summary>
        public enum PrisarixTransitMode
        {
            Road,
            Rail,
            Water,
            Aerial,
            Other
        }
        #endregion

        #region methods

        /// <summary>
        /// Combines two array of demographic parameters by multiplying the proportion in the population.
        /// </summary>
        /// <param name="weight0to1"> The numbers between 0 and 1 indicating each type's proportion (size)</param>
        /// <param name="weightProportion"> Array that sums to 1 </param>
        /// <returns></returns>
        public static int CombineWeight(double[] weight0to1, double[] weightProportion)
        {
            // Each element of the two arrays correspond to the same element in our scheme (Type Index)
            double fraction = 0;
            // The loop runs over weight0to1's length, so weightProportion needs at least as many
            // elements or indexing throws IndexOutOfRangeException; any extra proportions are
            // ignored.
            for (var i = 0; i < weight0to1.Length; i++)
            {
                fraction += (weight0to1[i] * weightProportion[i]);
            }

            // Scales the weighted sum to the int range and rounds up. Example: weights {0.5, 1.0}
            // with proportions {0.4, 0.6} give 0.2 + 0.6 = 0.8, and Ceiling(0.8 × 2147483647) =
            // 1717986918. A sum of 0 returns 0, and the sum must stay between 0 and 1 for the
            // product to fit in an int.
            return (int)Math.Ceiling(fraction * int.MaxValue);
        }

        /// <summary>
        /// Calculates the adjusted distance for a route
        /// </summary>
        /// <param name="distance">The orginal distance of the graph object in meters</param>
        /// <param name="elevationGain">The total amount of elevation gain for the path in meters</param>
        /// <param name="mode">0 for walk, 1 for bike</param>
        public static double ApplyElevationBias(double distance, double elevationGain, int modeIndex)
        {
            // A mode index other than 0 or 1 leaves the multiplier NaN, and NaN carries through
            // the arithmetic to the return value.
            double biasMultiplier = double.NaN;
            if (modeIndex == 0)
                biasMultiplier = Key.ELEVATION_GAIN_PER_METER_EQUIVALENT_WALKING_DISTANCE_CHANGE;
            else if (modeIndex == 1)
                biasMultiplier = Key.ELEVATION_GAIN_PER_METER_EQUIVALENT_BIKING_DISTANCE_CHANGE;

            // the original distance is 690.2;
            double newDist = distance + distance / 690.2 * elevationGain * biasMultiplier;
            // Returns the ratio of adjusted to original distance, which reduces to 1 +
            // elevationGain × multiplier / 690.2 and so does not depend on distance. Example:
            // walking with a 10 m gain gives 1 + 10 × 10.31512 / 690.2 ≈ 1.149. A distance of 0
            // gives 0 / 0, which is NaN.
            return newDist / distance;
        }
        /// <summary>
        /// Given weather in season and timeofday index, return the index in agent acc weight array
        /// </summary>
        /// <param name="seasonOption"></param>
        /// <param name="timePeriodOption"></param>
        /// <returns></returns>
        public static int ParseWeatherDataIndex(string seasonOption, string timePeriodOption)//spring2+ tod1st = 0+1
        {
            // Each string may be an option name or numeric text, since both parse methods accept
            // either form.
            int seasonIndex = ParseSeasonOptionIndex(seasonOption);
            int timeIndex = ParseTimeOfDayOptionIndex(timePeriodOption);

            // Only a -1 from either parse is rejected. Season "all" parses to 4 and passes
            // through, and numeric text is not range-checked.
            if (seasonIndex == -1 || timeIndex == -1)
                return -1;

            // Season-major layout with COUNT_OF_TIME_PERIOD slots per season: summer (1) with time
            // index 2 gives 1 × 6 + 2 = 8, and winter with the last period gives 3 × 6 + 5 = 23.
            return (seasonIndex * COUNT_OF_TIME_PERIOD) + timeIndex;
        }

        public static int ParseDurationLevelIndex(int modeIndex, float minute)
        {
            // An infinite duration cannot be placed in a level and returns -1. NaN passes all
            // three checks, because every comparison with NaN is false, and ends up as level 4.
            if (minute == float.NegativeInfinity)
                return -1;

            if (minute == float.PositiveInfinity)
                return -1;

            // Indexing MAX_FEASIBLE_DURATION with a mode outside 0 to 3 throws
            // IndexOutOfRangeException before any level is chosen.
            if (minute > Key.MAX_FEASIBLE_DURATION[modeIndex])
            {
                return -1;//we are removing infeasible level,level 1 is special one
            }

            // Only the first COUNT_OF_DURATION_LEVELS - 1 thresholds are tested, so the fifth
            // column of DURATION_LEVELS_BY_MODE is not read here. Example for car (2): 12 minutes
            // is above 7.266 and 11.208 but at most 16.81, so the method returns 2.
            for (int i = 0; i < Key.COUNT_OF_DURATION_LEVELS - 1; i++)
            {
                if (minute <= Key.DURATION_LEVELS_BY_MODE[modeIndex, i])
                {
                    return i;
                }
            }

            // Reached when the minute value is above the fourth threshold but within the feasible
            // maximum: car at 30 minutes (over 25.932, under 45) returns 4.
            return Key.COUNT_OF_DURATION_LEVELS - 1;
        }

        /// <summary>
        /// Returns -1 for combinations outside the layout: bike levels above 1, every car level and
        /// transit levels above 0; walk accepts any level.
        /// </summary>
        public static int ParseACCIndex(int modeIndex, int jobIndex, int durationLevelIndex)
        {
            //if user can't use car; has no car access
            if (modeIndex == 1 && durationLevelIndex > 1)//there is no level 3,5 for bike mode, so we need to take this into account
                return -1;

            if (modeIndex == 2)
                return -1;

            if (modeIndex == 3 && durationLevelIndex > 0)
                return -1;

            // Four levels per job and 4 × 7 = 28 slots per mode. Walk (0), job 3, level 2 gives 2
            // + 3 × 4 + 0 = 14, and transit (3), job 0, level 0 gives 3 × 28 = 84.
            int index = durationLevelIndex + jobIndex * (Key.COUNT_OF_DURATION_LEVELS - 1) + modeIndex * (Key.COUNT_OF_DURATION_LEVELS - 1) * Key.COUNT_OF_JOB_TYPE;
            return index;
        }

        public static int ParseSeasonOptionIndex(string seasonString)
        {
            // Numeric text is tried first: "2" gives 2, and there is no range check, so "9" gives
            // 9. Convert.ToInt16 returns 0 for a null string, so null reads as spring.
            int seasonIndex = -1;
            try
            {
                seasonIndex = Convert.ToInt16(seasonString);

            }
            catch
            {
                // Non-numeric text, or a number beyond the Int16 range, throws and lands here. The
                // result is the position in SeasonOptions: -1 for an unknown or differently cased
                // name, and 4 for "all".
                seasonIndex = Key.SeasonOptions.IndexOf(seasonString);
            }

            return seasonIndex;
        }

        public static List<int> ParseSeasonIndices(List<string> seasonStrings)
        {
            List<int> indices = new List<int>();
            // When "all" appears anywhere in the list, every other entry is ignored and seasons 0
            // to 3 are returned. Otherwise each entry is parsed in order, so duplicates repeat and
            // unknown names appear as -1.
            if (!seasonStrings.Contains(Key.SeasonOptions.Last()))
                indices = seasonStrings.Select(x => Key.ParseSeasonOptionIndex(x)).ToList();
            else
                indices = Enumerable.Range(0, 4).ToList();//{"spring", "summer", "fall", "winter"};}

            return indices;
        }

        public static int ParseWeekdayOptionIndex(string weekdayString)
        {
            int weekdayIndex = -1;
            try
            {
                weekdayIndex = Convert.ToInt16(weekdayString);
            }
            catch
            {
                // Positions in WeekdayOptions are "weekend" 0, "weekday" 1 and "all" 2; numeric
                // text such as "1" skips the list entirely.
                weekdayIndex = Key.WeekdayOptions.IndexOf(weekdayString);
            }

            return weekdayIndex;
        }

        public static List<int> ParseWeekdayIndices(List<string> weekdayStrings)
        {
            List<int> indices = new List<int>();
            // With "all" present the result is {0, 1}, weekend then weekday; otherwise there is
            // one parsed index per entry.
            if (!weekdayStrings.Contains(Key.WeekdayOptions.Last()))
                indices = weekdayStrings.Select(x => Key.ParseWeekdayOptionIndex(x)).ToList();
            else
                indices = Enumerable.Range(0, 2).ToList();//"weekend","weekday"

            return indices;
        }

        public static List<int> ParseModeIndices(List<string> modeStrings)
        {
            List<int> indices = new List<int>();
            // "all" expands to 0 to COUNT_OF_MODE - 1. Otherwise each string goes through
            // ParseModeOptionIndex, so "car" gives 2 and numeric "3" gives 3.
            if (!modeStrings.Contains(Key.ModeOptions.Last()))
                indices = modeStrings.Select(x => Key.ParseModeOptionIndex(x)).ToList();
            else
                indices = Enumerable.Range(0, COUNT_OF_MODE).ToList();

            return indices;
        }

        public static List<int> ParseTimeOfDayIndices(List<string> timeOfDayStrings)
        {
            List<int> indices = new List<int>();
            // The sentinel is whatever TimeOfDayOptions ends with. Other entries parse to their
            // numeric value or to their position in that list.
            if (!timeOfDayStrings.Contains(Key.TimeOfDayOptions.Last()))
                indices = timeOfDayStrings.Select(x => Key.ParseTimeOfDayOptionIndex(x)).ToList();
            else
                indices = Enumerable.Range(0, COUNT_OF_TIME_PERIOD).ToList();

            return indices;
        }

        public static List<int> ParseFromActivityIndices(List<string> fromActivityStrings)
        {
            List<int> indices = new List<int>();
            // The "all" expansion covers 0 to 7, eight indices including "other" at 0. A list of
            // names gives positions in FromActivities, e.g. ["home", "meal"] gives [1, 6].
            if (!fromActivityStrings.Contains(Key.FromActivities.Last()))
                indices = fromActivityStrings.Select(x => Key.ParseFromActivityIndex(x)).ToList();
            else
                indices = Enumerable.Range(0, COUNT_OF_ACTIVITY_TYPES + 1).ToList();//0-clusterCount

            return indices;
        }

        public static List<int> ParseToActivityIndices(List<string> toActivityStrings)
        {
            List<int> indices = new List<int>();
            // Same expansion as the origin list, over ToActivities positions 0 to 7.
            if (!toActivityStrings.Contains(Key.ToActivities.Last()))
                indices = toActivityStrings.Select(x => Key.ParseToActivityIndex(x)).ToList();
            else
                indices = Enumerable.Range(0, COUNT_OF_ACTIVITY_TYPES + 1).ToList();

            return indices;
        }

        public static List<int> ParseClusterLabels(List<string> travelerTypeStrings)
        {
            List<int> indices = new List<int>();
            // Labels are one-based: "all" gives 1 to 8, "traveler type 3" gives 3, and an unknown
            // name gives 0.
            if (!travelerTypeStrings.Contains(Key.TravelerTypesOptions.Last()))
                indices = travelerTypeStrings.Select(x => Key.ParseClusterLabel(x)).ToList();
            else
                indices = Enumerable.Range(1, COUNT_OF_CLUSTER).ToList();// cluster 1-8

            return indices;
        }

        public static List<int> ParseDurationLevelIndices(List<string> durationLevelStrings)
        {
            List<int> indices = new List<int>();
            // "all" gives 0 to 4, which includes "unavailable"; names map to their DurationLevels
            // positions, from "very short" 0 to "unavailable" 4.
            if (!durationLevelStrings.Contains(Key.DurationLevels.Last()))
                indices = durationLevelStrings.Select(x => Key.ParseDurationLevelIndex(x)).ToList();
            else
                indices = Enumerable.Range(0, Key.COUNT_OF_DURATION_LEVELS).ToList();

            return indices;
        }

        /// <summary>
        /// Shares its name with the overload above, but this one takes a level name or a number,
        /// not minutes.
        /// </summary>
        public static int ParseDurationLevelIndex(string durationLevelString)
        {
            int durationIndex = -1;
            try
            {
                durationIndex = Convert.ToInt16(durationLevelString);
            }
            catch
            {
                durationIndex = Key.DurationLevels.IndexOf(durationLevelString);
            }

            return durationIndex;
        }

        public static int ParseModeOptionIndex(string modeOptionString)
        {
            // The result is a position in ModeOptions (walk 0 to transit 3, "all" 4). Unlike
            // ParseModeIndex, this method accepts numeric text and returns 4 rather than -1 for
            // "all".
            int timePeriodIndex = -1;
            try
            {
                timePeriodIndex = Convert.ToInt16(modeOptionString);
            }
            catch
            {
                timePeriodIndex = Key.ModeOptions.IndexOf(modeOptionString);
            }

            return timePeriodIndex;
        }

        public static int ParseTimeOfDayOptionIndex(string timeOfDayOptionString)
        {
            // Numeric text takes precedence over names. A name must match a TimeOfDayOptions entry
            // exactly, case included, or -1 is returned.
            int timePeriodIndex = -1;
            try
            {
                timePeriodIndex = Convert.ToInt16(timeOfDayOptionString);
            }
            catch
            {
                timePeriodIndex = Key.TimeOfDayOptions.IndexOf(timeOfDayOptionString);
            }

            return timePeriodIndex;
        }

        public static int ParseFromActivityIndex(string fromActivityString)
        {
            // Returns positions in FromActivities, the same numbering ParseActiviyTypeIndex uses
            // for names 0 to 7, but an unknown name gives -1 here instead of 0.
            int actIndex = -1;
            try
            {
                actIndex = Convert.ToInt16(fromActivityString);
            }
            catch
            {
                actIndex = Key.FromActivities.IndexOf(fromActivityString);
            }

            return actIndex;
        }

        public static int ParseClusterLabel(string travelerTypeString)
        {
            int clusterLabel = -1;
            try
            {
                // Numeric input is treated as zero-based and shifted by one, so "0" gives label 1
                // and "3" gives 4.
                clusterLabel = Convert.ToInt16(travelerTypeString) + 1;
            }
            catch
            {
                // List positions are zero-based too: "traveler type 1" at 0 becomes 1, and an
                // unknown name (IndexOf -1) becomes 0, which is outside the labels 1 to 8.
                clusterLabel = Key.TravelerTypesOptions.IndexOf(travelerTypeString) + 1;
            }

            return clusterLabel;
        }

        public static int ParseToActivityIndex(string toActivityString)
        {
            // Same rules as ParseFromActivityIndex, applied to ToActivities; "all" gives 8.
            int actIndex = -1;
            try
            {
                actIndex = Convert.ToInt16(toActivityString);
            }
            catch
            {
                actIndex = Key.ToActivities.IndexOf(toActivityString);
            }

            return actIndex;
        }

        public static bool TryGetTransitMode(string osmTag, out PrisarixTransitMode? transitMode)
        {
            transitMode = null;
            // Lower-casing and trimming make "Route=Bus " and "route=bus" equivalent; a null tag
            // throws NullReferenceException here.
            string fixedOsmTag = osmTag.ToLower().Trim();
            // The key is the text before the first '=' and the value is the text after the last
            // '='. A tag without '=' gives the whole string for both, so "route" passes the key
            // check and maps to Other.
            string key = fixedOsmTag.Split('=').First();
            List<string> transitKeys = new List<string>() {
                "route",
                "route_master",
                "highway",
                "railway",
                "public_transport",
            };

            // The only false return: the key is not a transit key, for example "building=yes", and
            // transitMode stays null.
            if (!transitKeys.Contains(key))
                return false;

            string value = fixedOsmTag.Split('=').Last();

            // These lists include the stop values "bus_stop", "tram_stop" and "platform", which
            // MapStringToTransitMode lacks, so "highway=bus_stop" gives Road here while "bus_stop"
            // alone gives Other there.
            List<string> roadTransitModes = new List<string>()
                {
                    "bus",
                    "coach",
                    "share_taxi",
                    "trolleybus",
                    "bus_stop",
                };
            List<string> railTransitModes = new List<string>()
                { "train", "rail", "railway", "subway", "light_rail", "monorail", "tram", "funicular" , "tram_stop", "platform" };
            List<string> waterTransitModes = new List<string>() { "ferry" };
            List<string> aerialTransitModes = new List<string>() { "aerialway" };

            if (roadTransitModes.Contains(value))
            {
                transitMode = PrisarixTransitMode.Road;
            }
            else if (railTransitModes.Contains(value))
            {
                transitMode = PrisarixTransitMode.Rail;
            }
            else if (waterTransitModes.Contains(value))
            {
                transitMode = PrisarixTransitMode.Water;
            }
            else if (aerialTransitModes.Contains(value))
            {
                transitMode = PrisarixTransitMode.Aerial;
            }
            else//airplane/maritime/spacecraft/fairway/hiking/train(disused/abandoned)
            {
                // Any other value under an accepted key still returns true, with Other;
                // "highway=primary" therefore counts as a transit tag of mode Other.
                transitMode = PrisarixTransitMode.Other;
            }

            return true;
        }

        public static PrisarixTransitMode MapStringToTransitMode(string inputValue)
        {
            // Takes a bare value, not a key=value tag. "Bus" and " bus" both map to Road after
            // lower-casing and trimming, and a null input throws NullReferenceException.
            string key = inputValue.ToLower().Trim();

            List<string> roadTransitModes = new List<string>()
            {
                "bus",
                "coach",
                "share_taxi",
                "trolleybus",
            };
            List<string> railTransitModes = new List<string>()
                { "train", "rail", "railway", "subway", "light_rail", "monorail", "tram", "funicular" };
            List<string> waterTransitModes = new List<string>() { "ferry" };
            List<string> aerialTransitModes = new List<string>() { "aerialway" };

            if (roadTransitModes.Contains(key))
            {
                return PrisarixTransitMode.Road;
            }
            else if (railTransitModes.Contains(key))
            {
                return PrisarixTransitMode.Rail;
            }
            else if (waterTransitModes.Contains(key))
            {
                return PrisarixTransitMode.Water;
            }
            else if (aerialTransitModes.Contains(key))
            {
                return PrisarixTransitMode.Aerial;
            }
            else//airplane/maritime/spacecraft/fairway/hiking/train(disused/abandoned)
            {
                return PrisarixTransitMode.Other;
            }
        }

        public static PrisarixStreetLevel MapStringToStreetLevel(string inputValue)
        {

            // Matches are exact after lower-casing and trimming, so "Primary_Link " gives Primary;
            // both "living_street" and "living street" count as Local.
            string key = inputValue.ToLower().Trim();

            List<string> motor = new List<string>() {
                "motorway",
                "motorway_link",
                "motorway_junction"
            };
            List<string> trunk = new List<string>(){
                "trunk",
                "trunk_link",
                "primary",
                "primary_link"
            };
            List<string> secondary = new List<string>() {
                "secondary",
                "secondary_link",
                "tertiary"
            };
            List<string> local = new List<string>() {
                "residential",
                "unclassified",
                "living_street",
                "living street",
                "service",
                "road",
                "yes"
            };

            // Motorway values map to Express, and trunk and primary values map to Primary.
            // "tertiary_link" and any unlisted value fall through to Other.
            if (motor.Contains(key))
            {
                return PrisarixStreetLevel.Express;
            }
            else if (trunk.Contains(key))
            {
                return PrisarixStreetLevel.Primary;
            }
            else if (secondary.Contains(key))
            {
                return PrisarixStreetLevel.Secondary;
            }
            else if (local.Contains(key))
            {
                return PrisarixStreetLevel.Local;
            }
            else//living_street/footway/steps/cycleway/pedestrian/motorway_link/emergency_access/track/path
            {
                return PrisarixStreetLevel.Other;
            }
        }

        public static PrisarixBuildingType MapStringToBuildingType(string inputValue)
        {
            // Only exact names match after lower-casing and trimming, so "Apartments" gives
            // Residential but "apartment" and "yes" give Other.
            string key = inputValue.ToLower().Trim();

            List<string> resident = new List<string>() { "house",
                "residential","detached",
                "semidetached_house",
                "terrace",
                "apartments",
                "bungalow",
                "hut",
                "cabin",
                "static_caravan",
                "allotment_house",
                "boathouse",
                "dormitory",
                "ger"
            };
            List<string> commerce = new List<string>() { "commercial", "retail", "office", "hotel" };
            // "service" is in this list, so it maps to Industrial here, while
            // MapStringToStreetLevel maps the same word to Local.
            List<string> industry = new List<string>() {
                "industrial",
                "warehouse",
                "manufacture",
                "storage_tank",
                "silo",
                "hangar",
                "shed",
                "garage",
                "garages",
                "carport",
                "farm_auxiliary",
                "roof",
                "service"
            };
            List<string> education = new List<string>() { "school", "university", "college", "kindergarten" };

            if (resident.Contains(key))
            {
                return PrisarixBuildingType.Residential;
            }
            else if (commerce.Contains(key))
            {
                return PrisarixBuildingType.Commercial;
            }
            else if (industry.Contains(key))
            {
                return PrisarixBuildingType.Industrial;
            }
            else if (education.Contains(key))
            {
                return PrisarixBuildingType.Educational;
            }
            else
            {
                return PrisarixBuildingType.Other;
            }
        }

        public static PrisarixBlockPopulationLevel GetPopulationLevel(double population)
        {
            // Upper bounds are inclusive: 1000 is VeryLow, 1000.5 is Low, 50000 is High and 50001
            // is VeryHigh. Negative values are VeryLow, and NaN fails every comparison and lands
            // in VeryHigh.
            if (population <= 1000)
            {
                return PrisarixBlockPopulationLevel.VeryLow;
            }
            else if (population <= 5000)
            {
                return PrisarixBlockPopulationLevel.Low;
            }
            else if (population <= 10000)
            {
                return PrisarixBlockPopulationLevel.Medium;
            }
            else if (population <= 50000)
            {
                return PrisarixBlockPopulationLevel.High;
            }
            else
            {
                return PrisarixBlockPopulationLevel.VeryHigh;
            }
        }

        /// <summary>
        /// Parses input index to time of day string.
        /// </summary>
        /// <param name="timeOfDayIndex"></param>
        /// <returns></returns>
        public static string ParseTimeOfDay(int timeOfDayIndex)
        {
            // Six labels for indices 0 to 5; any other index throws IndexOutOfRangeException. The
            // wording differs from TimePeriodToHour's keys ("early morning (12am - 6am)" versus
            // "early morning (12-6)"), so a lookup there with this output finds nothing.
            string[] options = new string[] { "early morning (12am - 6am)", "morning (6am - 11am)", "noon (11am - 3pm)", "afternoon (3pm - 5pm)", "evening (5pm - 9pm)", "night (9pm - 12am)" };
            return options[timeOfDayIndex];
        }

        /// <summary>
        /// Parses the activity type index to user input string.
        /// </summary>
        /// <param name="activityTypeIndex"></param>
        /// <returns></returns>
        public static string ParseActiviyType(int activityTypeIndex)
        {
            // Indices 1 to 7 name an activity; 0, negative values and anything above 7 all return
            // "other".
            switch (activityTypeIndex)
            {
                case 1: return ACTIVITY_HOME;
                case 2: return ACTIVITY_WORK;
                case 3: return ACTIVITY_SCHOOL;
                case 4: return ACTIVITY_SHOPERR;
                case 5: return ACTIVITY_SOCIALREC;
                case 6: return ACTIVITY_MEAL;
                case 7: return ACTIVITY_TRANSIT;
                default: return ACTIVITY_OTHER;
            }
        }

        /// <summary>
        /// Parses activity index to user-friendly activity name string
        /// </summary>
        /// <param name="activityType"></param>
        /// <returns></returns>
        public static int ParseActiviyTypeIndex(string activityType)
        {
            // Case-sensitive exact match; any unlisted string, including "Home", "other" and
            // "all", returns 0.
            switch (activityType)
            {
                case "home": return 1;
                case "work": return 2;
                case "school": return 3;
                case "shoperr": return 4;
                case "socialrec": return 5;
                case "meal": return 6;
                case "public_transit": return 7;
                default: return 0;
            }
        }

        public static int ParseODActivityIndex(string originActivity, string destActivity)
        {
            // Both names go through ParseActiviyTypeIndex, so an unknown name counts as activity 0
            // instead of failing.
            return ParseODActivityIndex(ParseActiviyTypeIndex(originActivity), ParseActiviyTypeIndex(destActivity));
        }

        public static int ParseODActivityIndex(int originActivityIndex, int destActivityIndex)
        {
            // Origin-major with COUNT_OF_ACTIVITY_TYPES + 1 = 8 destinations per origin: home (1)
            // to work (2) gives 1 × 8 + 2 = 10, and the full range is 0 to 63.
            return originActivityIndex * (COUNT_OF_ACTIVITY_TYPES + 1) + destActivityIndex;
        }

        public static int MapActivityToJobCountIndex(string activityType)
        {
            // Returns a job-count position for the four listed activities and -1 for everything
            // else, including "home" and "work"; the positions lie within 0 to COUNT_OF_JOB_TYPE -
            // 1.
            switch (activityType)
            {
                case "school": return 6;
                case "shoperr": return 0;
                case "socialrec": return 1;
                case "meal": return 2;
                default: return -1;
            }
        }

        /// <summary>
        /// Returns a selector, not a value. Unlisted activities get a selector that ignores its
        /// argument and always yields -1, so the method never returns null.
        /// </summary>
        public static Func<Location, int> MapActivityToPoiCount(string activityType)
        {
            switch (activityType)
            {
                case "school": return x => x.UrbanFeatures.PoiCount_School;
                case "shoperr": return x => x.UrbanFeatures.PoiCount_Shop;
                case "socialrec": return x => x.UrbanFeatures.PoiCount_Leisure;
                case "meal": return x => x.UrbanFeatures.PoiCount_Food;
                default: return x => -1;
            }
        }

        /// <summary>
        /// Maps a traveler job index to the job-count positions it draws on: 0 gives {6}, 1 gives
        /// {0, 1, 2}, 2 to 4 give {3}, {4} and {5}, and -1 gives an empty list. Any other index
        /// throws. Each call builds a new list, so callers may modify it.
        /// </summary>
        public static List<int> MapTravelerJobIndexToJobCountIndex(int jobIndex)
        {
            // job Types = { "Admin and retail workers", "Service workers", "professional and manufacturing workers", "laborers", "Students" };
            if (jobIndex == 0) /*Admin and retail workers*/
            {
                return new List<int>() { 6 };
            }
            else if (jobIndex == 1) /*Service workers*/
            {
                return new List<int>() {
                        0/*"cnt_rtl"*/,
                        1/*"cnt_rec"*/,
                        2
                    };
            }
            else if (jobIndex == 2) /*professional and manufacturing workers*/
            {
                return new List<int>() { 3/*"cnt_pool_prof"*/ };
            }
            else if (jobIndex == 3)  /*laborers*/
            {
                return new List<int>() { 4/*"cnt_pool_manu"*/ };
            }
            else if (jobIndex == 4)/*students*/
            {
                return new List<int>() { 5/*"cnt_pool_schl"*/ };
            }
            else if (jobIndex == -1)
            {
                return new List<int>();
            }
            else throw new Exception("Invalide job index for the traveler");
        }

        /// <summary>
        /// Parses mode name to user-friendly mode name
        /// </summary>
        /// <param name="modeIndex"></param>
        /// <returns></returns>
        public static string ParseMode(int modeIndex)
        {
            // Inverse of ParseModeIndex for 0 to 3; any other index, including the 4 that
            // ParseModeOptionIndex returns for "all", gives null.
            switch (modeIndex)
            {
                case 0: return MODE_WALK;
                case 1: return MODE_BIKE;
                case 2: return MODE_CAR;
                case 3: return MODE_TRANSIT;
                default: return null;
            }
        }

        /// <summary>
        /// Parses mode name to user-friendly mode name
        /// </summary>
        /// <param name="modeIndex"></param>
        /// <returns></returns>
        public static int ParseModeIndex(string modeName)
        {
            // Accepts exact, case-sensitive names only, with no numeric parsing; "Walk" and "all"
            // both return -1.
            switch (modeName)
            {
                case "walk": return 0;
                case "bike": return 1;
                case "car": return 2;
                case "transit": return 3;
                default: return -1;
            }
        }

        public static (int mode, int duration) ParseModeDurationIndex(int modeDurationPredictedIndex)
        {
            // Splits a combined index using COUNT_OF_DURATION_LEVELS = 5 levels per mode: 13 gives
            // mode 13 / 5 = 2 and duration 13 % 5 = 3. Integer division truncates toward zero, so
            // -1 gives mode 0 and duration -1.
            int modeIndex = (int)(modeDurationPredictedIndex / Key.COUNT_OF_DURATION_LEVELS);
            int durationIndex = (int)(modeDurationPredictedIndex % Key.COUNT_OF_DURATION_LEVELS);

            return (modeIndex, durationIndex);
        }

        public static int ParseModeDurationIndex(int modeIndex, int durationIndex)
        {
            // Inverse of the overload above: mode 2 with duration 3 gives 2 × 5 + 3 = 13. There is
            // no range check, so a duration of 5 lands in the next mode's block.
            int modeDurationIndex = modeIndex * Key.COUNT_OF_DURATION_LEVELS + durationIndex;
            return modeDurationIndex;
        }

        // PUBLIC TRANSPORT METHODS
        private static (bool, bool) IdentifyPtTypes(string[] ptTypeKeys)
        {
            // Types found in neither list are ignored, and matching is case-sensitive. "ferry" is
            // in BusRouteType, so a ferry request is handled by IsPtStop as a bus request.
            bool subwayFound = false;
            bool busFound = false;
            foreach (var ptKey in ptTypeKeys)
            {
                if (SubwayRouteType.Contains(ptKey))
                    subwayFound = true;
                else if (BusRouteType.Contains(ptKey))
                    busFound = true;
            }

            // When both flags are false, no specific type was recognized and the public IsPtStop
            // falls back to accepting any stop.
            return (subwayFound, busFound);
        }

        /// <summary>
        /// Identify whether the passed tags are of a public transport stop
        /// </summary>
        /// <param name="tags">A collection of openstreemap tags to identify public transport stop</param>
        public static bool IsPtStop(OsmSharp.Tags.TagsCollectionBase tags, string[] ptTypeKeys)
        {
            (bool subwayFound, bool busFound) = IdentifyPtTypes(ptTypeKeys);
            // Identify bus or subway stops specifically
            if (busFound | subwayFound)
            {
                // Identify ptType user input
                return (busFound && IsBusStop(tags)) || (subwayFound && IsSubwayStop(tags));
            }
            else // Identify any PT type stop
                return IsPtStop(tags);
        }

        /// <summary>
        /// Identify whether the passed tags are of a public transport stop
        /// </summary>
        /// <param name="tags">A collection of openstreemap tags to identify public transport stop</param>
        private static bool IsPtStop(OsmSharp.Tags.TagsCollectionBase tags)
        {
            // Any one of the listed pairs is enough, and so is any "station" key whatever its
            // value; ContainsKey is the only check here that ignores the value.
            return tags.Contains("highway", "bus_stop") ||
                        tags.Contains("railway", "tram_stop") ||
                        tags.Contains("railway", "station") ||
                        tags.Contains("railway", "stop") ||
                        tags.Contains("railway", "subway_entrance") ||
                        tags.ContainsKey("station") ||
                        tags.Contains("public_transport", "platform") ||
                        tags.Contains("public_transport", "stop_position")
                        || tags.Contains("public_transport", "station");
        }

        /// <summary>
        /// Identify whether the passed tags are of a public bus stop
        /// </summary>
        /// <param name="tags">A collection of openstreemap tags to identify a bus stop</param>
        public static bool IsBusStop(OsmSharp.Tags.TagsCollectionBase tags)
        {
            // The general stop test runs first, so "bus=yes" alone is not enough and needs another
            // stop tag such as "public_transport=platform"; "highway=bus_stop" passes both tests
            // by itself.
            if (IsPtStop(tags))
            {
                if (tags.Contains("highway", "bus_stop") || tags.Contains("bus", "yes"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Identify whether the passed tags are of a public subway stop
        /// </summary>
        /// <param name="tags">A collection of openstreemap tags to identify a subway stop</param>
        public static bool IsSubwayStop(OsmSharp.Tags.TagsCollectionBase tags)
        {
            // "railway=subway_entrance" and "station=subway" each pass both checks alone, since
            // the first test already accepts them; "subway=yes" needs a separate stop tag.
            if (IsPtStop(tags))
            {
                if (tags.Contains("station", "subway") ||
                    tags.Contains("subway", "yes") ||
                    tags.Contains("railway", "subway_entrance"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the transit speed factor from the routetype
        /// </summary>
        /// <param name="routeType">The type of the transit route tag</param>
        public static string TransitSpeedFactor(string routeType)
        {
            // Matching is exact and case-sensitive, so "Subway" falls to the default "1", while
            // "subway" gets "2.5".
            if (SubwayRouteType.Contains(routeType))
            {
                // Faster in subways
                return "2.5";
            }
            else if (routeType == "link")
            {
                // Removing connection penalty to transit
                return "0.65";
            }
            else
            {
                // "1.0" Transit is faster by default than other modes
                return "1";
            }
        }
        #endregion

        /// <summary>
        /// Each path helper inserts projectName verbatim between square brackets in a fixed file
        /// name under projectDirectory; directory "p" and name "demo" give
        /// p/merged_tiger_cbg[demo].geojson with the platform's separator. A name containing a
        /// separator adds directory levels.
        /// </summary>
        public static string TigerCbgPath(string projectDirectory, string projectName)
            => Path.Combine(projectDirectory, $"merged_tiger_cbg[{projectName}].geojson");

        public static string TigerPumaPath(string projectDirectory, string projectName)
            => Path.Combine(projectDirectory, $"merged_tiger_puma[{projectName}].geojson");

        public static string LodesPath(string projectDirectory, string projectName)
            => Path.Combine(projectDirectory, $"merged_lodes[{projectName}].csv");

        public static string PopulationProfilePath(string projectDirectory, string projectName)
            => Path.Combine(projectDirectory, $"merged_cluster_distribution[{projectName}].csv");


        /// <summary>
        /// The suffixes are literals equal to OSM_PBF_EXTENSION and OSM_EXTENSION, so reassigning
        /// those fields does not change the paths built here.
        /// </summary>
        public static string OsmPath(string projectDirectory, string projectName, bool pbf)
        {
            if (pbf)
                return Path.Combine(projectDirectory, $"merged_osm[{projectName}].osm.pbf");
            else
                return Path.Combine(projectDirectory, $"merged_osm[{projectName}].osm");
        }

        #region Predictor

        /// <summary>
        /// Copies values into self starting at index, changing the array in place and returning the
        /// same array so calls can chain. Array.Copy throws ArgumentException when index +
        /// values.Length exceeds self.Length.
        /// </summary>
        private static T[] Set<T>(this T[] self, int index, params T[] values)
        {
            Array.Copy(values, 0, self, index, values.Length);
            return self;
        }

        /// <summary>
        /// Returns a zeroed array of the given length with a single 1; a labelIndex outside 0 to
        /// length - 1 throws IndexOutOfRangeException.
        /// </summary>
        private static int[] OneHot(int length, int labelIndex)
        {
            var ret = new int[length];
            ret[labelIndex] = 1;
            return ret;
        }

        /// <summary>
        /// Assign 1 to the corresponding traveler parameters.
        /// </summary>
        /// <param name="features"></param>
        /// <param name="clusterIndex"></param>
        /// <returns></returns>
        public static float[] UpdateFeatureCluster(this float[] features, int clusterIndex)
        {
            // Writes slots 0 to 6 (COUNT_OF_CLUSTER - 1 = 7). Indices 0 to 6 set one slot, e.g. 2
            // gives 0,0,1,0,0,0,0, while 7 or higher leaves all seven at zero. A negative index
            // passes the check and makes OneHot throw.
            var cluster = new int[Key.COUNT_OF_CLUSTER - 1];
            if (clusterIndex < Key.COUNT_OF_CLUSTER - 1) // Handling unique cluster count that come from the model
                cluster = OneHot(Key.COUNT_OF_CLUSTER - 1, clusterIndex);
            return features.Set(0, cluster
                .Select(x => Convert.ToSingle(x))
                .ToArray());
        }

        /// <summary>
        /// Assign 1 to the corresponding timeofday parameters.
        /// </summary>
        /// <param name="features"></param>
        /// <param name="timeOfDayIndex"></param>
        /// <returns></returns>
        public static float[] UpdateFeatureTimeOfDay(this float[] features, int timeOfDayIndex)
        {
            var timeOfDay = new int[Key.COUNT_OF_TIME_PERIOD - 1];
            if (timeOfDayIndex < Key.COUNT_OF_TIME_PERIOD - 1) // Handling unique cluster count that come from the model
                timeOfDay = OneHot(Key.COUNT_OF_TIME_PERIOD - 1, timeOfDayIndex);
            // Writes five slots, 7 to 11: time index 1 sets slot 8, and index 5, the last period,
            // leaves all five zero.
            return features.Set(7, timeOfDay
                .Select(x => Convert.ToSingle(x))
                .ToArray());
        }

        /// <summary>
        /// Assign 1 to the corresponding season parameters.
        /// </summary>
        /// <param name="features"></param>
        /// <param name="seasonIndex"></param>
        /// <returns></returns>
        public static float[] UpdateFeatureSeason(this float[] features, int seasonIndex)
        {
            // Writes three slots, 12 to 14: spring (0) sets slot 12, and winter (3) or "all" (4)
            // leaves them zero.
            var season = new int[3];
            if (seasonIndex < 3) // Handling unique season count that come from the model
                season = OneHot(3, seasonIndex);
            return features.Set(12, season
                .Select(x => Convert.ToSingle(x))
                .ToArray());
        }

        /// <summary>
        /// Writes slot 15. The integer is copied as given with no 0/1 check, so 2 becomes 2.0.
        /// </summary>
        public static float[] UpdateFeatureWeekend(this float[] features, int isWeekend)
        {
            var weekend = new float[] { Convert.ToSingle(isWeekend) };
            return features.Set(15, weekend);
        }

        public static float[] UpdateFeatureACC(this float[] features, float[] values)
        {
            // Expects COUNT_OF_MODE × COUNT_OF_JOB_TYPE × (COUNT_OF_DURATION_LEVELS - 1) values,
            // which is 112 with four modes; any other length throws a bare Exception with no
            // message.
            var feasibleCount = Key.COUNT_OF_MODE * Key.COUNT_OF_JOB_TYPE * (Key.COUNT_OF_DURATION_LEVELS - 1);
            if (values.Length != feasibleCount)
                throw new Exception();
            // Writes from slot 7, the same start as UpdateFeatureTimeOfDay, so when both run on
            // one array the later call sets the overlapping slots. The array needs at least 7 +
            // values.Length slots.
            return features.Set(7, values);
        }

        public static float[] UpdateFeatureOriginActivity(this float[] features,
            int activityIndex)
        {
            // Writes six slots, 128 to 133. Activity 0 ("other") leaves them zero, and 1 to 6 set
            // slot 127 + index, so home (1) sets 128. Index 7 ("public_transit") asks OneHot for
            // position 6 of six and throws.
            var activity = new int[COUNT_OF_ACTIVITY_TYPES - 1];
            if (activityIndex > 0)
                activity = OneHot(COUNT_OF_ACTIVITY_TYPES - 1, activityIndex - 1);
            return features.Set(128, activity
                .Select(x => Convert.ToSingle(x))
                .ToArray());
        }

        public static float[] UpdateFeatureDestActivity(this float[] features,
            int activityIndex)
        {
            // Same encoding at slots 134 to 139, so the array must hold at least 140 values; meal
            // (6) sets slot 139.
            var activity = new int[COUNT_OF_ACTIVITY_TYPES - 1];
            if (activityIndex > 0)
                activity = OneHot(COUNT_OF_ACTIVITY_TYPES - 1, activityIndex - 1);
            return features.Set(134, activity
                .Select(x => Convert.ToSingle(x))
                .ToArray());
        }

        public static float[] UpdateFeaturePopulationDensity(this float[] features,
            float population1kPerSqkm)
        {
            // Slot 6 is also the last slot UpdateFeatureCluster writes, so whichever of the two
            // calls runs later sets that value.
            return features.Set(6, population1kPerSqkm);
        }

        #endregion
    }
}
