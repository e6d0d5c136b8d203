/*
 * Exports one analysis layer of locations, trips or street edges as a GeoJSON file in the project
 * folder, and returns the exported shapes, their metadata and the file path. Solve reads every
 * input, stops unless Run is true, and then branches on the chosen type. Each branch builds one
 * geometry per feature, per-feature metadata, and optional per-feature and layer-level totals,
 * some of them as 24-slot hourly arrays. A shared tail merges these dictionaries into Metadata and
 * attribute tables, puts a layer header feature first, and writes the file. The layer totals, the
 * per-feature dictionaries and the geometry array must stay index-aligned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using NetTopologySuite;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Rhino.Geometry;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Prisarix.Grasshopper.Properties;
using Location = Prisarix.Core.Data.Location;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Grasshopper component that writes one layer for the viewer; its inputs pick what is exported
    /// and its outputs echo what was written.
    /// </summary>
    public class ExportToPrisarixViewerComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// The class name is passed for all three name slots, so renaming the class also renames
        /// the component shown in Grasshopper.
        /// </summary>
        public ExportToPrisarixViewerComponent() : base(
           nameof(ExportToPrisarixViewerComponent), // get the component name in the same time.
           nameof(ExportToPrisarixViewerComponent),
           nameof(ExportToPrisarixViewerComponent),
           PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        { }
        /// <summary>
        /// Places the component in the third exposure group of its subcategory.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Input order matters: Solve reads by index, so 0 is the project setting, 1 the layer
        /// name, 2 the type, 3 the locations, 4 the trips, 5 the street network, 6 the metadata and
        /// 7 Run.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            // The layer name defaults to Strings.EM and also becomes part of the output file name.
            pManager.AddTextParameter(Strings.LAYER_NAME, Strings.LAYER_NAME, Strings.LAYER_NAME, GH_ParamAccess.item, Strings.EM);
            // The dropdown values are the same strings that Solve compares against to choose a
            // branch, so the two lists must stay in sync.
            pManager.AddParameter(new GH_DropdownParam(new List<string>() {
            Strings.LOCATION,Strings.MODE_OD,Strings.TRIP,Strings.EDGE
                }, Strings.TYPE, Strings.TYPE, Strings.TYPE));
            // This list is read into a List of Location in Solve, so the parameter must yield
            // Location items.
            pManager.AddParameter(new BlockParam(), "Block", "Block", "Block", GH_ParamAccess.list);
            pManager.AddParameter(new TripParam(), "Trip", "Trip", "Trip", GH_ParamAccess.list);
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new MetadataParam(), Strings.METADATA, Strings.METADATA, Strings.METADATA, GH_ParamAccess.list);
            pManager.AddBooleanParameter(Strings.RUN, Strings.RUN, Strings.RUN, GH_ParamAccess.item);

            // Only the project setting, layer name and type are required; each branch checks the
            // optional inputs it needs.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;

        }
        /// <summary>
        /// Output 0 holds polylines, output 1 the per-feature Metadata and output 2 the written
        /// file path.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter(Strings.GEOMETRY, Strings.GEOMETRY, Strings.GEOMETRY, GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), Strings.METADATA, Strings.METADATA, Strings.METADATA, GH_ParamAccess.list);
            pManager.AddTextParameter(Strings.OUTPUT_FILE, Strings.OUTPUT_FILE, Strings.OUTPUT_FILE, GH_ParamAccess.item);
        }
        /// <summary>
        /// All inputs are read first; nothing is computed or written unless Run is true.
        /// </summary>
        protected override void Solve(IGH_DataAccess DA)
        {
            PrisarixProjectSetting projectSetting = null;
            string layerName = string.Empty;
            string type = string.Empty;
            List<Trip> trips = new List<Trip>();
            List<Location> locations = new List<Location>();
            // Default values, so an unconnected optional input leaves an empty list or a network
            // with no RouterDb.
            StreetNetwork streetNetwork = new StreetNetwork();
            List<Metadata> metadatas = new List<Metadata>();
            bool run = false;
            DA.GetData(0, ref projectSetting);
            DA.GetData(1, ref layerName);
            DA.GetData(2, ref type);
            DA.GetDataList(3, locations);
            DA.GetDataList(4, trips);
            DA.GetData(5, ref streetNetwork);
            DA.GetDataList(6, metadatas);
            DA.GetData(7, ref run);
            // Without this guard every solution would rewrite the file.
            if (!run) return;

            // The helper returns three values for the project's coordinate reference; px and pz go
            // to way extraction and the final polyline conversion, px and py to the UTM-to-lat/lon
            // conversion of edges.
            var utmVector = PrisarixGhHelpers.GetUtmVector(projectSetting.CoordinateReference);
            string px = utmVector.Item1;
            Transform pz = utmVector.Item2;
            Transform py = utmVector.Item3;



            // For example, type "Trip" with layer "AM" gives "Trip - AM.geojson" inside
            // projectSetting.Folder.
            string fileName = $"{type} - {layerName}.geojson";
            string path = System.IO.Path.Combine(projectSetting.Folder, fileName);

            // Each of the four type branches replaces these arrays with its own.
            Geometry[] geometrys = new Geometry[1];
            Metadata[] metas = new Metadata[1];

            // These stay null unless a branch fills them, and the shared tail skips any that are
            // null: Location fills only layerMetaDict, Trip and Edge fill all four, OD fills
            // layerMetaDict and metaDicts.
            Dictionary<string, double[]> layerMetaArrayDict = null;
            Dictionary<string, double> layerMetaDict = null;
            Dictionary<string, double[]>[] metaArrayDicts = null;
            Dictionary<string, double>[] metaDicts = null;
            var fac = new GeometryFactory();

            #region Location
            // Location layer: one point per location, annotated with the amenities reachable from
            // it and with layer-wide averages.
            if (type == Strings.LOCATION)
            {
                // Checked before averaging, so the later division by the feature count never
                // divides by zero.
                if (locations.Count == 0)
                {
                    this.Error(Strings.ERROR_LOCATION_EMPTY); return;
                }
                geometrys = locations.Select(l => l.Pt.ToGeometry()).ToArray();

                // Metadata supplied on the input takes priority over features derived from each
                // location. Each entry is wrapped in a new Metadata, so the input objects are not
                // modified; locations past the supplied metadata get an empty one.
                metas = metadatas.Count > 0 ? locations.Select((l, i) => i < metadatas.Count ? new Metadata(metadatas[i]) : new Metadata()).ToArray() : locations.Select(l => l.UrbanFeatures.ToMeta()).ToArray();

                // Layer-level averages of the five per-location counts computed below.
                layerMetaDict = new Dictionary<string, double>();
                #region Output average value
                double workCountAvg = 0;
                double schoolCountAvg = 0;
                double shopCountAvg = 0;
                double leisureCountAvg = 0;
                double foodCountAvg = 0;
                // metas has one entry per location on both paths above, so metas, locations and
                // geometrys share indices here.
                for (int i = 0; i < metas.Length; i++)
                {
                    var pt = locations[i];
                    double workCount = 0;
                    double schoolCount = 0;
                    double shopCount = 0;
                    double leisureCount = 0;
                    double foodCount = 0;
                    // For each duration level except the last, it sums the features of every
                    // location listed under key (0, md); a location listed under several levels is
                    // counted once per level.
                    for (int md = 0; md < Key.COUNT_OF_DURATION_LEVELS - 1; md++)
                    {
                        foreach (var other in pt.AccessibleLocationsByMD[(0, md)])
                        {
                            {
                                workCount += other.UrbanFeatures.TotalJobCount; schoolCount += other.UrbanFeatures.PoiCount_School; shopCount += other.UrbanFeatures.PoiCount_Shop; leisureCount += other.UrbanFeatures.PoiCount_Leisure; foodCount += other.UrbanFeatures.PoiCount_Food;

                            }
                        }
                    }
                    // These keys are written over any value with the same key that came from the
                    // input metadata.
                    metas[i][Strings.JOB_COUNT] = workCount;
                    metas[i][Strings.SCHOOL_COUNT] = schoolCount;
                    metas[i][Strings.SHOP_COUNT] = shopCount;
                    metas[i][Strings.LEISURE_COUNT] = leisureCount;
                    metas[i][Strings.FOOD_COUNT] = foodCount;

                    workCountAvg += workCount;
                    schoolCountAvg += schoolCount;
                    shopCountAvg += shopCount;
                    leisureCountAvg += leisureCount;
                    foodCountAvg += foodCount;
                }
                // Turns the sums into means over all locations.
                workCountAvg /= geometrys.Length; schoolCountAvg /= geometrys.Length; shopCountAvg /= geometrys.Length; leisureCountAvg /= geometrys.Length; foodCountAvg /= geometrys.Length;

                // Means are rounded to whole numbers with Math.Round's default to-even rule, so
                // 3.5 becomes 4 but 2.5 becomes 2.
                layerMetaDict[Strings.JOB_COUNT] = (int)Math.Round(workCountAvg);
                layerMetaDict[Strings.SCHOOL_COUNT] = (int)Math.Round(schoolCountAvg);
                layerMetaDict[Strings.SHOP_COUNT] = (int)Math.Round(shopCountAvg);
                layerMetaDict[Strings.LEISURE_COUNT] = (int)Math.Round(leisureCountAvg);
                layerMetaDict[Strings.FOOD_COUNT] = (int)Math.Round(foodCountAvg);
                #endregion

            }
            #endregion
            #region Trip
            else if (type == Strings.TRIP)
            {
                // Both locations and trips are needed: trips are counted at the location their
                // DestinationLocationIndex points to.
                if (locations.Count == 0)
                {
                    this.Error(Strings.ERROR_LOCATION_EMPTY); return;
                }
                if (trips.Count == 0)
                {
                    this.Error(Strings.ERROR_TRIP_EMPTY); return;
                }
                geometrys = locations.Select(l => l.Pt.ToGeometry()).ToArray();
                // Unlike the Location branch, input metadata is used as-is and not padded, so
                // metas can be shorter than geometrys; the attribute loop in the tail fills the
                // gap with empty Metadata.
                metas = metadatas.Count > 0 ? metadatas.Select(l => new Metadata(l)).ToArray() : locations.Select(l => l.UrbanFeatures.ToMeta()).ToArray();
                #region Output daily average value
                // Per-location and layer dictionaries for four trip classes, each as a daily total
                // and as a 24-slot array indexed by start hour.
                layerMetaArrayDict = new Dictionary<string, double[]>();
                layerMetaDict = new Dictionary<string, double>();
                metaArrayDicts = new Dictionary<string, double[]>[geometrys.Length];
                metaDicts = new Dictionary<string, double>[geometrys.Length];
                // Every location gets all four keys preset to zero, so the += lines below never
                // meet a missing key.
                for (int i = 0; i < geometrys.Length; i++)
                {
                    var metaArrayDict = new Dictionary<string, double[]>();
                    var metaDict = new Dictionary<string, double>();
                    metaDict[Strings.HOURLY_TOTAL] = 0;
                    metaDict[Strings.HOURLY_WORK] = 0;
                    metaDict[Strings.HOURLY_SCHOOL] = 0;
                    metaDict[Strings.HOURLY_OTHER] = 0;
                    metaArrayDict[Strings.HOURLY_TOTAL] = new double[24];
                    metaArrayDict[Strings.HOURLY_WORK] = new double[24];
                    metaArrayDict[Strings.HOURLY_SCHOOL] = new double[24];
                    metaArrayDict[Strings.HOURLY_OTHER] = new double[24];
                    metaDicts[i] = metaDict;
                    metaArrayDicts[i] = metaArrayDict;
                }
                layerMetaDict[Strings.HOURLY_TOTAL] = 0;
                layerMetaDict[Strings.HOURLY_WORK] = 0;
                layerMetaDict[Strings.HOURLY_SCHOOL] = 0;
                layerMetaDict[Strings.HOURLY_OTHER] = 0;

                layerMetaArrayDict[Strings.HOURLY_TOTAL] = new double[24];
                layerMetaArrayDict[Strings.HOURLY_WORK] = new double[24];
                layerMetaArrayDict[Strings.HOURLY_SCHOOL] = new double[24];
                layerMetaArrayDict[Strings.HOURLY_OTHER] = new double[24];


                // For each trip, Population is added to the layer and destination totals and to
                // their StartHour slots; StartHour must be 0 to 23 and DestinationLocationIndex a
                // position in the locations list.
                foreach (var trip in trips)
                {
                    // Despite the variable name, this is the layer dictionary itself, so the layer
                    // total counts every trip.
                    var originDictDouble = layerMetaDict; originDictDouble[Strings.HOURLY_TOTAL] += trip.Population;
                    layerMetaArrayDict[Strings.HOURLY_TOTAL][trip.StartHour] += trip.Population;
                    var destinationDictDouble = metaDicts[trip.DestinationLocationIndex]; destinationDictDouble[Strings.HOURLY_TOTAL] += trip.Population;
                    metaArrayDicts[trip.DestinationLocationIndex][Strings.HOURLY_TOTAL][trip.StartHour] += trip.Population;
                    // Work and school get their own classes; shopping, social/recreation and meal
                    // trips are pooled as other; any other activity adds only to the totals.
                    if (trip.DestinationActivity == Key.ACTIVITY_WORK)
                    {
                        var originDictBool = layerMetaDict; originDictBool[Strings.HOURLY_WORK] += trip.Population;
                        layerMetaArrayDict[Strings.HOURLY_WORK][trip.StartHour] += trip.Population;
                        var destinationDictBool = metaDicts[trip.DestinationLocationIndex]; destinationDictBool[Strings.HOURLY_WORK] += trip.Population;
                        metaArrayDicts[trip.DestinationLocationIndex][Strings.HOURLY_WORK][trip.StartHour] += trip.Population;
                    }
                    else if (trip.DestinationActivity == Key.ACTIVITY_SCHOOL)
                    {
                        var originDictBool = layerMetaDict; originDictBool[Strings.HOURLY_SCHOOL] += trip.Population;
                        layerMetaArrayDict[Strings.HOURLY_SCHOOL][trip.StartHour] += trip.Population;
                        var destinationDictBool = metaDicts[trip.DestinationLocationIndex]; destinationDictBool[Strings.HOURLY_SCHOOL] += trip.Population;
                        metaArrayDicts[trip.DestinationLocationIndex][Strings.HOURLY_SCHOOL][trip.StartHour] += trip.Population;
                    }
                    else if (trip.DestinationActivity == Key.ACTIVITY_SHOPERR
                      || trip.DestinationActivity == Key.ACTIVITY_SOCIALREC
                       || trip.DestinationActivity == Key.ACTIVITY_MEAL)
                    {
                        var originDictBool = layerMetaDict; originDictBool[Strings.HOURLY_OTHER] += trip.Population;
                        layerMetaArrayDict[Strings.HOURLY_OTHER][trip.StartHour] += trip.Population;
                        var destinationDictBool = metaDicts[trip.DestinationLocationIndex]; destinationDictBool[Strings.HOURLY_OTHER] += trip.Population;
                        metaArrayDicts[trip.DestinationLocationIndex][Strings.HOURLY_OTHER][trip.StartHour] += trip.Population;
                    }
                }
                #endregion

            }
            #endregion
            #region Edge
            else if (type == Strings.EDGE)
            {
                // Edge layer: needs a loaded router database to get the street geometry and trips
                // whose routes are given as edge ids.
                if (streetNetwork.RouterDb == null)
                {
                    this.Error(Strings.ERROR_NETWORK); return;
                }
                if (trips.Count == 0)
                {
                    this.Error(Strings.ERROR_TRIP_EMPTY); return;
                }
                // Returns the street ways as curves plus one Metadata per way, and that metadata
                // becomes the feature metadata.
                var ways = streetNetwork.RouterDb.ExtractWaysToRhinoCurves(px, pz, streetNetwork.ExtractedMeta);
                var curves = ways.Item1; metas = ways.Item2.ToArray();
                // Curves are converted from UTM to latitude/longitude with px and py before
                // export; list positions are kept, so curve i matches metas[i].
                geometrys = curves.Select((l => new PolylineCurve(l.ToPolyline().UTMToLatLon(px, py)).ToGeometry())).ToArray();

                #region Output daily average value
                layerMetaArrayDict = new Dictionary<string, double[]>();
                layerMetaDict = new Dictionary<string, double>();
                // One pair of dictionaries per curve, so a route edge id is used directly as a
                // curve position.
                metaArrayDicts = new Dictionary<string, double[]>[curves.Count];
                metaDicts = new Dictionary<string, double>[curves.Count];
                for (int i = 0; i < curves.Count; i++)
                {
                    var metaArrayDict = new Dictionary<string, double[]>();
                    var metaDict = new Dictionary<string, double>();
                    // Per-edge totals for all modes and for walk, bike and car, each with a
                    // 24-slot hourly array.
                    metaDict[Strings.EDGE_HOURLY_TOTAL] = 0;
                    metaDict[Strings.EDGE_HOURLY_WALK] = 0;
                    metaDict[Strings.EDGE_HOURLY_BIKE] = 0;
                    metaDict[Strings.EDGE_HOURLY_CAR] = 0;
                    metaArrayDict[Strings.EDGE_HOURLY_TOTAL] = new double[24];
                    metaArrayDict[Strings.EDGE_HOURLY_WALK] = new double[24];
                    metaArrayDict[Strings.EDGE_HOURLY_BIKE] = new double[24];
                    metaArrayDict[Strings.EDGE_HOURLY_CAR] = new double[24];
                    metaDicts[i] = metaDict;
                    metaArrayDicts[i] = metaArrayDict;
                }

                layerMetaDict[Strings.EDGE_HOURLY_TOTAL] = 0;
                layerMetaDict[Strings.EDGE_HOURLY_WALK] = 0;
                layerMetaDict[Strings.EDGE_HOURLY_BIKE] = 0;
                layerMetaDict[Strings.EDGE_HOURLY_CAR] = 0;

                layerMetaArrayDict[Strings.EDGE_HOURLY_TOTAL] = new double[24];
                layerMetaArrayDict[Strings.EDGE_HOURLY_WALK] = new double[24];
                layerMetaArrayDict[Strings.EDGE_HOURLY_BIKE] = new double[24];
                layerMetaArrayDict[Strings.EDGE_HOURLY_CAR] = new double[24];

                // Trips without a route, and all transit trips, are left out of every edge count.
                foreach (var t in trips)
                {

                    if (t.RouteEdgeIds != null && t.ModeIndex != Key.ParseModeIndex(Key.MODE_TRANSIT))
                    {
                        // The layer total counts each trip once, while every edge on its route
                        // gets the full Population; an edge id listed twice in one route is
                        // counted twice.
                        var originDict = layerMetaDict; originDict[Strings.EDGE_HOURLY_TOTAL] += t.Population;
                        layerMetaArrayDict[Strings.EDGE_HOURLY_TOTAL][t.StartHour] += t.Population;
                        foreach (var edgeId in t.RouteEdgeIds)
                        {
                            // The edge id is cast to int and used as an index, so ids must lie
                            // within the extracted curve list.
                            var destinationDict = metaDicts[(int)edgeId]; destinationDict[Strings.EDGE_HOURLY_TOTAL] += t.Population;
                            metaArrayDicts[(int)edgeId][Strings.EDGE_HOURLY_TOTAL][t.StartHour] += t.Population;
                        }
                        // Walk, bike and car are independent checks; a mode outside these three
                        // adds only to the totals.
                        if (t.ModeIndex == Key.ParseModeIndex(Key.MODE_WALK))
                        {
                            var originDictWalk = layerMetaDict; originDictWalk[Strings.EDGE_HOURLY_WALK] += t.Population;
                            layerMetaArrayDict[Strings.EDGE_HOURLY_WALK][t.StartHour] += t.Population;
                            foreach (var edgeId in t.RouteEdgeIds)
                            {
                                var destinationDict = metaDicts[(int)edgeId]; destinationDict[Strings.EDGE_HOURLY_WALK] += t.Population;
                                metaArrayDicts[(int)edgeId][Strings.EDGE_HOURLY_WALK][t.StartHour] += t.Population;
                            }
                        }
                        if (t.ModeIndex == Key.ParseModeIndex(Key.MODE_BIKE))
                        {
                            var originDictBike = layerMetaDict; originDictBike[Strings.EDGE_HOURLY_BIKE] += t.Population;
                            layerMetaArrayDict[Strings.EDGE_HOURLY_BIKE][t.StartHour] += t.Population;
                            foreach (var edgeId in t.RouteEdgeIds)
                            {
                                var destinationDict = metaDicts[(int)edgeId]; destinationDict[Strings.EDGE_HOURLY_BIKE] += t.Population;
                                metaArrayDicts[(int)edgeId][Strings.EDGE_HOURLY_BIKE][t.StartHour] += t.Population;
                            }
                        }
                        if (t.ModeIndex == Key.ParseModeIndex(Key.MODE_CAR))
                        {
                            var originDictCar = layerMetaDict; originDictCar[Strings.EDGE_HOURLY_CAR] += t.Population;
                            layerMetaArrayDict[Strings.EDGE_HOURLY_CAR][t.StartHour] += t.Population;
                            foreach (var edgeId in t.RouteEdgeIds)
                            {
                                var destinationDict = metaDicts[(int)edgeId]; destinationDict[Strings.EDGE_HOURLY_CAR] += t.Population;
                                metaArrayDicts[(int)edgeId][Strings.EDGE_HOURLY_CAR][t.StartHour] += t.Population;
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion
            #region OD

            else if (type == Strings.MODE_OD)
            {
                Dictionary<(int, int), int> dict = new Dictionary<(int, int), int>();
                List<Geometry> tempLines = new List<Geometry>();
                int sum = 0;
                // Pairs are numbered in loop order; with three locations, (0,1) is 0, (0,2) is 1
                // and (1,2) is 2, giving n(n-1)/2 lines.
                for (int i = 0; i < locations.Count; i++)
                    for (int j = i + 1; j < locations.Count; j++)
                    {
                        tempLines.Add(fac.CreateLineString(new Coordinate[] { locations[i].Pt.ToCoordinate(), locations[j].Pt.ToCoordinate() }));
                        // Maps a pair (lower index, higher index) to its position in tempLines and
                        // metaDicts.
                        dict[(i, j)] = sum;
                        sum++;
                    }

                #region Output daily average value
                layerMetaDict = new Dictionary<string, double>();
                // Per-line totals for all modes and for walk, bike and car, preset to zero; OD
                // keeps no hourly arrays.
                metaDicts = new Dictionary<string, double>[tempLines.Count];
                for (int i = 0; i < tempLines.Count; i++)
                {
                    var metaDict = new Dictionary<string, double>();
                    metaDict[Strings.OD_TOTAL] = 0;
                    metaDict[Strings.OD_WALK] = 0;
                    metaDict[Strings.OD_BIKE] = 0;
                    metaDict[Strings.OD_CAR] = 0;
                    metaDicts[i] = metaDict;
                }


                layerMetaDict[Strings.OD_TOTAL] = 0;
                layerMetaDict[Strings.OD_WALK] = 0;
                layerMetaDict[Strings.OD_BIKE] = 0;
                layerMetaDict[Strings.OD_CAR] = 0;



                // Trips are scaled from one day to a week: a weekday trip with Population 3 adds
                // 15, any other trip adds 2 times Population.
                foreach (var trip in trips)
                {
                    var factor = trip.IsWeekday == 1 ? 5 : 2;
                    // These indexes must be positions in the locations list, since they look up
                    // the pair numbering built above.
                    int originIndex = trip.OriginLocation.Index;
                    int destinationIndex = trip.DestinationLocation.Index;
                    // Trips that start and end at the same location have no line and are skipped
                    // entirely.
                    if (originIndex != destinationIndex)
                    {
                        (int, int) odIndex = originIndex > destinationIndex ? (destinationIndex, originIndex) : (originIndex, destinationIndex);

                        int count = dict[odIndex];
                        // The layer total gets every trip that has a line, whatever its mode.
                        var originDict = layerMetaDict; originDict[Strings.OD_TOTAL] += trip.Population * factor;
                        var destinationDict = metaDicts[count]; destinationDict[Strings.OD_TOTAL] += trip.Population * factor;
                        // Mode indexes are compared as bare numbers here (0, 1, 2), unlike the
                        // edge branch, which uses Key.ParseModeIndex. A trip with any other mode
                        // counts only toward OD_TOTAL.
                        if (trip.ModeIndex == 0)
                        {
                            var originDictWalk = layerMetaDict; originDictWalk[Strings.OD_WALK] += trip.Population * factor;
                            var destinationDictWalk = metaDicts[count]; destinationDictWalk[Strings.OD_WALK] += trip.Population * factor;
                        }
                        if (trip.ModeIndex == 1)
                        {
                            var originDictBike = layerMetaDict; originDictBike[Strings.OD_BIKE] += trip.Population * factor;
                            var destinationDictBike = metaDicts[count]; destinationDictBike[Strings.OD_BIKE] += trip.Population * factor;
                        }
                        if (trip.ModeIndex == 2)
                        {
                            var originDictCar = layerMetaDict; originDictCar[Strings.OD_CAR] += trip.Population * factor;
                            var destinationDictCar = metaDicts[count]; destinationDictCar[Strings.OD_CAR] += trip.Population * factor;
                        }
                    }


                }
                // Pairs without any weighted trip are dropped; the reverse loop keeps the
                // remaining RemoveAt positions valid.
                List<int> removeIndexes = new List<int>();
                for (int i = tempLines.Count - 1; i >= 0; i--)
                {
                    if (metaDicts[i][Strings.OD_TOTAL] == 0)
                    {
                        removeIndexes.Add(i);
                        tempLines.RemoveAt(i);
                    }
                }

                // Rebuilds metaDicts without the removed positions, in ascending order, so it
                // stays aligned with the shortened tempLines.
                List<Dictionary<string, double>> dicts = new List<Dictionary<string, double>>();
                for (int i = 0; i < metaDicts.Length; i++)
                {
                    if (!removeIndexes.Contains(i)) dicts.Add(metaDicts[i]);
                }
                metaDicts = dicts.ToArray();
                geometrys = tempLines.ToArray();
                // OD features start with empty metadata; their values come only from metaDicts in
                // the tail.
                metas = geometrys.Select(p => new Metadata()).ToArray();
                #endregion
            }
            #endregion

            {
                // Shared tail: copies the dictionaries into Metadata and builds one attribute
                // table per output feature.
                var layerMeta = new Metadata();
                if (layerMetaDict != null)
                    foreach (var kv in layerMetaDict)
                    {
                        layerMeta[kv.Key] = kv.Value;
                    }
                // Per-feature scalar values are merged into metas by index, overwriting existing
                // keys with the same name.
                for (int i = 0; i < metas.Length; i++)
                {
                    if (metaDicts != null)
                        foreach (var kv in metaDicts[i])
                        {
                            metas[i][kv.Key] = kv.Value;
                        }
                }
                var atrs = new List<AttributesTable>();
                var geometryList = new List<Geometry>();
                // Set after the layer totals are copied, so these four keys win over any total
                // with the same name.
                layerMeta[Strings.LAYER_NAME] = layerName;
                layerMeta[Strings.PRODUCED_BY] = Strings.PRISARIX_VIEWER;
                layerMeta[Strings.TYPE] = type;
                // Uses local time in the current culture's default format.
                layerMeta[Strings.CREATED_DATE] = DateTime.Now.ToString();
                {
                    var d = new Dictionary<string, object>();
                    // The layer header attributes: the layer metadata first, then the layer hourly
                    // arrays, so a key present in both ends up holding the array.
                    PrisarixGhHelpers.TransferMetaToDict(d, layerMeta);
                    if (layerMetaArrayDict != null)
                        foreach (var kv in layerMetaArrayDict)
                        {
                            d[kv.Key] = kv.Value;
                        }
                    atrs.Add(new AttributesTable(d));
                }


                // A fixed point is added first to carry the layer header attributes, so the file
                // has one more feature than geometrys, and feature k+1 holds geometry k.
                geometryList.Add(fac.CreatePoint(new Coordinate(-76.467, 42.491)));
                for (int i = 0; i < geometrys.Length; i++)
                {
                    var d = new Dictionary<string, object>();
                    // When metas is shorter than geometrys, the extra features get empty metadata
                    // instead of an index error.
                    PrisarixGhHelpers.TransferMetaToDict(d, i < metas.Length ? metas[i] : new Metadata());
                    // Per-feature hourly arrays are written after the metadata and replace any
                    // same-named key in the attribute dictionary.
                    if (metaArrayDicts != null)
                        foreach (var kv in metaArrayDicts[i])
                        {
                            d[kv.Key] = kv.Value;
                        }
                    atrs.Add(new AttributesTable(d));
                    geometryList.Add(geometrys[i]);
                }
                var geom = geometryList.ToArray();
                var atr = atrs.ToArray();


                // Geometries and attribute tables are passed as parallel arrays in the same order.
                geom.WriteToGeoJson(atr, path);

                // The exported geometries, without the header point, are turned back into
                // polylines through ReverseOrientation with px and pz for output 0.
                var curv = geometrys.Select(p => p.ToPolyline()).Select(l => l.ReverseOrientation(px, pz));
                DA.SetDataList(0, curv);
                DA.SetDataList(1, metas);
                DA.SetData(2, path);
            };






        }
        /// <summary>
        /// Icon shown for the component on the Grasshopper canvas.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.ExportToViewer_24;
        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved definitions, so it must
        /// stay the same.
        /// </summary>
        public override Guid ComponentGuid => new Guid("1BEA9E43-1F54-4D36-90F8-5A474DE8DA62");
    }
}
