using System;
using System.IO;
using System.Linq;
using System.Text;
using Itinero;
using Itinero.Algorithms.Default;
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

        private static readonly Mode Walk = Load("walk.lua");
        private static readonly Mode Car = Load("car.lua");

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
        public void LoadOsmData_MakesAVertexPerNodeAndAnEdgePerStretchOfUsableWays()
        {
            var db = LoadNetwork();

            Assert.Equal(7u, db.Network.VertexCount);
            Assert.Equal(6u, db.Network.EdgeCount);
            var wayIds = db.EdgeData.Get("wayid");
            var edges = Enumerable.Range(0, 6).Select(e => db.Network.GetEdge((uint)e)).ToList();
            Assert.Equal(new long[] { 10, 10, 11, 11, 11, 13 }, edges.Select(e => (long)wayIds.GetRaw(e.Id)));
            Assert.Equal(new[] { North, North, East, 2 * North, East, North }, edges.Select(e => e.Data.Distance), new Tolerance(0.5f));
            db.EdgeMeta.Get(edges[3].Data.MetaId).TryGetValue("name", out var name);
            Assert.Equal("Ring", name);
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

        [Fact]
        public void OneToManyAndManyToMany_AgreeWithSingleRoutes()
        {
            var router = new Router(LoadNetwork());
            var walk = Walk.PrisarixDefaultProfile();
            var points = new[] { A, new Coordinate(52.0015f, 5.0001f), new Coordinate(52.001f, 5.002f), C }
                .Select(c => router.Resolve(walk, c)).ToArray();

            var oneToMany = new OneToMany(router, walk, points[0], points, float.MaxValue);
            oneToMany.Run();
            var manyToMany = new ManyToMany(router, walk, points, points, float.MaxValue);
            manyToMany.Run();

            for (var s = 0; s < points.Length; s++)
                for (var t = 0; t < points.Length; t++)
                {
                    var single = router.TryCalculate(walk, points[s], points[t]).Value.TotalTime;
                    Assert.Equal(single, manyToMany.GetBestWeight(s, t), 0.01);
                    Assert.True(manyToMany.TryGetPath(s, t, out var path));
                    Assert.Equal(single, path.Weight, 0.01);
                    if (s == 0) Assert.Equal(single, oneToMany.Weights[t], 0.01);
                }
        }

        [Fact]
        public void TooDistantOrUnreachablePoints_AreErrors()
        {
            var router = new Router(LoadNetwork());
            var walk = Walk.PrisarixDefaultProfile();
            var car = Car.PrisarixDefaultProfile();

            // 140 m west of the footway: too far for 50 m, and the way under construction doesn't count.
            Assert.True(router.TryResolve(walk, new Coordinate(52.001f, 4.998f), 50).IsError);
            Assert.False(router.TryResolve(walk, new Coordinate(52.001f, 4.998f), 200).IsError);
            // The car may not use the footway, so B resolves onto the primary road only from far enough.
            Assert.True(router.TryResolve(car, new Coordinate(52.001f, 5.000f), 100).IsError);

            var island = router.Resolve(walk, new Coordinate(52.0105f, 5.010f));
            Assert.True(router.TryCalculate(walk, router.Resolve(walk, A), island).IsError);
            var weights = router.TryCalculateWeight(walk, router.GetDefaultWeightHandler(walk), new[] { router.Resolve(walk, A) }, new[] { island },
                new System.Collections.Generic.HashSet<int>(), new System.Collections.Generic.HashSet<int>()).Value;
            Assert.Equal(float.MaxValue, weights[0][0]);
        }

        [Fact]
        public void SerializedDatabase_RoutesTheSameAfterLoading()
        {
            var db = LoadNetwork();
            var router = new Router(db);
            var car = Car.PrisarixDefaultProfile();
            var from = new PrisarixRouterPoint(router.Resolve(car, new Coordinate(52.0001f, 5.0011f)));
            var to = new PrisarixRouterPoint(router.Resolve(car, C));
            var before = router.TryCalculate(car, from.ToRouterPoint(), to.ToRouterPoint()).Value;

            var stream = new MemoryStream();
            db.Serialize(stream);
            stream.Position = 0;
            var loaded = RouterDb.Deserialize(stream);
            var after = new Router(loaded).TryCalculate(car, from.ToRouterPoint(), to.ToRouterPoint()).Value;

            Assert.Equal(db.Network.EdgeCount, loaded.Network.EdgeCount);
            Assert.Equal(before.TotalDistance, after.TotalDistance);
            Assert.Equal(before.TotalTime, after.TotalTime);
            Assert.Equal(before.Shape.Select(c => (c.Latitude, c.Longitude)), after.Shape.Select(c => (c.Latitude, c.Longitude)));
            Assert.Equal(11L, (long)loaded.EdgeData.Get("wayid").GetRaw(from.EdgeId));
            Assert.Equal(new[] { "walk", "car" }, loaded.GetSupportedVehicles().Select(v => v.Name));
        }

        private sealed class Tolerance : System.Collections.Generic.IEqualityComparer<float>
        {
            private readonly float _tolerance;
            public Tolerance(float tolerance) => _tolerance = tolerance;
            public bool Equals(float x, float y) => Math.Abs(x - y) <= _tolerance;
            public int GetHashCode(float obj) => 0;
        }
    }
}
