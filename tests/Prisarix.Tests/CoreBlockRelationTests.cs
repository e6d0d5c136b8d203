using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Xunit;

namespace Prisarix.Tests
{
    public class CoreBlockRelationTests
    {
        // Initiate Blocks keeps, per block, the blocks within 500 m and those reachable by each
        // mode and duration as the baseline BlockModifier later compares against.
        [Fact]
        public void InitialRelation_KeepsNeighboursAndReachableBlocks()
        {
            var network = ImportStNetworkFromOsm.Run(CoreBiasTests.OneStreet(), "19T", null, null);
            var a = new Location { ID = "a", Pt = new Point3f(-71.0598f, 42.3600f, 0) };
            var b = new Location { ID = "b", Pt = new Point3f(-71.0578f, 42.3600f, 0) };

            ProcessBlockRelation.ProcessInitialRelation(new List<Location> { a, b }, network.RouterDb, null, new List<TransitStop>());

            Assert.Contains(b, a.InitialLocationsWithin500m);
            Assert.Contains(a.InitialAccLocationsByMD.Where(kv => kv.Key.Item1 == 0), kv => kv.Value.Contains(b));
        }
    }
}
