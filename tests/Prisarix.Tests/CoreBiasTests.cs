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
    public class CoreBiasTests
    {
        // One residential street, about 200 m east-west in Boston (UTM 19T).
        internal static XmlOsmStreamSource OneStreet()
        {
            var meta = "version=\"1\" timestamp=\"2020-01-01T00:00:00Z\" changeset=\"1\" uid=\"1\" user=\"u\"";
            var xml = $"<osm version=\"0.6\"><node id=\"1\" {meta} lat=\"42.3600\" lon=\"-71.0600\"/><node id=\"2\" {meta} lat=\"42.3600\" lon=\"-71.0576\"/>" +
                      $"<way id=\"10\" {meta}><nd ref=\"1\"/><nd ref=\"2\"/><tag k=\"highway\" v=\"residential\"/></way></osm>";
            return new XmlOsmStreamSource(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        // Import Street Network with route biases: a walking bias on a street is counted on that
        // street's way and scales its routing factor by (length + change) / length.
        [Fact]
        public void WalkingBias_IsWrittenToTheStreetItLiesOn()
        {
            var bias = new BiasedRoutingElement(new Point3f(-71.0588f, 42.3600f, 0), -50, 0);

            var network = ImportStNetworkFromOsm.Run(OneStreet(), "19T", null, new List<BiasedRoutingElement> { bias });

            var way = network.ExtractedMeta.Values.Single(m => m.ContainsKey(Key.BIAS_ELEMENT_KEYS[0]));
            Assert.Equal("1", way[Key.BIAS_ELEMENT_KEYS[0]]);
            Assert.InRange(double.Parse(way[Key.BIASED_ROUTING_FACTOR_KEYS[0]], System.Globalization.CultureInfo.InvariantCulture), 0.5, 0.9);
        }
    }
}
