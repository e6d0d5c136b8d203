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
    /// The older trip engine (Prisarix.Core.Model) on the routing tests' small network: home at A,
    /// a cafe at C, 222 m north along a footway, or 496 m around by a primary road for cars.
    /// </summary>
    public class OldModelTests
    {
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
            using (var source = new XmlOsmStreamSource(new MemoryStream(Encoding.UTF8.GetBytes(ItineroRoutingTests.Osm))))
                db.LoadOsmData(source, ItineroRoutingTests.Walk.Vehicle, ItineroRoutingTests.Car.Vehicle);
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
    }
}
