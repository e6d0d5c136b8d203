/*
 * Gives the plug-in its constant texts, GUID strings, an icon and option lists. Every member is an
 * expression-bodied static property or method, so its value is computed again on each read and
 * nothing is cached here. Most members return literals. A few derive their value: DefaultDirectory
 * reads the system temp path, WalkOption and ModeTypes read Keywords.prisarixModeArray,
 * DEFAULT_CLUSTER_PERCENT reads Key.COUNT_OF_CLUSTER, and the *_dut methods pick an entry by
 * position. The file-name members that contain {0} are composite format templates.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Prisarix.Data.Origin;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Names, labels, messages, file names and option texts that the components read from Core's
    /// Key but Core's Key does not hold. Key is Core's static class, so they are added to it as
    /// static extension members; each text is the plain English its name says, and each GUID is a
    /// fresh one, fixed here.
    /// </summary>
    public static class KeyPlugin
    {
        /// <summary>
        /// Members of an extension block on a static type are called like the type's own members,
        /// for example Key.RESULT. If Core's Key declares a member with the same name, the language
        /// resolves to Core's member, not the extension.
        /// </summary>
        extension(Prisarix.Core.Data.Key)
        {
            // Component names and GUIDs
            public static string BLOCK_METADATA => "Block Metadata";
            public static string COMPONENT_IMPORT_BLOCKS => "Import Blocks";
            // The GUID is kept as text. A caller that needs a Guid must parse it, for example with
            // new Guid(Key.COMPONENT_GUID_IMPORT_BLOCKS).
            public static string COMPONENT_GUID_IMPORT_BLOCKS => "2b6f0d3e-8c41-4e7a-9f15-6d2a7c3b9e84";
            public static string CONFIG_SIMULATION => "Configure Simulation";
            public static string CREATE_AGENT => "Create Agent";
            public static string CREATE_POPULATION => "Create Population";
            public static string PrisarixPalnningEngineName => "Prisarix Planning Engine";
            public static string VG_COMPONENT_NAME => "Voxel Grid";
            public static string VoxeltoBoxName => "Voxel to Box";
            public static string VoxeltoBoxDescription => "Turns each voxel of a sparse voxel grid into a box mesh";
            public static string TripVolumeTransitCategory => "Trip Volume on Transit";
            public static string TripVolumeTransitComponentID => "5e9c1a47-2d8b-4f63-a0e1-7b4c9d2f6a38";
            // The embedded resource is looked up again on every read, because this property does
            // not keep the Bitmap.
            public static Bitmap TripVolumeTransitIcon => Resources.GetEmbeddedResourceBitmap("TripVolumeTransitIcon.png");
            public static string TripVolumeTransitLegendTitle => "Trip Volume on Transit";

            // Parameter names and descriptions
            public static string AGE => "AGE";
            // AGE ("AGE") and AGE2 ("Age") differ only in letter case, so a case-sensitive lookup
            // treats them as two different keys.
            public static string AGE2 => "Age";
            public static string AIR => "walk";
            public static string BICYCLE => "bike";
            public static string BLOCKS => "Blocks";
            public static string BLOCKS_TO_NOT_SIMULATE => "Blocks Not To Simulate";
            public static string BLOCK_BEDS_OFFERED => "Beds Offered";
            public static string BLOCK_POI_AMENITY => "cnt_Amenity";
            public static string BLOCK_POLYGONS => "Block Polygons";
            public static string BLOCK_ROOMS_OFFERED => "Rooms Offered";
            public static string BeautifulCurveParamName => "Curves";
            public static string BeautifulCurveParamNameAlias => "Crv";
            public static string DECIDER_MODEL => "Decider Model";
            public static string DEFAULT_MODE => "all";
            public static string DRIVE => "car";
            public static string EDUC => "EDUC";
            public static string EDUCATION => "Education level";
            public static string HAVE_CHILD => "Have Child";
            public static string HHCHILD => "HHCHILD";
            public static string HHSIZE => "HHSIZE";
            public static string HOUSEHOLD_SIZE => "Household size";
            public static string INCLUDE_RESIDENTS => "Include Residents";
            public static string INCLUDE_TOURISTS => "Include Tourists";
            public static string INCLUDE_TRANSIT_STOP_TRIPS => "Include Transit Stop Trips";
            public static string JOB_INDEX => "Job Index";
            public static string LIDAR => "Lidar";
            public static string MAX_AGENTS_GENERATE_PER_BLOCK => "Max Agents Per Block";
            public static string METADATA => "Metadata";
            public static string MODE => "Mode";
            public static string OCCUPATION => "OCCAT";
            public static string OVERWRITE_AGENTS => "Overwrite Agents";
            public static string POINTS => "Points";
            public static string POPULATION => "Population";
            public static string RANDOMSEED => "Random Seed";
            public static string RESIDENTS_PER_AGENT => "Residents Per Agent";
            public static string RESULT => "Result";
            public static string RouteDataParamName => "Route Data";
            public static string SAVE_FILE => "Save File";
            public static string SIMULATION_CONFIG => "Simulation Config";
            public static string TOGGLE_ADD_ELEVATION => "Add Elevation";
            public static string TOGGLE_RUN => "Run";
            public static string TRAIN => "transit";
            public static string TripParamName => "Trips";
            public static string TripParamDescription => "Prisarix trips";
            public static string VEHICLES => "HHVEHCNT";
            public static string VEHICLE_COUNT => "Vehicle Count";

            // Labels and messages
            public static string AllString => "All";
            // COMMA_SEPARATOR has a trailing space and LIST_SEPERATOR does not. Splitting on
            // LIST_SEPERATOR breaks DEFAULT_CLUSTER_PERCENT back into its parts, because that
            // value is joined with a bare ",".
            public static string COMMA_SEPARATOR => ", ";
            public static string LIST_SEPERATOR => ",";
            public static string CurrentWorkingJob => "Current job: ";
            public static string BlockInputError => "No blocks are given.";
            public static string StreetNetworkInputError => "No street network is given.";
            public static string MapLegendColorCountWarning => "The legend needs at least two colours.";
            public static string NoRouteFoundAlert => "No route was found.";
            public static string NoTripsAlert => "There are no trips.";
            public static string FromActivityText => "From";
            public static string ToActivityText => "To";
            public static string TimeOfDayText => "Time";
            public static string ModeText => "Mode";
            public static string InstallPythonEngine => "Install Python Engine";
            public static string PrisarixPythonFolder => "Prisarix Python Folder";
            // The path is read on each access from Path.GetTempPath, which returns the current
            // user's temp folder ending with a directory separator.
            public static string DefaultDirectory => Path.GetTempPath();

            // Metadata keys and values
            public static string META_DEFAULT_VALUE => "yes";
            public static string META_DEFAULT_VALUE_NO => "no";
            public static string STREET_HIGHWAY_PEDESTRIAN => "pedestrian";
            public static string STREET_HIGHWAY_CYCLEWAY => "cycleway";
            public static string ROUTE_TRANSFER_INT => "route_transfer";
            // Returns the element at index 0 of Keywords.prisarixModeArray, so it follows that
            // array's order and throws IndexOutOfRangeException if the array is empty.
            public static string WalkOption => Keywords.prisarixModeArray[0];
            public static string TRANSIT_TYPE_ROAD => "road";
            /// <summary>
            /// Equal shares of every traveler cluster.
            /// </summary>
            public static string DEFAULT_CLUSTER_PERCENT => string.Join(",", Enumerable.Repeat((1.0 / Prisarix.Core.Data.Key.COUNT_OF_CLUSTER).ToString(System.Globalization.CultureInfo.InvariantCulture), Prisarix.Core.Data.Key.COUNT_OF_CLUSTER));

            public static string HIGHWAY_TYPE_LINK => "motorway_link";
            public static string HIGHWAY_TYPE_MAJOR_ROAD => "motorway";
            // These hold the same texts as META_DEFAULT_VALUE and META_DEFAULT_VALUE_NO, so a
            // value written with one pair compares equal to the other pair.
            public static string META_VALUE_YES => "yes";
            public static string META_VALUE_NO => "no";
            public static string Name => "name";
            public static string TRAVELER => "Traveler";
            public static string WEBVIEWER => "Web Viewer";
            public static string SHOW_WEB_VIEWER => "Show Web Viewer";
            public static string RETURN => "Return";

            // Files
            public static string SP_HTML => "map.html";
            // Both suffixes include the leading dot, which is the form Path.GetExtension returns.
            // For example, "city.osm.pbf" gives ".pbf", and comparing it with OSM_SUFFIX_PBF
            // matches.
            public static string OSM_SUFFIX_PBF => ".pbf";
            public static string OSM_SUFFIX_XML => ".osm";
            public static string DEFAULT_MODEL_NAME => "ModelHumanActivity";
            public static string TRAVELER_CLASSIFICATION_MODEL => "traveler_labels.onnx";
            // Fill the {0} placeholder with string.Format: string.Format(Key.GTFSFeedFileName, 3)
            // gives "gtfs_feed_3.zip". The stop, tag and road network names below work the same
            // way.
            public static string GTFSFeedFileName => "gtfs_feed_{0}.zip";
            public static string GTFSStopFileName => "gtfs_stops_{0}.csv";
            public static string GTFSTagFileName => "gtfs_tags_{0}.csv";
            public static string RoadNetworkDestinationFileName => "road_network_destination_{0}.routerdb";
            public static string RoadNetworkOriginFileName => "road_network_origin_{0}.routerdb";
            /// <summary>
            /// Padding around the bounds of an elevation grid, in metres.
            /// </summary>
            public static double ELEVATION_GRID_CELL_SIZE => 30.0;

            // Option names by index
            public static List<string> ActivityTypes => new List<string> { "other", "home", "work", "school", "shop/errand", "social/recreation", "meal", "public transit" };
            // ToList copies the array on each read, so changing the returned list leaves
            // prisarixModeArray and later reads unchanged.
            public static List<string> ModeTypes => Keywords.prisarixModeArray.ToList();
            // Skip(1) drops the first entry of Key.ActivityTypes, so position i in this list is
            // position i + 1 in the full list.
            public static List<string> ActivityTypes1Based => Prisarix.Core.Data.Key.ActivityTypes.Skip(1).ToList();
            // from_dut and to_dut index the same list in the same way, so the same index gives the
            // same text from both. An index below zero or past the end of the list throws.
            public static string from_dut(int index) => Prisarix.Core.Data.Key.ActivityTypes[index];
            public static string to_dut(int index) => Prisarix.Core.Data.Key.ActivityTypes[index];
            // time_dut and mode_dut read their list again on each call and return the entry at the
            // given position, so the index must follow that list's current order.
            public static string time_dut(int index) => Prisarix.Core.Data.Key.TimeOfDayOptions[index];
            public static string mode_dut(int index) => Prisarix.Core.Data.Key.ModeTypes[index];
        }
    }
}
