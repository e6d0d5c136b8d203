/*
 * Wraps the Itinero router for a fixed set of four travel modes. It builds or loads a RouterDb
 * from OSM data, converts network edges into projected polylines, resolves coordinates onto the
 * network in parallel, computes one-to-many route weights, and snaps points to their nearest
 * transit stop by walking weight. The static constructor fills the shared Vehicles array once, and
 * every profile lookup here indexes into it by the Vehicle enum value. The typical flow is OSM
 * stream, then RouterDb, then a Router built elsewhere, then resolving and weights. The two
 * transit-snapping methods also remove entries from the stop list the caller passes in.
 */
using BitMiracle.LibTiff.Classic;
using Itinero;
using Itinero.Algorithms;
using Itinero.Algorithms.Default;
using Itinero.Algorithms.Search;
using Itinero.IO.Osm;
using Itinero.LocalGeo;
using Itinero.Profiles;
using NetTopologySuite.Features;
using OsmSharp.Streams;
using SRTM;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prisarix.Core.Data;
using Prisarix.Core;
using ProtoBuf;

namespace Prisarix.Core.Process
{
    public static class RoutingExtension
    {
        /// <summary>
        /// Shared by every method here; GetProfile and GetAllProfiles index it directly, so its
        /// order must stay Walk, Bike, Car, Transit.
        /// </summary>
        public static Mode[] Vehicles;
        public enum Vehicle { Walk, Bike, Car, Transit }
        /// <summary>
        /// Runs once, before the first use of any member, and loads each vehicle from an embedded
        /// Lua script.
        /// </summary>
        static RoutingExtension()
        {
            DynamicVehicle walking_vehicle = DynamicVehicle.Load(Utility.ReadResourceFiletoString("Prisarix.Core.Resources.walk.lua"));
            DynamicVehicle driving_vehicle = DynamicVehicle.Load(Utility.ReadResourceFiletoString("Prisarix.Core.Resources.car.lua"));
            DynamicVehicle bicycle_vehicle = DynamicVehicle.Load(Utility.ReadResourceFiletoString("Prisarix.Core.Resources.bike.lua"));
            DynamicVehicle transit_vehicle = DynamicVehicle.Load(Utility.ReadResourceFiletoString("Prisarix.Core.Resources.transit.lua"));
            // The array order walk, bike, car, transit matches the Vehicle enum values 0 to 3, so
            // (int)Vehicle.Transit gives index 3 here.
            Vehicles = new[] { walking_vehicle, bicycle_vehicle, driving_vehicle, transit_vehicle }.Select(value => new Mode { Vehicle = value }).ToArray();
        }
        public static RouterDb LoadRouterDbFromFile(string routerDbfilePath)
        {
            // This instance is replaced by the deserialized one below, so the value 5000 has no
            // effect on the RouterDb that is returned.
            RouterDb routerDb = new RouterDb(5000f);
            using (FileStream stream = new FileInfo(routerDbfilePath).OpenRead())
            {
                routerDb = RouterDb.Deserialize(stream);
            }
            return routerDb;
        }
        public static void SaveRouterDbToFile(RouterDb routerDb, string filePath)
        {
            // FileMode.Create overwrites an existing file, so an earlier RouterDb at this path is
            // replaced.
            using (FileStream stream = new FileInfo(filePath).Open(FileMode.Create, FileAccess.ReadWrite))
            {
                routerDb.Serialize(stream);
            }
        }

