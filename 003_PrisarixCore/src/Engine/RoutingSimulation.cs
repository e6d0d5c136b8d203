/*
 * Routes trips of one mode in one time-of-day slot over an Itinero network and adds up, per edge,
 * the population crossing it, split by origin and destination activity. GeneratePseudoTrips picks
 * the trips to route, from a trip list or an OD matrix, and collects their router points. In the
 * mode 0 run, trips of the last mode index also get walking legs to and from transit stops.
 * GetRoutesForSingleModeTrips2 solves one many-to-many table over those points, finds each path by
 * a point's list position, completes the partial end edges with HandleStartAndEnd and tallies
 * population per edge. Mode 3 uses PtRouterPoint, other modes StRouterPoint.
 */
using Itinero;
using Itinero.Algorithms;
using Itinero.Algorithms.Default;
using Itinero.Algorithms.Weights;
using Itinero.Data.Network;
using Itinero.Data.Network.Edges;
using Itinero.Profiles;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine
{
    // This should already incorporate PT route assignment.
    // Assuming that whenever P1 receives TM1 then P1 receives PT demand automatically even if it is in the form of To_TransitHub
    public static class RoutingSimulation
    {
        /// <summary>
        /// Placeholder compared against path end vertices: an end equal to it is not a network
        /// vertex, and HandleStartAndEnd swaps it for a vertex of the start or end edge or drops
        /// it.
        /// </summary>
        private const uint NO_VERTEX = uint.MaxValue - 1;

        /// <summary>
        /// Routes one mode and one time of day. The returned list holds only the walk-to and
        /// walk-from transit stop legs made here, and only when modeIndex is 0. Every other routed
        /// trip is changed in place, with RouteEdgeIds and TravelTimeMinute set.
        /// </summary>
        public static List<Trip> Run(RouterDb mainRouterDb, List<Trip> trips, int modeIndex, int timeOfDayIndex, Dictionary<(uint, uint), uint> edge_EdgeId, Dictionary<uint, (uint, uint)> edgeId_Edge, bool ConsiderWalkingTripsFromToTransitStops, out Dictionary<uint, Dictionary<(int, int), double>> edgeId_FromTo_Population)
        {
            // The router points come back in a fixed list order, and that order is reused as the
            // row and column index into the many-to-many table.
            var (pseudoTrips, allRelevantRouterPts) = GeneratePseudoTrips(modeIndex, timeOfDayIndex, trips, ConsiderWalkingTripsFromToTransitStops);

            // Fills RouteEdgeIds and TravelTimeMinute on the trip objects in pseudoTrips; trips
            // taken from the input list are the same objects, so the caller's list sees the
            // changes.
            GetRoutesForSingleModeTrips2(pseudoTrips, mainRouterDb, allRelevantRouterPts, edge_EdgeId, edgeId_Edge, out edgeId_FromTo_Population);

            var modifiedTrips = new List<Trip>();
            // Only the mode 0 run makes walking legs, and those are new Trip objects that are not
            // in the input list, so they are handed back for the caller to keep.
            if (modeIndex == 0) modifiedTrips.AddRange(pseudoTrips.Where(x => x.From_To_TransitStop));
            return modifiedTrips;
        }

        /// <summary>
        /// Selects the trips of this mode and time slot, where TimeOfDay1Based minus one must equal
        /// timeOfDayIndex. It adds walking legs during the mode 0 run and gathers the distinct
        /// router points at the ends of the trips that are not walking legs.
        /// </summary>
        public static (List<Trip> pseudoTrips, List<RouterPoint> allRelevantRouterPts) GeneratePseudoTrips(int modeIndex, int timeOfDayIndex, List<Trip> trips, bool ConsiderWalkingTripsFromToTransitStops)
        {
            // Create pseudo-trips for SPECIFIC mode:
            var pseudoTrips = new List<Trip>();
            // A set, so a point shared by many trips appears once in the many-to-many table.
            var allRelevantRouterPts = new HashSet<RouterPoint>();
            // Trips that already have their walking legs (traveler and order of the legs given)
            var legged = new HashSet<(Traveler, int)>(trips.Where(t => t.From_To_TransitStop).Select(t => (t.Traveler, t.Order)));

            // The legged check keys on (Traveler, Order), so if the input already holds any
            // walking leg with the same traveler and order, no new pair of legs is made for that
            // trip.
            foreach (var trip in trips)
            {
                // A trip whose mode is the last mode index gets walking legs added to the mode 0
                // run of its own time of day, one to the origin's transit stop and one from the
                // destination's stop, unless it has them already.
                if (trip.ModeIndex == Key.COUNT_OF_MODE - 1 && modeIndex == 0 && trip.TimeOfDay1Based - 1 == timeOfDayIndex && ConsiderWalkingTripsFromToTransitStops && !legged.Contains((trip.Traveler, trip.Order)))
                {
                    // P1 or P2 to Non-mode
                    if (trip.OriginLocation != null && trip.OriginLocation.StRouterPoint != null && trip.OriginLocation.PtStopOnStNetwork != null) pseudoTrips.Add(new Trip() { Traveler = trip.Traveler, Population = trip.Population, OriginActivity = trip.OriginActivity, OriginLocationIndex = trip.OriginLocationIndex, DestinationActivity = Key.ACTIVITY_TRANSIT, DestinationLocationIndex = trip.DestinationLocationIndex, ModeIndex = modeIndex, OriginLocation = trip.OriginLocation, DestinationLocation = trip.DestinationLocation, Order = trip.Order, Season1Based = trip.Season1Based, IsWeekday = trip.IsWeekday, TimeOfDay1Based = trip.TimeOfDay1Based, DestinationTransitStop = trip.OriginLocation.PtStopOnStNetwork, TripCount = trip.TripCount, StartHour = trip.StartHour });
                    // The second leg starts at the destination's stop and ends at the destination,
                    // so OriginActivity becomes the transit activity while the other fields are
                    // copied from the parent trip.
                    if (trip.DestinationLocation != null && trip.DestinationLocation.StRouterPoint != null && trip.DestinationLocation.PtStopOnStNetwork != null) pseudoTrips.Add(new Trip() { Traveler = trip.Traveler, Population = trip.Population, OriginActivity = Key.ACTIVITY_TRANSIT, OriginLocationIndex = trip.OriginLocationIndex, DestinationActivity = trip.DestinationActivity, DestinationLocationIndex = trip.DestinationLocationIndex, ModeIndex = modeIndex, OriginLocation = trip.OriginLocation, DestinationLocation = trip.DestinationLocation, Order = trip.Order, Season1Based = trip.Season1Based, IsWeekday = trip.IsWeekday, TimeOfDay1Based = trip.TimeOfDay1Based, OriginTransitStop = trip.DestinationLocation.PtStopOnStNetwork, TripCount = trip.TripCount, StartHour = trip.StartHour });
                }

                // Assuming that: ModeIndex, OriginLocation, DestinationLocation, Population, TimeOfDay1Based and RouteList are loaded
                // Walking legs already given keep their routes; only the legs made above are routed.
                if (trip.From_To_TransitStop || trip.ModeIndex != modeIndex || trip.TimeOfDay1Based - 1 != timeOfDayIndex) continue;
                // A trip is dropped only when both ends are outside; a trip with one outside end
                // is still routed.
                if (trip.OriginLocation?.Outside == true && trip.DestinationLocation?.Outside == true) continue; // It should not be allowed to enter
                if (trip.OriginLocation != null && trip.DestinationLocation != null)
                {
                    // The trip object itself is added, not a copy, which is how routing results
                    // reach the caller's list.
                    pseudoTrips.Add(trip);
                }
            }

            // Find all router points
            foreach (var t in pseudoTrips)
            {
                // Walking legs are routed point to point by GetWalkingPathFromOrToTransitStop, so
                // their ends are left out of the table.
                if (t.OriginTransitStop != null || t.DestinationTransitStop != null) continue;
                if (t.OriginLocation != null)
                {
                    RouterPoint rp;
                    // Mode 3 takes the transit-side router point. A missing point is not added,
                    // and a trip ending on one later gets index -1 and is not routed.
                    if (modeIndex == 3) rp = t.OriginLocation.PtRouterPoint;
                    else rp = t.OriginLocation.StRouterPoint;
                    if (rp != null) allRelevantRouterPts.Add(rp);
                }

                if (t.DestinationLocation != null)
                {
                    RouterPoint rp;
                    if (modeIndex == 3) rp = t.DestinationLocation.PtRouterPoint;
                    else rp = t.DestinationLocation.StRouterPoint;
                    if (rp != null) allRelevantRouterPts.Add(rp);
                }

            }

            // The set's enumeration order becomes the fixed list order; both the ManyToMany arrays
            // and the IndexOf lookups use this one list, so it must not be reordered between the
            // two.
            return (pseudoTrips, allRelevantRouterPts.ToList());
        }

        /// <summary>
        /// Gives the same output as the trip-list overload, but each trip stands for one
        /// origin-destination cell of the matrix, carrying that cell's total population for this
        /// mode and time slot; these trips set no traveler, activity or time fields.
        /// </summary>
        public static (List<Trip> pseudoTrips, List<RouterPoint> allRelevantRouterPts) GeneratePseudoTrips(int modeIndex, int timeOfDayIndex, PrisarixODMatrix odMatrix, bool ConsiderWalkingTripsFromToTransitStops)
        {
            // Create pseudo-trips for SPECIFIC mode using OD matrix:
            var pseudoTrips = new List<Trip>();
            var allRelevantRouterPts = new HashSet<RouterPoint>();

            foreach (var od in odMatrix.ODMatrix)
            {
                // Origins or destinations for which IsNull holds are skipped.
                if (od.Key.IsNull()) continue;
                foreach (var d in odMatrix.ODMatrix[od.Key])
                {
                    if (d.Key.IsNull()) continue;
                    var odPair = (Origin: od.Key, Destination: d.Key);

                    // Sums only the one mode and one time slot, so a cell with population only in
                    // other modes gives 0 and adds no trip.
                    var pairPop = d.Value.GetTotalPopulation(new List<int>() { modeIndex }, new List<int>() { timeOfDayIndex });
                    if (pairPop != 0 && odPair.Origin != null && odPair.Destination != null)
                    {
                        pseudoTrips.Add(new Trip() { OriginLocation = odPair.Origin, DestinationLocation = odPair.Destination, Population = pairPop, ModeIndex = modeIndex });
                        Itinero.RouterPoint pairRp;
                        // Router points are added here and again in the loop below; the set keeps
                        // one copy.
                        if (modeIndex == 3) pairRp = odPair.Origin.PtRouterPoint; else pairRp = odPair.Origin.StRouterPoint;
                        if (pairRp != null) allRelevantRouterPts.Add(pairRp);
                        if (modeIndex == 3) pairRp = odPair.Destination.PtRouterPoint; else pairRp = odPair.Destination.StRouterPoint;
                        if (pairRp != null) allRelevantRouterPts.Add(pairRp);
                    }

                    // P1 or P2 to Non-mode
                    if ((modeIndex == 0) && ConsiderWalkingTripsFromToTransitStops)
                    {
                        // Walking legs take the population of the last mode index for this pair
                        // and slot; a zero total adds no legs.
                        pairPop = d.Value.GetTotalPopulation(new List<int>() { Key.COUNT_OF_MODE - 1 }, new List<int>() { timeOfDayIndex });
                        if (pairPop != 0)
                        {
                            // Leg from the origin to its transit stop. DestinationLocation is
                            // still set to the pair's destination, while routing this leg reads
                            // only the stop and the origin's street point.
                            if (odPair.Origin != null && odPair.Origin.StRouterPoint != null && odPair.Origin.PtStopOnStNetwork != null) pseudoTrips.Add(new Trip() { OriginLocation = odPair.Origin, DestinationTransitStop = odPair.Origin.PtStopOnStNetwork, Population = pairPop, ModeIndex = modeIndex, DestinationLocation = odPair.Destination });
                            if (odPair.Destination != null && odPair.Destination.StRouterPoint != null && odPair.Destination.PtStopOnStNetwork != null) pseudoTrips.Add(new Trip() { OriginTransitStop = odPair.Destination.PtStopOnStNetwork, DestinationLocation = odPair.Destination, Population = pairPop, ModeIndex = modeIndex, OriginLocation = odPair.Origin });
                        }
                    }
                }
            }

            // Find all router points
            foreach (var t in pseudoTrips)
            {
                if (t.OriginTransitStop != null || t.DestinationTransitStop != null) continue;
                if (t.OriginLocation != null)
                {
                    Itinero.RouterPoint rp;
                    if (modeIndex == 3) rp = t.OriginLocation.PtRouterPoint; else rp = t.OriginLocation.StRouterPoint;
                    if (rp != null) allRelevantRouterPts.Add(rp);
                }

                if (t.DestinationLocation != null)
                {
                    Itinero.RouterPoint rp;
                    if (modeIndex == 3) rp = t.DestinationLocation.PtRouterPoint; else rp = t.DestinationLocation.StRouterPoint;
                    if (rp != null) allRelevantRouterPts.Add(rp);
                }

            }

            return (pseudoTrips, allRelevantRouterPts.ToList());
        }

        /// <summary>
        /// Solves every router point to every point, itself included, with no weight cap (positive
        /// infinity), so row and column indexes both equal positions in the given array.
        /// </summary>
        private static ManyToMany ManyToMany(RouterDb routerDb, int modeIndex, RouterPoint[] RouterPtsForAllTAZs)
        {
            var profile = modeIndex.GetProfile();
            var manyToMany = new ManyToMany(new Router(routerDb), profile, RouterPtsForAllTAZs, RouterPtsForAllTAZs, float.PositiveInfinity);
            manyToMany.Run();
            return manyToMany;
        }

        /// <summary>
        /// Variant with separate arrays: row indexes follow the origins array and column indexes
        /// follow the destinations array.
        /// </summary>
        private static ManyToMany ManyToMany(RouterDb routerDb, int modeIndex, RouterPoint[] origins, RouterPoint[] destinations)
        {
            var profile = modeIndex.GetProfile();
            var manyToMany = new ManyToMany(new Router(routerDb), profile, origins, destinations, float.PositiveInfinity);
            manyToMany.Run();
            return manyToMany;
        }

        // For a set of trips from one mode, find their paths and fill-in edgeId_Population dictionary
        // If everyone has same ModeIndex which is used to find profile.

        // Inputs: Trips
        // Process: Populating the Edges with Number of Trips(Population) going through them(od_Population) and finding edgeRouteDic based on router points
        // Outputs: Updated trips with routedEdgeIds
        private static void GetRoutesForSingleModeTrips2(this List<Trip> trips, RouterDb mainRouterDb, List<RouterPoint> allRelevantRouterPts, Dictionary<(uint, uint), uint> edge_EdgeId, Dictionary<uint, (uint, uint)> edgeId_Edge, out Dictionary<uint, Dictionary<(int, int), double>> edgeId_Population)
        {
            // Reused across iterations; TryGetPath overwrites it for each trip that is not a
            // walking leg.
            EdgePath<float> path = null;

            // Step 1) Initializing
            edgeId_Population = new Dictionary<uint, Dictionary<(int, int), double>>();

            // Step 2) Creating a template to insure free vertices in the loop to follow
            if (trips.Count == 0) return; // In case no trips were carried out, termination.

            // Reached only with at least one trip; on the early return above, the out dictionary
            // already exists and is empty. One table serves all trips, so they must share a mode:
            // trips with modes {0, 2} throw.
            var modes = trips.Select(x => x.ModeIndex).Distinct().ToList();
            if (modes.Count > 1) throw new ArgumentException("All trips must use a same mode");
            var modeIndex = modes[0];
            // The table's indexes are positions in allRelevantRouterPts, matching the IndexOf
            // lookups in the loop below.
            var manyToMany = ManyToMany(mainRouterDb, modeIndex, allRelevantRouterPts.ToArray());


            // Keyed by the edge's end vertices in ascending order, so a path that crosses an edge
            // in either direction hits the same entry.
            var od_Population = new Dictionary<(uint, uint), Dictionary<(int, int), double>>(); // (with smaller value, with larger value)
            var network = mainRouterDb.Network;
            // Every edge starts with a zeroed grid of (origin activity, destination activity)
            // counts, sized COUNT_OF_ACTIVITY_TYPES + 1 each way; with, say, 5 types that is 6 × 6
            // = 36 cells. Two edges joining the same vertices share one od_Population entry, which
            // is replaced by a fresh grid when the second edge is reached.
            for (uint i = 0; i < network.EdgeCount; i++)
            {
                RoutingEdge edge = network.GetEdge(i);
                uint smaller, larger;
                if (edge.From < edge.To)
                {
                    smaller = edge.From;
                    larger = edge.To;
                }
                else
                {
                    smaller = edge.To;
                    larger = edge.From;
                }

                od_Population[(smaller, larger)] = new Dictionary<(int, int), double>();

                edgeId_Population[i] = new Dictionary<(int, int), double>();
                for (int o = 0; o < Key.COUNT_OF_ACTIVITY_TYPES + 1; o++)
                {
                    for (int d = 0; d < Key.COUNT_OF_ACTIVITY_TYPES + 1; d++)
                    {
                        od_Population[(smaller, larger)][(o, d)] = 0;
                        edgeId_Population[i][(o, d)] = 0;
                    }
                }
            }

            // Step 3) Navigating the Trips
            var router = new Router(mainRouterDb);

            for (int t = 0; t < trips.Count; t++)
            {
                var trip = trips[t];
                // Cleared first, so a trip skipped below is left with an empty route rather than
                // one from an earlier call.
                trip.RouteEdgeIds = new List<uint>();
                bool successfulPath = false;

                (Location Origin, Location Destination) odLocationTuple;
                (uint? EdgeId_Origin, uint? EdgeId_Destination) odEdgeId;

                var path1Vertices = new List<uint>();
                // Walking legs are routed on their own with the mode 0 profile; their odEdgeId
                // pairs the stop's edge and the street point's edge in travel order.
                if (trip.From_To_TransitStop)
                {
                    var path1 = GetWalkingPathFromOrToTransitStop(trip, router);
                    if (path1 != null) path1.AddToListAsVertices(path1Vertices);
                    odLocationTuple = (trip.OriginLocation, trip.DestinationLocation);
                    if (trip.OriginTransitStop != null && trip.DestinationLocation != null && trip.DestinationLocation.StRouterPoint != null) odEdgeId = (trip.OriginTransitStop.EdgeId, trip.DestinationLocation.StRouterPoint.EdgeId);
                    else if (trip.DestinationTransitStop != null && trip.OriginLocation != null && trip.OriginLocation.StRouterPoint != null) odEdgeId = (trip.OriginLocation.StRouterPoint.EdgeId, trip.DestinationTransitStop.EdgeId);
                    else continue;
                }
                else
                {
                    // Trips lacking either location are skipped and keep an empty RouteEdgeIds and
                    // their previous travel time.
                    if (trip.OriginLocation == null || trip.DestinationLocation == null) continue;

                    if (modeIndex == 3) odEdgeId = (trip.OriginLocation.PtRouterPoint?.EdgeId, trip.DestinationLocation.PtRouterPoint?.EdgeId);
                    else odEdgeId = (trip.OriginLocation.StRouterPoint?.EdgeId, trip.DestinationLocation.StRouterPoint?.EdgeId);

                    int origin_index, destination_index;
                    if (modeIndex != 3)
                    {
                        // IndexOf is a linear search and gives -1 for a point that was never
                        // collected, such as a null router point, which skips the trip below.
                        origin_index = allRelevantRouterPts.IndexOf(trip.OriginLocation.StRouterPoint);
                        destination_index = allRelevantRouterPts.IndexOf(trip.DestinationLocation.StRouterPoint);
                    }
                    else
                    {
                        origin_index = allRelevantRouterPts.IndexOf(trip.OriginLocation.PtRouterPoint);
                        destination_index = allRelevantRouterPts.IndexOf(trip.DestinationLocation.PtRouterPoint);
                    }
                    odLocationTuple = (trip.OriginLocation, trip.DestinationLocation);
                    if (origin_index == -1 || destination_index == -1)
                    {
                        continue;
                    }
                    // First asks the table for origin to destination. If that has no path, the
                    // reverse pair is tried and the indexes are swapped so the weight is read from
                    // the same pair as the path. A reversed path runs from destination to origin,
                    // which does not change the sorted edge keys used for counting.
                    successfulPath = manyToMany.TryGetPath(origin_index, destination_index, out path);
                    if (!successfulPath || path == null)
                    {
                        successfulPath = manyToMany.TryGetPath(destination_index, origin_index, out path);
                        if (!successfulPath || path == null)
                        {
                            continue;
                        }
                        (origin_index, destination_index) = (destination_index, origin_index);
                    }
                    // After this, the table weight divided by 60 is stored as TravelTimeMinute; a
                    // trip with no path in either direction keeps its previous value.
                    if (path != null)
                    {
                        path.AddToListAsVertices(path1Vertices);
                    }

                    // Record travel time for O-D flow
                    trip.TravelTimeMinute = manyToMany.GetBestWeight(origin_index, destination_index) / 60;
                }

                // Fewer than two vertices means there is no edge to count, as when no walking path
                // was found or the path starts and ends at one vertex.
                if (path1Vertices.Count <= 1) continue; // couldn't find the path or arrived to to itself

                // Extends or trims the list in place so its ends are real vertices of the start
                // and end edges before edges are read off in pairs.
                HandleStartAndEnd(path1Vertices, odEdgeId, edgeId_Edge);
                for (int i = 0; i < path1Vertices.Count - 1; i++) // looping over the edges of the path and populating dictionary of edge's L_od | routedEdges = walkableEdges
                {
                    var firstVertex = path1Vertices[i];
                    var secondVertex = path1Vertices[i + 1];

                    uint smaller, larger;
                    if (firstVertex < secondVertex)
                    {
                        smaller = firstVertex;
                        larger = secondVertex;
                    }
                    else
                    {
                        larger = firstVertex;
                        smaller = secondVertex;
                    }

                    // A vertex repeated next to itself gives no edge and is skipped; trips with no
                    // origin location add nothing.
                    if (odLocationTuple.Origin != null && smaller != larger)
                    {
                        // Population goes into the cell for the trip's activity pair, so one edge
                        // keeps separate totals per origin and destination activity pair; a trip
                        // crossing the same edge twice adds its population twice.
                        od_Population[(smaller, larger)][(Key.ParseActiviyTypeIndex(trip.OriginActivity), Key.ParseActiviyTypeIndex(trip.DestinationActivity))] += trip.Population;
                        // RouteEdgeIds gets one id per traversed edge in path order, using the id
                        // that edge_EdgeId holds for this vertex pair.
                        trip.RouteEdgeIds.Add(edge_EdgeId[(smaller, larger)]);
                    }
                }
            }
            // Merging population by Edge
            foreach (var item in od_Population)
            {
                // Each vertex-pair total is stored under the edge id that edge_EdgeId gives for
                // that pair. The inner dictionary is shared, not copied, and edge ids not chosen
                // by edge_EdgeId keep their zero grid.
                edgeId_Population[edge_EdgeId[item.Key]] = od_Population[item.Key];
            }
        }

        /// <summary>
        /// Makes the path's first and last vertex pairs match the edges the origin and destination
        /// points lie on. Each end is handled alone. A real end vertex on the edge gets the edge's
        /// other vertex added outside it, unless the path already runs along that edge. A
        /// placeholder end is swapped for the edge vertex not shared with its neighbour, or dropped
        /// if the edge does not touch that neighbour. Expects at least two vertices.
        /// </summary>
        private static void HandleStartAndEnd(List<uint> verticesList, (uint? EdgeId_Origin, uint? EdgeId_Destination) odEdgeId, Dictionary<uint, (uint, uint)> edgeId_Edge)
        {
            // Whether the route is already identified by edge
            if (odEdgeId.EdgeId_Origin == odEdgeId.EdgeId_Destination && verticesList.Count == 2)
            {
                // Both points lie on one edge and the path has two vertices: each placeholder
                // takes that edge's vertex in stored order, so edge (4, 9) turns [placeholder,
                // placeholder] into [4, 9].
                var edge = edgeId_Edge[(uint)odEdgeId.EdgeId_Origin];
                if (verticesList[0] == NO_VERTEX) verticesList[0] = edge.Item1;
                if (verticesList[1] == NO_VERTEX) verticesList[1] = edge.Item2;

                return;
            }

            // Using vertices
            if (odEdgeId.EdgeId_Origin != null)
            {
                var edge = edgeId_Edge[(uint)odEdgeId.EdgeId_Origin];
                if (verticesList[0] != NO_VERTEX)
                {
                    // The end is a real vertex of the start edge, so the edge's other vertex is
                    // put in front, unless the path already runs along that edge. This adds the
                    // partial start edge to the path once.
                    if (edge.Item1 == verticesList[0] && edge.Item2 != verticesList[1]) verticesList.Insert(0, edge.Item2);                     // A ----> B ---->C
                    else if (edge.Item2 == verticesList[0] && edge.Item1 != verticesList[1]) verticesList.Insert(0, edge.Item1);
                }
                else
                {
                    // Placeholder start: with start edge (3, 7) and list [placeholder, 7, 12], the
                    // placeholder becomes 3, giving [3, 7, 12]. If neither vertex of the edge is
                    // 7, the placeholder is removed.
                    if (edge.Item1 == verticesList[1]) verticesList[0] = edge.Item2;
                    else if (edge.Item2 == verticesList[1]) verticesList[0] = edge.Item1;
                    else verticesList.RemoveAt(0);
                }
            }
            // The end is handled the same way against the last two entries, after any change
            // already made to the start.
            if (odEdgeId.EdgeId_Destination != null)
            {
                var edge = edgeId_Edge[(uint)odEdgeId.EdgeId_Destination];
                if (verticesList.Last() != NO_VERTEX)
                {
                    if (edge.Item1 == verticesList.Last() && edge.Item2 != verticesList[verticesList.Count - 2]) verticesList.Add(edge.Item2);
                    else if (edge.Item2 == verticesList.Last() && edge.Item1 != verticesList[verticesList.Count - 2]) verticesList.Add(edge.Item1);
                }
                else
                {
                    // Placeholder end: with end edge (12, 20) and list [3, 7, 12, placeholder],
                    // the last entry becomes 20.
                    if (edge.Item1 == verticesList[verticesList.Count - 2]) verticesList[verticesList.Count - 1] = edge.Item2;
                    else if (edge.Item2 == verticesList[verticesList.Count - 2]) verticesList[verticesList.Count - 1] = edge.Item1;
                    else verticesList.RemoveAt(verticesList.Count - 1);
                }
            }

        }

        /// <summary>
        /// Routes one walking leg on the street router with the mode 0 profile. The leg runs from
        /// the stop to the destination's street point, or from the origin's street point to the
        /// stop, and its TravelTimeMinute is set to the route weight divided by 60. Returns null
        /// when the leg has no stop or no route is found, leaving the travel time unchanged.
        /// </summary>
        public static EdgePath<float> GetWalkingPathFromOrToTransitStop(Trip t, Router streetRouter)
        {
            if (t.OriginTransitStop == null && t.DestinationTransitStop == null) return null;
            var profile = 0.GetProfile();
            RouterPoint origin, destination;
            // When both stops are set, the origin stop is used.
            if (t.OriginTransitStop != null)
            {
                origin = t.OriginTransitStop;
                destination = t.DestinationLocation.StRouterPoint;
            }
            else
            {
                origin = t.OriginLocation.StRouterPoint;
                destination = t.DestinationTransitStop;
            }

            // TryCalculateRaw returns the raw edge path, which the caller turns into vertices; a
            // failure comes back as an error result and is not thrown here.
            var result = streetRouter.TryCalculateRaw(profile, profile.DefaultWeightHandler(streetRouter), origin, destination);
            if (result.IsError) return null;

            t.TravelTimeMinute = result.Value.Weight / 60;
            return result.Value;
        }
    }
}
