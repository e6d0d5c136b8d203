/*
 * Links city blocks to their neighbours and to the blocks they can reach by street and transit
 * routing. A spatial search over block centres fills each block's neighbour list, then
 * ProcessTileRelation routes from every block with street and transit routers.
 * ProcessInitialRelation runs this once with cancellation disabled and copies the results as each
 * block's initial state. Run assigns list positions as indices, repeats the relation pass, logs
 * whether any block changed population or jobs, and then passes every block to ModifyBlock.
 */
using Itinero;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using UrbCore = Prisarix.Core.Data;
using Point = Itinero.LocalGeo.Coordinate;

namespace Prisarix.Engine
{
    public static class ProcessBlockRelation
    {
        public static void Run(CancellationToken ct, List<UrbCore.Location> allBlocks, RouterDb stRouterDb, RouterDb ptRouterDb, List<Point3f> stopLonLatPoints, bool runRoutingSimulation, bool updateAccValue)
        {
            // Index is set to list position before routing, matching the positions 0..Count-1 that
            // ProcessRelation passes as the tile's block indices.
            for (var i = 0; i < allBlocks.Count; i++)
                allBlocks[i].Index = i;
            
            ProcessRelation(ct, allBlocks, stRouterDb, ptRouterDb, stopLonLatPoints, runRoutingSimulation, updateAccValue);

            // The flag is only logged; ModifyBlock below runs for every block regardless. A block
            // with population change 0 and job changes {2, -2} sums to 0 and does not count as
            // changed.
            var BlocksWithChange = false;
            for (var i = 0; i < allBlocks.Count; i++)
            {
                var b = allBlocks[i];
                if (b.UrbanFeatures.ChangePopulation != 0 || b.UrbanFeatures.ChangeJobCounts.Sum() != 0)
                    BlocksWithChange = true;
            }
            Console.WriteLine(string.Format(Key.CHANGE_FLAG, BlocksWithChange.ToString()));
            Console.WriteLine(Core.Data.Key.REEVALUATE_BLOCK);
            foreach (var b in allBlocks)
                BlockModifier.ModifyBlock(b);
        }

        /// <summary>
        /// Update BlocksWithin500m
        /// </summary>
        /// <param name="allBlocks"></param>
        public static void UpdateBlocksWithin500m(List<Location> allBlocks)
        {
            // Points are built latitude first, longitude second, the same order the search uses;
            // each hit's Tag is cast back to an index into allBlocks, so the cloud must be built
            // in list order.
            var pointCloud = new PointCloud(allBlocks.Select(ss => new Point3f(ss.CenterPoint.Latitude, ss.CenterPoint.Longitude)));
            // Each iteration writes only its own block's list and reads the shared point cloud.
            Parallel.For(0, allBlocks.Count, i =>
            {
                var b = allBlocks[i];
                // Neighbours are hits within Key.MAX_DIS_2BLOCKS, nearest first, capped at
                // Key.MAX_BLOCK_COUNT_IN_300M entries; these constants, not the method name, set
                // the radius and count.
                var blocksNearby = pointCloud.Search(b.CenterPoint.Latitude, b.CenterPoint.Longitude, Key.MAX_DIS_2BLOCKS).OrderBy(o => o.Distance).Take(Key.MAX_BLOCK_COUNT_IN_300M).Select(s => allBlocks[(int)s.Tag]).ToList();
                b.LocationsWithin500m = blocksNearby;
            });
        }

        public static void ProcessInitialRelation(List<UrbCore.Location> allInitialBlocks, RouterDb stRouterDb, RouterDb ptRouterDb, List<Point3f> stopLonLatPoints)
        {
            // The coordinate array follows list order, so position i is block i's centre.
            var coordinates = allInitialBlocks.Select(s => (Point)s.CenterPoint).ToArray();
            UpdateBlocksWithin500m(allInitialBlocks);
            // Compared with ProcessRelation, this call passes false for the two flags that
            // ProcessRelation takes from updateAccValue and runRoutingSimulation, and it can't be
            // cancelled.
            SimulationExtensions.ProcessTileRelation(CancellationToken.None, Enumerable.Range(0, allInitialBlocks.Count).ToList(), allInitialBlocks, coordinates,
                new Router(stRouterDb),
                new Router(ptRouterDb),
                stopLonLatPoints, s => $"InitialBlocks {s.UrbanFeatures.Index}", s => s.ResidentDistribution, s => s.UrbanFeatures.ClusterDistribution, "DRIVING", 100, 0, true, false, false, true, true, false, false);
            foreach (var nb in allInitialBlocks)
            {
                // ToList copies each list, so later passes that change AccessibleLocationsByMD or
                // LocationsWithin500m leave the snapshot unchanged; the dictionary indexer throws
                // if any (mode, duration) key is missing.
                nb.InitialAccLocationsByMD = new Dictionary<(int, int), List<UrbCore.Location>>();
                for (int md = 0; md < Key.COUNT_OF_MODE; md++)
                    for (int d = 0; d < Key.COUNT_OF_DURATION_LEVELS; d++)
                        nb.InitialAccLocationsByMD[(md, d)] = nb.AccessibleLocationsByMD[(md, d)].ToList();
                nb.InitialLocationsWithin500m = nb.LocationsWithin500m.ToList();
                // Initiated is set only after both snapshots are stored.
                nb.Initiated = true;
            }
        }

        public static void ProcessRelation(CancellationToken ct, List<Location> allBlocks, RouterDb stRouterDb, RouterDb ptRouterDb, List<Point3f> stopLonLatPoints, bool runRoutingSimulation, bool updateAccValue)
        {
            var coordinates = allBlocks.Select(s => (Point)s.CenterPoint).ToArray();
            UpdateBlocksWithin500m(allBlocks);

            // Select((o, i) => i) yields 0..Count-1, the same indices ProcessInitialRelation
            // builds with Enumerable.Range.
            SimulationExtensions.ProcessTileRelation(ct, allBlocks.Select((o, i) =>i).ToList(), allBlocks, coordinates,
                new Router(stRouterDb),
                new Router(ptRouterDb),
                stopLonLatPoints, s => Key.PROCESS_RELATION_CONTENT, s => s.ResidentDistribution, s => s.UrbanFeatures.ClusterDistribution, "DRIVING", 100, 0, true, false, updateAccValue, true, true, runRoutingSimulation, false);
        }
    }
}