        /// <summary>
        /// Projects each lat/lon point into the given UTM zone. A point with no elevation gets Z =
        /// 0, so a flat shape and a shape without elevation data look the same afterwards.
        /// </summary>
        private static Polyline ToPrisarixPolyline(this IEnumerable<Coordinate> shape, string UTM)
        {
            Polyline polyline = new Polyline(shape.Select(point =>
            {
                var point_projected = GeoProjector.LatLongToUTM((double)point.Latitude, (double)point.Longitude, UTM);
                float ele = 0;
                if (point.Elevation.HasValue) ele = point.Elevation.Value;
                Point3f pt = new Point3f((float)point_projected.Item1, (float)point_projected.Item2, ele);

                return pt;
            }));
            return polyline;
        }
        /// <summary>
        /// Returns the edge geometry together with a fresh metadata dictionary. The caller's
        /// wayMeta is copied first, then EDGE_ID is written, so an EDGE_ID key in wayMeta is
        /// overwritten by the edge's own id.
        /// </summary>
        public static (Polyline polyline, Dictionary<string, string> meta) ToPrisarixPolyline(this Itinero.Data.Network.RoutingEdge routingEdge, RouterDb routerDb, string UTM, Dictionary<string, string> wayMeta = null)
        {
            var shape = routerDb.Network.GetShape(routingEdge);

            var polyline = shape.ToPrisarixPolyline(UTM);

            Dictionary<string, string> meta = new Dictionary<string, string>();
            if (wayMeta != null)
                foreach (var item in wayMeta)
                    meta[item.Key] = item.Value;
            meta[Key.EDGE_ID] = routingEdge.Id.ToString();

            return (polyline, meta);
        }

        /// <summary>
        /// Builds a RouterDb for all four vehicles from an OSM stream, adds elevation if a source
        /// is given, and optionally writes the result to disk.
        /// </summary>
        public static RouterDb LoadRouterDb(this OsmStreamSource stream, string saveToFile = null, SRTMData srtmData = null, Func<(float lat, float lon), short?> customFuncLatLonToElevation = null)
        {
            RouterDb routerDb = new RouterDb(5000f);


            LoadSettings osmLoadSettings = new LoadSettings();
            osmLoadSettings.AllCore = true;
            osmLoadSettings.KeepNodeIds = true;
            osmLoadSettings.KeepWayIds = true;
            // An epsilon of 0 keeps edge shapes unsimplified, so later polylines follow the OSM
            // geometry point for point.
            osmLoadSettings.NetworkSimplificationEpsilon = 0;

            routerDb.LoadOsmData(stream, osmLoadSettings, Vehicles.Select(v => v.Vehicle).ToArray());


            // SRTM data takes precedence. The custom elevation function is used only when no SRTM
            // data is passed, and with neither the network has no elevation.
            if (srtmData != null)
            {
                routerDb.AddElevationToRouterDb(srtmData);
            }
            else if (customFuncLatLonToElevation != null)
            {
                routerDb.AddElevationToRouterDb(customFuncLatLonToElevation);
            }

            // The file is written after elevation is added, so a later LoadRouterDbFromFile gets
            // the elevated network.
            if (saveToFile != null)
            {
                SaveRouterDbToFile(routerDb, saveToFile);
            }

            return routerDb;
        }

