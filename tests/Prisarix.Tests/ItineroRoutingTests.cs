using System;
using System.IO;
using System.Linq;
using System.Text;
using Itinero;
using Itinero.IO.Osm;
using Itinero.LocalGeo;
using Itinero.Profiles;
using OsmSharp.Streams;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Xunit;

namespace Prisarix.Tests
{
    /// <summary>
    /// Routing on a small OSM network through the Itinero stand-in and the vehicle profiles that
    /// Prisarix.Core ships (walk.lua, car.lua). The network: A (node 1) to C (3) straight north
    /// along a footway through B (2), 2 x 111.2 m; and around by a primary road A - D (4) - E (5)
    /// - C, 136.9 + 222.4 + 136.9 m. Nodes 8 - 9 are a residential street off on its own; the
    /// way over 6 - 7 is under construction, which no vehicle uses.
    /// </summary>
    public class ItineroRoutingTests
    {
        internal const string Osm = @"<?xml version='1.0' encoding='UTF-8'?>
<osm version='0.6'>
  <node id='1' lat='52.000' lon='5.000' version='1'/>
  <node id='2' lat='52.001' lon='5.000' version='1'/>
  <node id='3' lat='52.002' lon='5.000' version='1'/>
  <node id='4' lat='52.000' lon='5.002' version='1'/>
  <node id='5' lat='52.002' lon='5.002' version='1'/>
  <node id='6' lat='52.000' lon='4.998' version='1'/>
  <node id='7' lat='52.002' lon='4.998' version='1'/>
  <node id='8' lat='52.010' lon='5.010' version='1'/>
  <node id='9' lat='52.011' lon='5.010' version='1'/>
  <way id='10' version='1'><nd ref='1'/><nd ref='2'/><nd ref='3'/><tag k='highway' v='footway'/></way>
  <way id='11' version='1'><nd ref='1'/><nd ref='4'/><nd ref='5'/><nd ref='3'/><tag k='highway' v='primary'/><tag k='name' v='Ring'/></way>
  <way id='12' version='1'><nd ref='6'/><nd ref='7'/><tag k='highway' v='construction'/></way>
  <way id='13' version='1'><nd ref='8'/><nd ref='9'/><tag k='highway' v='residential'/></way>
</osm>";

        // 0.001 degree of latitude, and 0.002 degree of longitude at 52 degrees north, in metres.
        private const float North = 111.195f;
        private const float East = 136.922f;

        private static readonly Coordinate A = new Coordinate(52.000f, 5.000f);
        private static readonly Coordinate C = new Coordinate(52.002f, 5.000f);

        private static Mode Load(string profile) => new Mode
        {
            Vehicle = DynamicVehicle.Load(new StreamReader(typeof(Mode).Assembly.GetManifestResourceStream("Prisarix.Core.Resources." + profile)).ReadToEnd())
        };

        internal static readonly Mode Walk = Load("walk.lua");
        internal static readonly Mode Car = Load("car.lua");

        // The settings RoutingExtension.LoadRouterDb uses.
        private static RouterDb LoadNetwork()
        {
            var db = new RouterDb(5000f);
            using var source = new XmlOsmStreamSource(new MemoryStream(Encoding.UTF8.GetBytes(Osm)));
            db.LoadOsmData(source, new LoadSettings { AllCore = true, KeepNodeIds = true, KeepWayIds = true, NetworkSimplificationEpsilon = 0 },
                Walk.Vehicle, Car.Vehicle);
            return db;
        }

        [Fact]
        public void Route_FollowsTheShortestWayEachVehicleMayUse()
        {
            var router = new Router(LoadNetwork());

            var walk = Walk.PrisarixDefaultProfile();
            var walked = router.TryCalculate(walk, router.Resolve(walk, A), router.Resolve(walk, C)).Value;
            Assert.Equal(2 * North, walked.TotalDistance, 0.5);
            Assert.Equal(2 * North / (5 / 3.6f), walked.TotalTime, 0.5);
            Assert.Equal(3, walked.Shape.Length);
            var partWay = router.TryCalculate(walk, router.Resolve(walk, new Coordinate(52.0012f, 5.000f)), router.Resolve(walk, C)).Value;
            Assert.Equal(0.8f * North, partWay.TotalDistance, 0.5);

            var car = Car.PrisarixDefaultProfile();
            var driven = router.TryCalculate(car, router.Resolve(car, A), router.Resolve(car, C)).Value;
            Assert.Equal(2 * North + 2 * East, driven.TotalDistance, 0.5);
            Assert.Equal((2 * North + 2 * East) / (65 / 3.6f), driven.TotalTime, 0.5);
        }
    }
}
