/*
 * Builds the spatial relations between blocks. Each block first gets its list position as its
 * Index. Then neighbours within 500 m are found, and a population density is derived from their
 * populations. Finally the blocks go to SimulationExtensions.ProcessTileRelation with a street
 * router and an optional transit router. ProcessInitialRelation runs this pipeline with routing
 * simulation and ACC updating turned off. It then snapshots each block's accessible-location lists
 * and neighbour list as a baseline.
 */
using Itinero;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine
{
    public static class ProcessBlockRelation
    {
        public static void Run(CancellationToken ct, List<Location> allBlocks, RouterDb stRouterDb, RouterDb ptRouterDb, List<TransitStop> stopLonLatPoints, bool runRoutingSimulation, bool updateAccValue)
        {
            // Index equals the block's position in allBlocks, which matches the 0..Count-1 index
            // list that ProcessRelation passes on.
            for (var i = 0; i < allBlocks.Count; i++)
            {
                var block = allBlocks[i];
                block.Index = i;
            }

            ProcessRelation(ct, allBlocks, stRouterDb, ptRouterDb, stopLonLatPoints, runRoutingSimulation, updateAccValue);
        }

        public static void UpdateBlocksWithin500m(List<Location> allBlocks)
        {

            // Projecting to UTM makes distances metres, so 500f is a 500 m radius. Select keeps
            // order, so cloud indices map straight back to allBlocks.
            var stopPtsOctree = new PointCloud(allBlocks.Select(x => GeoProjector.LatLongToUTM(x.Pt)));

            // Each iteration writes only to allBlocks[i] and reads its neighbours' populations.
            Parallel.For(0, allBlocks.Count, i =>
            {
                var pt = GeoProjector.LatLongToUTM(allBlocks[i].Pt);
                var nearbyIndices = stopPtsOctree.FindNearbyIndices(pt, 500f);
                // A block with no points in range keeps its earlier neighbour list and density.
                if (nearbyIndices.Length == 0) return;

                var blocks = nearbyIndices.Select(x => allBlocks[x]).ToList();
                allBlocks[i].LocationsWithin500m = blocks;
                // 785398.16 is π·500², the area of the 500 m circle in m², so density is people
                // per m². For example, 1,571 people in range gives about 0.002.
                allBlocks[i].UrbanFeatures.PopulationDensity = blocks.Select(x => x.UrbanFeatures.TotalPopulation).Sum() / 785398.1633974483;
            });
        }

        /// <summary>
        /// Builds relations for the initial blocks and stores copies as the baseline that
        /// BlockModifier compares against.
        /// </summary>
        public static void ProcessInitialRelation(List<Location> allInitialBlocks, RouterDb stRouterDb, RouterDb ptRouterDb, List<TransitStop> stopLonLatPoints)
        {
            // None means the baseline run cannot be cut short. The two false flags skip routing
            // simulation and the ACC update.
            Run(CancellationToken.None, allInitialBlocks, stRouterDb, ptRouterDb, stopLonLatPoints, false, false);
            foreach (var nb in allInitialBlocks)
            {
                // ToList copies each list, so later changes to the live lists leave the baseline
                // untouched.
                nb.InitialAccLocationsByMD = new Dictionary<(int, int), List<Location>>();
                foreach (var md in nb.AccessibleLocationsByMD)
                    nb.InitialAccLocationsByMD[md.Key] = md.Value.ToList();
                nb.InitialLocationsWithin500m = nb.LocationsWithin500m.ToList();
            }
        }

        public static void ProcessRelation(CancellationToken ct, List<Location> allBlocks, RouterDb stRouterDb, RouterDb ptRouterDb, List<TransitStop> stopLonLatPoints, bool runRoutingSimulation, bool updateAccValue)
        {
            // Itinero's Coordinate takes latitude first, so Pt.Y is passed as latitude and Pt.X as
            // longitude.
            var latLonLongs = allBlocks.Select(x => new Itinero.LocalGeo.Coordinate(Convert.ToSingle(x.Pt.Y), Convert.ToSingle(x.Pt.X))).ToArray();

            // Neighbour lists and density are refreshed on every call, before the tile relation
            // step.
            UpdateBlocksWithin500m(allBlocks);

            SimulationExtensions.ProcessTileRelation(ct,
                Enumerable.Range(0, allBlocks.Count).ToList(),
                allBlocks,
                latLonLongs,
                new Itinero.Router(stRouterDb),
                ptRouterDb == null ? null : new Itinero.Router(ptRouterDb),
                stopLonLatPoints,
                (x) => x.ID,
                (x) => x.UrbanFeatures.JobCounts,
                (x) => x.UrbanFeatures.ACC,
                "UrbanFeatures.ACC", 100, 0, true, false, updateAccValue, true, true, true, false);
        }
    }
}