        /// <summary>
        /// Resolves every coordinate against all four profiles in one batch. The keys of
        /// algorithm.Errors are the positions of coordinates that could not be resolved.
        /// </summary>
        public static RouterPoint[] Resolve_MassResolvingAlgorithm(Router router, Coordinate[] coordinates, float maxSearch, out List<int> invalidIndices)
        {
            var profiles = GetAllProfiles();

            var algorithm = new MassResolvingAlgorithm(router, profiles, coordinates,null,maxSearch);
            algorithm.Run();

            invalidIndices = algorithm.Errors.Keys.ToList();
            var resultingRouterPoints = algorithm.RouterPoints.ToArray();
            return resultingRouterPoints;
        }
        /// <summary>
        /// Each parallel iteration writes only its own slot, so no locking is needed. The
        /// sequential pass afterwards keeps the input order. With outputInvalidAsNull false, the
        /// result is shorter than the input when any point fails; for example, with three
        /// coordinates where index 1 fails, it returns [p0, p2] with invalidIndices [1], and with
        /// the flag set it returns [p0, null, p2].
        /// </summary>
        public static RouterPoint[] Resolve_ParallelResolve(this Router router, Profile[] profiles, Coordinate[] coordinates, float maxSearch, out List<int> invalidIndices, bool outputInvalidAsNull = false)
        {
            var resolved_results = new Itinero.Result<RouterPoint>[coordinates.Length];
            Parallel.For(0, coordinates.Length, i =>
            {
                resolved_results[i] = router.TryResolve(profiles, coordinates[i], maxSearch);
            });

            invalidIndices = new List<int>();
            List<RouterPoint> resulting_routerpoints = new List<RouterPoint>();
            for (int i = 0; i < resolved_results.Length; i++)
            {
                var res = resolved_results[i];
                if(res.IsError) { invalidIndices.Add(i); if (outputInvalidAsNull) resulting_routerpoints.Add(null); }
                else resulting_routerpoints.Add(res.Value);
            }

            return resulting_routerpoints.ToArray();

        }
        //returns a list of weights, if a point is not found, it will return float.maxvalue
        public static float[] CalculateWeights_OneToMany_Default(Router router, Profile profile, RouterPoint sourceRouterPoint, RouterPoint[] targetsRouterPoints)
        {
            var alg = new OneToMany(router, profile, sourceRouterPoint, targetsRouterPoints,float.MaxValue);
            alg.Run();
            var results = alg.Weights;

            return results;
        }
        //returns a list of weights, if a point is not found, it will return float.maxvalue
        public static float[] CalculateWeights_OneToMany_BiDykstra(Router router, Profile profile, RouterPoint sourceRouterPoint, RouterPoint[] targetsRouterPoints)
        {
            // Uses the bidirectional search over a contracted graph with a single source, so row 0
            // of the weight matrix holds the weights from that source to each target.
            var alg = new Itinero.Algorithms.Contracted.ManyToManyWeightsBidirectionalDykstra(router,profile, new RouterPoint[] { sourceRouterPoint }, targetsRouterPoints,float.MaxValue);
            alg.Run();

            var results = alg.Weights[0];

            return results;
        }
        //returns a list of weights, if a point is not found, it will return float.maxvalue
        public static float[] CalculateWeights_OneToMany_Calculate(this Router router, Profile profile, RouterPoint sourceRouterPoint, RouterPoint[] targetsRouterPoints, float maxSearch = float.PositiveInfinity)
        {
            RoutingSettings<float> settings = new RoutingSettings<float>();
            // A max search is set only for a finite limit. When the default infinity is kept, the
            // router's own settings apply.
            if (maxSearch != float.PositiveInfinity)
                settings.SetMaxSearch(profile.FullName, maxSearch);

        
            // The two empty sets collect invalid source and target indices during the call. They
            // are discarded here; Value[0] is the row for the single source.
            var results = router.TryCalculateWeight(
                                            profile, router.GetDefaultWeightHandler(profile),
                                            new[] { sourceRouterPoint }, targetsRouterPoints,
                                            new HashSet<int>(),
                                            new HashSet<int>(), 
                                            settings).Value[0];

            return results;
        }
        /// returns a list of weights, if a point is not found, it will return float.maxvalue
        public static float[] CalculateWeights_OneToMany_Calculate(this Router router, Profile profile, RouterPoint sourceRouterPoint, RouterPoint[] targetsRouterPoints, HashSet<int> invalidTargetIndices, float maxSearch = float.PositiveInfinity)
        {
            RoutingSettings<float> settings = new RoutingSettings<float>();
            if (maxSearch != float.PositiveInfinity)
                settings.SetMaxSearch(profile.FullName, maxSearch);


            // Unlike the overload above, the caller's set receives the indices of targets the
            // router marks invalid, so the caller can tell which weights to ignore.
            var results = router.TryCalculateWeight(
                                            profile, router.GetDefaultWeightHandler(profile),
                                            new[] { sourceRouterPoint }, targetsRouterPoints,
                                            new HashSet<int>(),
                                            invalidTargetIndices,
                                            settings).Value[0];

            return results;
        }
        /// <summary>
        /// An extension on the Vehicles index (0 to 3). When both flags are true, shortest wins
        /// over fastest; with neither flag, the mode's default profile is used.
        /// </summary>
        public static Profile GetProfile(this int index, bool shortest = false, bool fastest = false )
        {
            if (shortest) return Vehicles[index].PrisarixDefaultProfile_Shortest();
            else if (fastest) return Vehicles[index].PrisarixDefaultProfile_Fastest();
            else return Vehicles[index].PrisarixDefaultProfile();
        }
        /// <summary>
        /// Walkability takes the walk profile and Bikeability the bike one; with tryUsePTLines the
        /// transit profile, which also runs on the public transport lines.
        /// </summary>
        public static Profile GetProfile(RoutingAccesibilityType type, bool tryUsePTLines)
        {
            // In the non-transit case, the enum's numeric value is used as the Vehicles index.
            return tryUsePTLines ? GetProfile((int)Vehicle.Transit) : GetProfile((int)type);
        }
        public static Mode GetMode(string name)
        {
            // Returns the first mode whose vehicle name matches exactly, or null when none does.
            return Vehicles.Where(v => v.Vehicle.Name == name).FirstOrDefault();
        }
        public static Profile[] GetAllProfiles()
        {
            // The fixed count 4 matches the four vehicles loaded in the static constructor.
            var profiles = new Profile[4];
            for (int i = 0; i < 4; i++)
            {
                profiles[i] = GetProfile(i);
            }
            return profiles;
        }
        public static Result<RouterPoint>[] TryResolveParallel(this Router router, Profile[] profiles, Coordinate[] coordinates, float searchDistanceInMeter = 50)
        {
            // A null array is rejected before any work starts. Failed resolves stay in the result
            // as error entries, so the output is always the same length as the input.
            if (coordinates == null) { throw new ArgumentNullException("coordinate"); }
            var results = new Result<RouterPoint>[coordinates.Length];

            Parallel.For(0, coordinates.Length, i =>
            {
                results[i] = router.TryResolve(profiles, coordinates[i], searchDistanceInMeter);
            });

            return results;
        }
        /// <summary>
        /// The same as the overload above, but resolves with one profile instead of a set.
        /// </summary>
        public static Result<RouterPoint>[] TryResolveParallel(this Router router, Profile profile, Coordinate[] coordinates, float searchDistanceInMeter = 50)
        {
            if (coordinates == null) { throw new ArgumentNullException("coordinate"); }
            var results = new Result<RouterPoint>[coordinates.Length];

            Parallel.For(0, coordinates.Length, i =>
            {
                results[i] = router.TryResolve(profile, coordinates[i], searchDistanceInMeter);
            });

            return results;
        }
        /// <summary>
        /// Snaps each input point to a transit stop within walking reach. Subway stops within 1500
        /// units are tried first, and the method falls back to all stops. It returns the
        /// transit-network points of the matched stops, and the stop per input with nulls kept in
        /// input positions.
        /// </summary>
        public static (List<RouterPoint> validResolvedPoints_onPtNetwork, TransitStop[] transitStopsCorrespondingToPoints_withNulls) Resolve_ParallelResolveOnTransitNetwork(
            this Router ptRouter, 
            Router stRouter, 
            RouterPoint[] coordinates, 
            List<TransitStop> stops,
            float maxResolveSearch, 
            out List<int> invalidIndices, 
            out List<float> addTimeToStopInMinute,
            out List<RouterPoint> finalResolvedPoints_OnStNet,
            bool routeToTransitStops = false)
        {
            var lonLatPoints = new List<Point3f>();
            var subwayStation = new List<bool>();
            var stopsLonLat = new Coordinate[stops.Count];
            // Builds three lists aligned with stops: the stop position as a Coordinate (Pt.X is
            // longitude), its UTM projection, and whether it is a subway stop.
            for (int i = 0; i < stops.Count; i++)
            {
                var cd = stops[i].Pt;
                stopsLonLat[i] = new Coordinate() { Latitude = cd.Y, Longitude = cd.X };
                lonLatPoints.Add(GeoProjector.LatLongToUTM(cd));
                subwayStation.Add(stops[i].IsSubwayStop());
            }

            //router resolve
            var profile_ptTransit = GetProfile((int)Vehicle.Transit);
            // outputInvalidAsNull is true, so the list stays aligned with stops and a stop that
            // failed to resolve gets a null TransitRouterPoint.
            var allResolved_PtStops = Resolve_ParallelResolve(ptRouter, new Profile[] { profile_ptTransit }, stopsLonLat, maxResolveSearch, out var invalidIndices_pt, true).ToList();
            for (int i = 0; i < stops.Count; i++)
            {
                stops[i].TransitRouterPoint = allResolved_PtStops[i];
            }

            //same profile for street network as well
            var allResolved_PtStops_OnStNet = new List<RouterPoint>();
            // Failures on the street network are added to the same list, so a stop that fails on
            // either network is dropped below.
            allResolved_PtStops_OnStNet = Resolve_ParallelResolve(stRouter, new Profile[] { profile_ptTransit }, stopsLonLat, maxResolveSearch, out var invalidIndices_st, true).ToList();
            invalidIndices_pt.AddRange(invalidIndices_st);
            for (int i = 0; i < stops.Count; i++)
            {
                stops[i].StreetRouterPoint = allResolved_PtStops_OnStNet[i];
            }

            // Distinct matters because a stop can fail on both networks, and removing its index
            // twice would delete a different stop. Descending order keeps lower indices valid
            // while removing, and all five lists shrink together, so they stay aligned. The
            // caller's stops list is shortened as well.
            foreach (int i in invalidIndices_pt.Distinct().OrderByDescending(v => v))
            {
                stops.RemoveAt(i);
                lonLatPoints.RemoveAt(i);
                subwayStation.RemoveAt(i);
                allResolved_PtStops.RemoveAt(i);
                allResolved_PtStops_OnStNet.RemoveAt(i);
            }


            var sw = new Stopwatch();
            sw.Start();
            // These arrays are indexed by input point. A slot that stays null marks a point with
            // no stop in reach.
            Nullable<float>[] timeToStopsInMinute = new Nullable<float>[coordinates.Length];
            RouterPoint[] allResolved_Pt = new RouterPoint[coordinates.Length];
            RouterPoint[] allResolved_Pt_OnStNet = new RouterPoint[coordinates.Length];
            TransitStop[] blocksTransitStopsWithNull = new TransitStop[coordinates.Length];

            // Distances are in projected UTM units. The walk limit is 900, and the weight is
            // treated as seconds because it is later divided by 60 to give minutes.
            int maxEuclideanDistanceToTransitStop = 1500;
            float maxWalkTimeToStop = 15 * 60;
            
            // When this flag is false, nothing is matched, so every input index ends up in
            // invalidIndices and the returned point list is empty.
            if (routeToTransitStops)
            {
                // The subway subset keeps subwayStopsIndices, which maps each subway position back
                // to its index in the full stop lists.
                PointCloud subwayStopPtsOctree = new PointCloud();
                List<int> subwayStopsIndices = new List<int>();
                var subwayStops = new List<Point3f>();
                var allResolved_PtStops_OnStNet_SubwayOnly = new List<RouterPoint>();
                for (int i = 0; i < lonLatPoints.Count; i++)
                {
                    if (subwayStation[i])
                    {
                        subwayStopsIndices.Add(i);
                        subwayStops.Add(lonLatPoints[i]);
                        allResolved_PtStops_OnStNet_SubwayOnly.Add(allResolved_PtStops_OnStNet[i]);
                    }
                }
                if (subwayStops.Count > 0)
                    subwayStopPtsOctree = new PointCloud(subwayStops);
                // Works in chunks of 50 points on at most 20 threads. Each iteration writes only
                // to slot i of the result arrays.
                Parallel.ForEach(
                Partitioner.Create(0, coordinates.Length, 50),
                new ParallelOptions { MaxDegreeOfParallelism = 20 },
                (range) =>
                { 
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    if (coordinates[i]==null) { continue; }

                    int nearestStopIndex = -1;
                    float nearestStopDist = -1;
                    bool resolvedOnSubway = false;
                    if (subwayStops.Count > 0)
                    {
                        // The point is built as (longitude, latitude) so its projection matches
                        // how the stop UTM points were made.
                        Point3f point = new Point3f(coordinates[i].Longitude, coordinates[i].Latitude, 0);
                        var point_utm = GeoProjector.LatLongToUTM(point);
                        // The returned indices are positions in the subway subset, not in the full
                        // stop lists.
                        var nearbySubwayStopIndices = subwayStopPtsOctree.FindNearbyIndices(point_utm, maxEuclideanDistanceToTransitStop);
                        if (nearbySubwayStopIndices.Length!=0)
                        {
                            // Inside these Where lambdas, i is the position in the subway lists
                            // and not the input point index. Because Where keeps order, weight j,
                            // subway router point j and original index j all refer to the same
                            // stop.
                            var nearbySubwayStopOriginalIndices = subwayStopsIndices.Where((x, i) => nearbySubwayStopIndices.Contains(i)).ToList();
                            var weights = CalculateWeights_OneToMany_Calculate(
                            stRouter,
                            GetProfile((int)Vehicle.Walk),
                            coordinates[i],
                            allResolved_PtStops_OnStNet_SubwayOnly.Where((x, i) => nearbySubwayStopIndices.Contains(i)).ToArray(), maxWalkTimeToStop).ToList();

                            // For example, weights [1200, 480, 900] give a minimum of 480, which
                            // is at most 900, so position 1 is mapped through the original
                            // indices. A minimum of 0 is not accepted here and falls through to
                            // the search over all stops.
                            nearestStopDist = weights.Min();
                            if (nearestStopDist > 0 && nearestStopDist <= maxWalkTimeToStop)
                            {
                                int id = weights.IndexOf(nearestStopDist);
                                nearestStopIndex = nearbySubwayStopOriginalIndices[id];
                                resolvedOnSubway = true;
                            }
                        }
                    }

                    if (resolvedOnSubway == false)
                    {//not resolved on subway, look at all stops... it might happen that this process also gives nothing ... 
                        //calculate weights from point to all the pt stops
                        var weights = CalculateWeights_OneToMany_Calculate(
                            stRouter,
                            GetProfile((int)Vehicle.Walk),
                            coordinates[i],
                            allResolved_PtStops_OnStNet.ToArray(), maxWalkTimeToStop).ToList();
                        // With no stops left, the weight list is empty and Min would throw, so the
                        // point stays unmatched.
                        if (weights.Count < 1) continue;
                        nearestStopDist = weights.Min();
                        // Targets beyond the limit are not used, so a minimum above 900 means no
                        // stop is reachable on foot and the point stays unmatched.
                        if (nearestStopDist > maxWalkTimeToStop) continue;
                        nearestStopIndex = weights.IndexOf(nearestStopDist);
                    }

                    //if stop is found, it will be added the original coordinate list
                    timeToStopsInMinute[i] = nearestStopDist / 60;
                    // nearestStopIndex indexes the lists after invalid stops were removed, which
                    // stay aligned with stops.
                    allResolved_Pt[i] = allResolved_PtStops[nearestStopIndex];
                    allResolved_Pt_OnStNet[i] = allResolved_PtStops_OnStNet[nearestStopIndex];

                        blocksTransitStopsWithNull[i] = stops[nearestStopIndex];
                    }
                });
            }
            
