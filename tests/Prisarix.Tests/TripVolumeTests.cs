using System.IO;
using System.Threading;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Xunit;

namespace Prisarix.Tests
{
    /// <summary>The small world in tests/data/Trip: four blocks on a 3x3 street grid with a bus line
    /// along its middle row; 20 trips of every mode routed by SimulateTravelFlow, their OD matrix and
    /// travel flow, saved with Core's own savers. Each test works on its own copy (loading a
    /// network writes side files next to it).</summary>
    static class TripWorld
    {
        public static string Copy()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "prisarix-trip-" + Guid.NewGuid())).FullName;
            foreach (var f in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(TripWorld).Assembly.Location), "../../../../data/Trip")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            return dir;
        }
        public const string Load = @"
place B = Load Blocks
set B.Path = file:world.blocks
place T = Load Trip from File
set T.File Path = file:world.trips
wire B.Blocks -> T.Blocks
place G = Geographic Boundary
set G.Left = -71.083
set G.Top = 42.353
set G.Right = -71.077
set G.Bottom = 42.347
";
    }

    public class TripVolumeTests
    {
        [Fact]
        public void InspectTrip_ListsTheRouteEdges()
        {
            var c = Definition.Run(TripWorld.Load + "place I = Inspect Trip\nwire T.Trips -> I.Trip\nset I.Output Routes = true", TripWorld.Copy());

            var trip = (Trip)c["T"].Out("Trips")[0];
            Assert.Empty(c["I"].Messages());
            Assert.Equal(trip.RouteEdgeIds.Select(e => (object)(int)e), c["I"].Out("RouteEdges").Take(trip.RouteEdgeIds.Count));
        }

        [Fact]
        public void TripVolumeOnStreets_GivesOneVolumePerStreet()
        {
            var c = Definition.Run(TripWorld.Load + @"
place S = Load Street Network
set S.Path = file:world_ST.geojson
place V = Trip Volume On Streets
wire T.Trips -> V.Trip
wire S.Street Network -> V.Street Network
wire G.Coordinate Reference -> V.Coordinate Reference", TripWorld.Copy());

            // 14 street edges; walk trips 0->3 (twice) and 3->2 (twice) both cross edge 12.
            var volumes = c["V"].Out("Trip Volume On Streets").Cast<double>().ToList();
            var walks = c["T"].Out("Trips").Cast<Trip>().Where(t => t.ModeIndex == 0);
            Assert.Equal(14, volumes.Count);
            Assert.Equal(walks.Where(t => t.RouteEdgeIds.Contains(12u)).Sum(t => t.Population), volumes[12]);
        }

        // The bus trips are routed again here; each crosses the stop edges 2 to 5, so the busiest
        // edge carries every bus trip's population once (a route ending at a stop on an edge's end
        // used to list that edge twice).
        [Fact]
        public void TripVolumeOnTransit_CountsEachTripOncePerEdge()
        {
            var dir = TripWorld.Copy();
            List<Location> blocks;
            using (var f = File.OpenRead(Path.Combine(dir, "world.blocks"))) blocks = ProtoBuf.Serializer.Deserialize<List<Location>>(f);
            var st = StreetNetwork.Deserialize(Path.Combine(dir, "world_ST.geojson"));
            var pt = TransitNetwork.Deserialize(Path.Combine(dir, "world_PT.geojson"));
            ProcessBlockRelation.Run(CancellationToken.None, blocks, st.RouterDb, pt.RouterDb, pt.Stops, true, true);
            var trips = TripExtension.LoadFromFile(Path.Combine(dir, "world.trips"), blocks).Where(t => t.ModeIndex == 3).ToList();
            SimulateTravelFlow.Run(CancellationToken.None, trips, blocks, st, pt, new List<int> { 3 }, false, Enumerable.Range(0, Key.COUNT_OF_TIME_PERIOD).ToList(), false);
            TripExtension.SaveToFile(trips, Path.Combine(dir, "bus.trips"));

            var c = Definition.Run(TripWorld.Load.Replace("world.trips", "bus.trips") + @"
place P = Load PT Network
set P.Path = file:world_PT.geojson
place W = Trip Volume on Transit
wire T.Trips -> W.Trips
wire P.Public Transit Network -> W.Public Transit Network
wire G.Coordinate Reference -> W.Coordinate Reference", dir);

            Assert.Equal(trips.Sum(t => t.Population), c["W"].Out("Route Data").Cast<double>().Max());
        }
    }
}
