using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using OsmSharp.Streams;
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
            var meta = "version=\"1\" timestamp=\"2020-01-01T00:00:00Z\" changeset=\"1\" uid=\"1\" user=\"u\"";
            var xml = $"<osm version=\"0.6\"><node id=\"1\" {meta} lat=\"42.3600\" lon=\"-71.0600\"/><node id=\"2\" {meta} lat=\"42.3600\" lon=\"-71.0576\"/>" +
                      $"<way id=\"10\" {meta}><nd ref=\"1\"/><nd ref=\"2\"/><tag k=\"highway\" v=\"residential\"/></way></osm>";
            var network = ImportStNetworkFromOsm.Run(new XmlOsmStreamSource(new MemoryStream(Encoding.UTF8.GetBytes(xml))), "19T", null, null);
            var a = new Location { ID = "a", Pt = new Point3f(-71.0598f, 42.3600f, 0) };
            var b = new Location { ID = "b", Pt = new Point3f(-71.0578f, 42.3600f, 0) };

            ProcessBlockRelation.ProcessInitialRelation(new List<Location> { a, b }, network.RouterDb, null, new List<TransitStop>());

            Assert.Contains(b, a.InitialLocationsWithin500m);
            Assert.Contains(a.InitialAccLocationsByMD.Where(kv => kv.Key.Item1 == 0), kv => kv.Value.Contains(b));
        }
    }
}
