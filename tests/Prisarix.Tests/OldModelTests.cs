using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Itinero;
using OsmSharp.Streams;
using Prisarix.Core;
using Rhino.Collections;
using Rhino.Geometry;
using Xunit;

namespace Prisarix.Tests
{
    /// <summary>
    /// The older trip engine (Prisarix.Core.Model) on a small network: home at A (node 1), a cafe
    /// at C (3), 222 m north along a footway through B (2), or 496 m around by a primary road A - D
    /// (4) - E (5) - C for cars.
    /// </summary>
    public class OldModelTests
    {
        const string Osm = @"<?xml version='1.0' encoding='UTF-8'?>
<osm version='0.6'>
  <node id='1' lat='52.000' lon='5.000' version='1'/>
  <node id='2' lat='52.001' lon='5.000' version='1'/>
  <node id='3' lat='52.002' lon='5.000' version='1'/>
  <node id='4' lat='52.000' lon='5.002' version='1'/>
  <node id='5' lat='52.002' lon='5.002' version='1'/>
  <way id='10' version='1'><nd ref='1'/><nd ref='2'/><nd ref='3'/><tag k='highway' v='footway'/></way>
  <way id='11' version='1'><nd ref='1'/><nd ref='4'/><nd ref='5'/><nd ref='3'/><tag k='highway' v='primary'/><tag k='name' v='Ring'/></way>
</osm>";

        // A vehicle Core ships (its Lua profile), as Prisarix.Core.Process.Mode loads it.
        private static Itinero.Profiles.DynamicVehicle Vehicle(string profile) =>
            Itinero.Profiles.DynamicVehicle.Load(new StreamReader(typeof(Prisarix.Core.Process.Mode).Assembly.GetManifestResourceStream("Prisarix.Core.Resources." + profile)).ReadToEnd());

        private static Building BuildingAt(Network network, double lat, double lon, ArchivableDictionary amenities)
        {
            var p = network.CoordinateTransformer.LatLongToUTM(lat, lon);
            var curve = new PolylineCurve(new[] { p, p + new Vector3d(10, 0, 0) });
            if (amenities != null) curve.UserDictionary.Set(Key.AMENITIES, amenities);
            return Building.FromCurve(curve, null, network.Resolve(p));
        }

        [Fact]
        public void PersonaTripEngine_SplitsPeopleOverModesByLogitOfTheirTimes()
        {
            var db = new RouterDb(5000f);
            using (var source = new XmlOsmStreamSource(new MemoryStream(Encoding.UTF8.GetBytes(Osm))))
                db.LoadOsmData(source, Vehicle("walk.lua"), Vehicle("car.lua"));
            var network = new Network(db, CoordinateTransformer.FromBounds(4.99, 51.99));

            var cafe = new ArchivableDictionary();
            cafe.Set(Key.AMENITY, "cafe");
            cafe.Set(Key.AMENITY_CAPACITY, 50);
            var amenities = new ArchivableDictionary();
            amenities.Set("default", cafe);
            var home = BuildingAt(network, 52.000, 5.000, null);
            var model = new PrisarixModel(new List<Building> { home, BuildingAt(network, 52.002, 5.000, amenities) }, network);

            var engine = new PersonaTripEngine
            {
                DestinationChoice = new DestinationByCapacity<PersonaContext>(),
                ModeChoice = new ModeByBestRoute<PersonaContext>(),
                RouteChoice = new FastestRoute<PersonaContext>()
            };
            var context = new PersonaContext { Model = model, Persona = new Persona(new List<string> { "cafe" }), People = 100 };
            var trips = engine.Generate(context, home).ToList();

            // Utility is minus the minutes, and five minutes less by car.
            var walk = trips.Single(trip => trip.Route.Profile.StartsWith("walk"));
            var car = trips.Single(trip => trip.Route.Profile.StartsWith("car"));
            Assert.Equal(222, walk.Distance(), 0);
            Assert.Equal(496, car.Distance(), 0);
            double carOverWalk = Math.Exp(walk.Time(TimeUnit.MINUTES) - car.Time(TimeUnit.MINUTES) - 5);
            Assert.Equal(100 / (1 + carOverWalk), walk.People, 6);
            Assert.Equal(100 * carOverWalk / (1 + carOverWalk), car.People, 6);
            Assert.Equal("cafe", ((Amenity)walk.Destination).Activities.Single());
        }

        // The transformer goes through the XmlSerializer that PrisarixModel's WriteXml and ReadXml
        // use, and keeps its origin; a point just past the origin's zone line (-72) is placed in
        // the origin's zone, about 8.2 km east of it.
        [Fact]
        public void CoordinateTransformer_SurvivesXmlAndProjectsPastTheZoneLine()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(CoordinateTransformer));
            var xml = new StringWriter();
            serializer.Serialize(xml, CoordinateTransformer.FromBounds(-72.05, 42.30));
            var read = (CoordinateTransformer)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.InRange(read.LatLongToUTM(42.30, -71.95).X, 8200, 8260);
        }
    }
}