            Utility.WriteTimeAndRestart(sw, "Parallel for loop of snapping points to stops");

            // Compacts the results. Unmatched points go to invalidIndices, and the three output
            // lists stay aligned with each other. The time Value is always present here because it
            // is set in every case that sets the point.
            invalidIndices = new List<int>();
            addTimeToStopInMinute = new List<float>();
            var resolved_Pt = new List<RouterPoint>();
            finalResolvedPoints_OnStNet = new List<RouterPoint>();
            for (int i = 0; i < allResolved_Pt.Length; i++)
            {
                var res = allResolved_Pt[i];
                var res_orig = allResolved_Pt_OnStNet[i];
                if(res == null) { invalidIndices.Add(i); continue; }
                resolved_Pt.Add(res);
                finalResolvedPoints_OnStNet.Add(res_orig);
                addTimeToStopInMinute.Add((float)timeToStopsInMinute[i].Value);
            }
            // The stop array keeps input length and nulls, so it lines up with the input points,
            // not with the compacted list.
            return (resolved_Pt,blocksTransitStopsWithNull);
        }

        
        /// <summary>
        /// Matches each target point on the street network to the nearest stop by walking weight,
        /// and returns the transit-network point of that stop. Stops that fail to resolve are
        /// removed from the caller's stopLonLatPoints.
        /// </summary>
        public static List<RouterPoint> Resolve_ParallelResolveOnTransitNetwork(
            this Router ptRouter,
            Router stRouter,
            RouterPoint[] targetPtsOnSt,
            List<Point3f> stopLonLatPoints,
            float maxResolveSearchForStops, 
            out List<int> invalidIndices,
            out List<float> addTimeToStop)
        {
            // The stop points hold longitude in X and latitude in Y.
            var coordinates = stopLonLatPoints.Select(x => new Coordinate { Longitude = x.X, Latitude = x.Y }).ToArray();
            Stopwatch sw = new Stopwatch();
            sw.Start();

            //1. find all nearby points in the PT network
            var profiles = new Profile[] { GetProfile(3) };
            var resPointsPtStop = Resolve_ParallelResolve(ptRouter, profiles, coordinates, maxResolveSearchForStops, out var invalidIndicesPt,false).ToList();
            // Nulls are reinserted in ascending order to restore alignment with the stops. For
            // example, with four stops where 1 and 3 fail, [p0, p2] becomes [p0, null, p2] and
            // then [p0, null, p2, null].
            foreach (int i in invalidIndicesPt.OrderBy(v => v)) resPointsPtStop.Insert(i, null);

            Utility.WriteTimeAndRestart(sw, "Resolve stops on pt network");

            //2. find all nearby points in the street network
            var resPointsStStop = Resolve_ParallelResolve(stRouter, new Profile[] { GetProfile((int)Vehicle.Walk) }, coordinates, maxResolveSearchForStops, out var invalidIndicesSt, false).ToList();
            foreach (int i in invalidIndicesSt.OrderBy(v => v)) resPointsStStop.Insert(i, null);
            Utility.WriteTimeAndRestart(sw, "Resolve stops on st network");

            // Each stop that failed on one network is also nulled on the other. Filtering out the
            // nulls then leaves both lists with the same stops in the same order.
            foreach (int i in invalidIndicesPt) resPointsStStop[i] = null;
            foreach (int i in invalidIndicesSt) resPointsPtStop[i] = null;

            //3. remove invalid stops
            var invalidIndicesAll = invalidIndicesPt.Union(invalidIndicesSt).Distinct().ToList();
            // Removing in descending order keeps lower indices valid, and Union has already
            // dropped duplicate indices.
            foreach (int i in invalidIndicesAll.OrderByDescending(v => v))
            {
                stopLonLatPoints.RemoveAt(i);
            }

            var resPointsStStop_filtered = resPointsStStop.Where(x => x is not null).ToArray();
            var resPointsPtStop_filtered = resPointsPtStop.Where(x => x is not null).ToArray();

            // These checks confirm that the street list, the transit list and the remaining stop
            // points hold one entry per surviving stop.
            NetTopologySuite.Utilities.Assert.IsTrue(resPointsStStop_filtered.Length == resPointsPtStop_filtered.Length, "assertion error"); 
            NetTopologySuite.Utilities.Assert.IsTrue(stopLonLatPoints.Count == resPointsPtStop_filtered.Length, "assertion error");


            var resPointsFinal = new RouterPoint[targetPtsOnSt.Length];
            Nullable<float>[] timeToStopsInMinute = new Nullable<float> [targetPtsOnSt.Length];
            // A fresh Nullable<float> array starts with every element null; an empty array has
            // nothing to check.
            NetTopologySuite.Utilities.Assert.IsTrue(timeToStopsInMinute.Length == 0 || timeToStopsInMinute[0] == null, "assertion error");
            Console.WriteLine("Start matching points to stops, number of points = " + targetPtsOnSt.Length);
            for (int i=0;i< targetPtsOnSt.Length; i++)
            {
                float maxWalkTimeToStop = 15 * 60;
                // Weight j is to street point j of the filtered list, and the filtered transit
                // list at the same position is the same stop, so indexOfMin picks from either.
                var weightsToAllStops = CalculateWeights_OneToMany_Calculate(stRouter, GetProfile((int)Vehicle.Walk), targetPtsOnSt[i], resPointsStStop_filtered, maxWalkTimeToStop).ToList();
                // With no stops left there are no weights, and Min would throw on an empty list.
                if (weightsToAllStops.Count < 1) continue;
                var minWalkTimeToStop = weightsToAllStops.Min();
                // Targets beyond the limit are not used, so a minimum above 900 leaves this point
                // unmatched.
                if (minWalkTimeToStop > maxWalkTimeToStop)
                {
                    continue;
                }
                var indexOfMin = weightsToAllStops.IndexOf(minWalkTimeToStop);
                timeToStopsInMinute[i] = minWalkTimeToStop;
                resPointsFinal[i] = resPointsPtStop_filtered[indexOfMin];
                // Progress is printed only for matched points whose index is a multiple of 50.
                if(i%50==0)
                    Console.WriteLine($"{i}/{targetPtsOnSt.Length}");
            }
            Utility.WriteTimeAndRestart(sw, "Regular loop Routing");


            // Compacts the results. Unmatched targets go to invalidIndices, and the returned
            // points and addTimeToStop stay aligned, as the check below confirms.
            invalidIndices = new List<int>();
            addTimeToStop = new List<float>();
            var resolved_Pt = new List<RouterPoint>();
            for (int i = 0; i < resPointsFinal.Length; i++)
            {
                var res = resPointsFinal[i];
                if (res == null) { invalidIndices.Add(i); continue; }
                resolved_Pt.Add(res);
                addTimeToStop.Add((float)timeToStopsInMinute[i]);
            }
            NetTopologySuite.Utilities.Assert.IsTrue(addTimeToStop.Count == resolved_Pt.Count, "assertion error");
            return resolved_Pt;
        }

        /// <summary>
        /// Reads the whole file as a protobuf-serialized list of points, in the format the
        /// stop-matching overload above expects.
        /// </summary>
        public static List<Point3f> LoadTransitStopsFromFile(string fileName)
        {
            List<Point3f> myObject;
            using (var fs = System.IO.File.OpenRead(fileName))
            {
                myObject = ProtoBuf.Serializer.Deserialize<List<Point3f>>(fs);
            }
            return myObject;
        }
    }

}
