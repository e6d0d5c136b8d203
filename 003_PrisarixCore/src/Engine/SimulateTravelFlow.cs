/*
 * Drives the whole flow simulation. It optionally recomputes block relations, then builds lookups
 * between edge ids and their sorted vertex pairs for the street and transit networks. It calls
 * RoutingSimulation.Run once per mode and analysed time slot; transit runs use the transit
 * RouterDb and its lookups and are skipped when none is loaded. Trips in the input list are
 * updated in place by each run, and the returned list holds only the walking legs made in mode 0
 * runs. Cancellation is checked between stages and returns null.
 */
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Itinero;
using System.Threading;
using System.Diagnostics;
using Itinero.IO.Osm;
using System.Collections.Generic;
using System.Linq;
using Itinero.Data.Network;
using System;

namespace Prisarix.Core.Engine
{
    public static class SimulateTravelFlow
    {
        public static List<Trip> Run(CancellationToken ct, List<Trip> trips, List<Location> allBlocks, StreetNetwork streetNetwork, TransitNetwork transitNetwork, List<int> modeIndices, bool ConsiderWalkingTripsFromToTransitStops, List<int> analyzedTimeOfDayIndices, bool reprocessBlocks, ODCalibration odCalibration = null)
        {
            // Block relations are recomputed against both networks only on request; the progress
            // bar is set to full when this finishes and is then reset for routing.
            if (reprocessBlocks)
            {
                Utility.UpdateEtoProgressBar(0.1);
                Utility.UpdateEtoStepInfo("(1/4) Processing block relations");

                Console.WriteLine($"--- Start processing block relations");
                ProcessBlockRelation.Run(ct, allBlocks, streetNetwork.RouterDb, transitNetwork.RouterDb, transitNetwork.Stops.ToList(), runRoutingSimulation: true, updateAccValue: true);
                Utility.UpdateEtoProgressBar(1);
            }

            Utility.UpdateEtoProgressBar(0.1);
            Utility.UpdateEtoStepInfo("(3/4) Simulating travel flow");

            if (ct.IsCancellationRequested) return null;

            Console.WriteLine($"--- Start routing simulation");
            var watch3 = new Stopwatch();
            watch3.Start();

            // Edge backup
            var network = streetNetwork.RouterDb.Network;
            // Both lookups key edges by ascending vertex pair, so RoutingSimulation can map a path
            // step in either direction back to an id. When two edges join the same vertices, the
            // later id wins in edge_EdgeId.
            var edge_EdgeId = new Dictionary<(uint, uint), uint>(); // (with smaller value, with larger value)
            var edgeId_Edge = new Dictionary<uint, (uint, uint)>(); // (with smaller value, with larger value)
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
                edge_EdgeId[(smaller, larger)] = edge.Id;
                edgeId_Edge[edge.Id] = (smaller, larger);
            }

            // Transit Edge backup
            var trEdge_EdgeId = new Dictionary<(uint, uint), uint>();
            var trEdgeId_Edge = new Dictionary<uint, (uint, uint)>(); // (with smaller value, with larger value)
            // Without a transit RouterDb, both transit lookups stay empty and transit mode is
            // skipped below.
            if (transitNetwork.RouterDb != null)
            {
                var trNetwork = transitNetwork.RouterDb.Network;
                for (uint i = 0; i < trNetwork.EdgeCount; i++)
                {
                    RoutingEdge edge = trNetwork.GetEdge(i);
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
                    trEdge_EdgeId[(smaller, larger)] = edge.Id;
                    trEdgeId_Edge[edge.Id] = (smaller, larger);
                }
            }

            // Routing for each mode and time of day
            if (ct.IsCancellationRequested) return null;
            int counter = 0;
            List<Trip> modifiedTrips = new List<Trip>();
            foreach (var mode in modeIndices)
            {
                bool isTransit = mode == Key.ParseModeIndex(Key.MODE_TRANSIT);
                if (isTransit && transitNetwork.RouterDb == null) continue;
                foreach (var timeOfDay in analyzedTimeOfDayIndices)
                {
                    counter += 1;
                    // Progress moves from 0.1 toward 0.9 over modeIndices.Count ×
                    // COUNT_OF_TIME_PERIOD steps. With 2 modes and, say, 4 periods, the third run
                    // sets 0.1 + 3/8 × 0.8 = 0.4. Skipped transit runs add no step.
                    Utility.UpdateEtoProgressBar(0.1 + (double)counter / (modeIndices.Count * Key.COUNT_OF_TIME_PERIOD) * 0.8);
                    if (ct.IsCancellationRequested) return null;
                    var routerDb = streetNetwork.RouterDb;
                    var dictionary_EdgeId = edge_EdgeId;
                    var dictionaryEdgeId_ = edgeId_Edge;
                    if (isTransit)
                    {
                        routerDb = transitNetwork.RouterDb;
                        dictionary_EdgeId = trEdge_EdgeId;
                        dictionaryEdgeId_ = trEdgeId_Edge;
                    }

                    // Each call scans the whole input list, picks out its own mode and slot, and
                    // writes results into those trips.
                    var updatedTrips = RoutingSimulation.Run(routerDb, trips, mode, timeOfDay, dictionary_EdgeId, dictionaryEdgeId_, ConsiderWalkingTripsFromToTransitStops, out var edgeId_FromTo_Population);
                    // An empty tally follows from having no trips for this mode and slot, so
                    // neither walking legs nor timing are recorded for it.
                    if (edgeId_FromTo_Population.Count == 0) continue;
                    modifiedTrips.AddRange(updatedTrips);

                    Utility.WriteTimeAndRestart(watch3, $"Routing for mode {mode.ToString()} - time {timeOfDay.ToString()}");
                }
            }

            // Only the collected walking legs are returned; routes and times of the other trips
            // are on the trip objects passed in.
            return modifiedTrips;
        }
    }
}
