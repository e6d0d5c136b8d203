using System.IO;
using System.Linq;
using System.Threading;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Grasshopper;
using Xunit;
using Metadata = Prisarix.Core.Metadata;

namespace Prisarix.Tests
{
    // A mode or time picked in a dropdown means that mode or time in every job.
    public class ModeChoiceTests
    {
        // World's grid with a second stop on the bus line and a footway diagonal from its south-west
        // to its north-east corner; four blocks; six summer weekday trips routed by the engine's own
        // step and saved as the files the load components read. Mode, origin, destination,
        // population, time of day: walk b0-b1 2 (1), bike b1-b3 3 (5), car b0-b3 5 (2), car b3-b0 7
        // (6), transit b0-b1 11 (3), transit b2-b3 13 (2).
        static readonly Lazy<string> Files = new Lazy<string>(() =>
        {
            var dir = World.Grid(World.Stop + "<way id=\"110\" version=\"1\"><nd ref=\"1\"/><nd ref=\"5\"/><nd ref=\"9\"/><tag k=\"highway\" v=\"footway\"/></way>");
            double[] lats = { 42.348, 42.350, 42.352 }, lons = { -71.082, -71.080, -71.078 };
            var st = ImportStNetworkFromOsm.Run(Path.Combine(dir, "grid.osm"), "19T", null, null);
            var pt = ImportPtNetworkFromOsm.Run(Path.Combine(dir, "grid.osm"), "19T", null, null);
            var blocks = Enumerable.Range(0, 4).Select(i => new Location { ID = "b" + i, Pt = new Point3f((float)(lons[i % 2] + lons[i % 2 + 1]) / 2, (float)lats[i / 2 * 2], 0),
                Polygon = new Polyline(new[] { (0, 0), (1, 0), (1, 1), (0, 1), (0, 0) }.Select(c => new Point3f((float)lons[i % 2 + c.Item1], (float)lats[i / 2 + c.Item2], 0))),
                UrbanFeatures = new UrbanFeatures { TotalPopulation = 100 } }).ToList();
            ProcessBlockRelation.Run(CancellationToken.None, blocks, st.RouterDb, pt.RouterDb, pt.Stops.ToList(), true, true);
            var trips = new[] { (0, 0, 1, 2, 1), (1, 1, 3, 3, 5), (2, 0, 3, 5, 2), (2, 3, 0, 7, 6), (3, 0, 1, 11, 3), (3, 2, 3, 13, 2) }.Select((t, id) =>
                new Trip(new Traveler(id, blocks[t.Item2], Key.ACTIVITY_HOME, 1, blocks[t.Item2], t.Item4), blocks[t.Item2], 0, 2, 1, t.Item5, 1)
                { ModeIndex = t.Item1, DestinationLocation = blocks[t.Item3], DestinationLocationIndex = t.Item3, DestinationActivity = Key.ACTIVITY_HOME }).ToList();
            SimulateTravelFlow.Run(CancellationToken.None, trips, blocks, st, pt, new List<int> { 0, 1, 2, 3 }, false, Enumerable.Range(0, 6).ToList(), false);
            TripExtension.SaveToFile(trips, Path.Combine(dir, "grid.trips"));
            using (var f = File.Create(Path.Combine(dir, "grid.blocks"))) ProtoBuf.Serializer.Serialize(f, blocks);
            st.Serialize(Path.Combine(dir, "grid_ST.geojson"));
            pt.Serialize(Path.Combine(dir, "grid_PT.geojson"));
            new PrisarixODMatrix(trips, null).SaveToFile(Path.Combine(dir, "grid.od"));
            return dir;
        });

        static Dictionary<string, global::Grasshopper.Kernel.GH_Component> Run(string text) => Definition.Run(World.Box + @"
place B = Load Blocks
set B.Path = file:grid.blocks
place T = Load Trip from File
set T.File Path = file:grid.trips
wire B.Blocks -> T.Blocks
place S = Load Street Network
set S.Path = file:grid_ST.geojson
" + text, Files.Value);

        // Router: "car" drives round the grid on the car profile (the footway diagonal is 553 m);
        // "transit" walks to the stop, rides the bus on the transit network and walks on.
        [Fact]
        public void Router_CarTakesTheCarProfileAndTransitTheTransitNetwork()
        {
            var points = string.Concat(new[] { ("A", "-71.082, 42.348"), ("Z", "-71.078, 42.352"), ("X", "-71.082, 42.350"), ("Y", "-71.078, 42.350") }.Select(p =>
                $"place {p.Item1} = Project Geographic Point\nset {p.Item1}.Point = {{{p.Item2}, 0}}\nwire G.Coordinate Reference -> {p.Item1}.Coordinate Reference\n"));
            var routers = string.Concat(new[] { ("RC", "A", "Z", "car"), ("RT", "X", "Y", "transit") }.Select(r =>
                $"place {r.Item1} = Router\nwire {r.Item2}.Out -> {r.Item1}.Origin\nwire {r.Item3}.Out -> {r.Item1}.Destination\nset {r.Item1}.Mode = {r.Item4}\n" +
                $"wire S.Street Network -> {r.Item1}.Street Network\nwire P.Public Transit Network -> {r.Item1}.Public Transit Network\nwire G.Coordinate Reference -> {r.Item1}.Coordinate Reference\n"));
            var c = Run("place P = Load PT Network\nset P.Path = file:grid_PT.geojson\n" + points + routers);

            Assert.InRange((double)c["RC"].Out("Travel Distance").Single(), 770, 780);
            Assert.Equal(3, c["RT"].Out("Route").Count);
        }

        // Trip Map with "car": each block's car trips out (b0 5, b3 7); from "work", none.
        [Fact]
        public void TripMap_CarShowsTheCarTrips()
        {
            var c = Run("place O = LoadOdMatrix\nset O.Path = file:grid.od\nwire B.Blocks -> O.Blocks\nplace M = Trip Map\nwire O.OD Matrix -> M.OD Matrix\n" +
                "wire B.Blocks -> M.Block\nset M.Coordinate System = \"-71.085,42.345,-71.075\"\nset M.Mode = car\n" +
                "place MW = Trip Map\nwire O.OD Matrix -> MW.OD Matrix\nwire B.Blocks -> MW.Block\nset MW.Coordinate System = \"-71.085,42.345,-71.075\"\nset MW.From Activity = work");
            Assert.Equal(new[] { 5.0, 0, 0, 7 }, c["M"].Out("Done").Cast<double>());
            // No trip comes from work: every block shows none.
            Assert.Empty(c["MW"].Messages());
            Assert.Equal(new[] { 0.0, 0, 0, 0 }, c["MW"].Out("Done").Cast<double>());
        }

        // Trips To Blocks with "car": the car trips by origin block.
        [Fact]
        public void TripsToBlocks_CarShowsTheCarTrips()
        {
            var c = Run("place TB = 0B_Trips To Blocks\nwire T.Trips -> TB.Trips\nwire B.Blocks -> TB.Blocks\nwire G.Coordinate Reference -> TB.Coordinate Reference\nset TB.Mode = car");
            Assert.Equal(new[] { 5.0, 0, 0, 7 }, c["TB"].Out("Values").Cast<double>());
        }

        // Filter Trips keeps exactly the picked mode, season and times of day; by default all.
        [Fact]
        public void FilterTrips_KeepsExactlyThePickedModeSeasonAndTimes()
        {
            var c = Run("place FM = Filter Trips\nwire T.Trips -> FM.Trips\nset FM.Mode = car\nplace FS = Filter Trips\nwire T.Trips -> FS.Trips\nset FS.Season = summer\n" +
                "place FT = Filter Trips\nwire T.Trips -> FT.Trips\nset FT.Time of Day = morning (6-11)\nset FT.Time of Day = noon (11-15)\nplace FA = Filter Trips\nwire T.Trips -> FA.Trips");
            Assert.Equal(new[] { 5.0, 7 }, c["FM"].Out("Trips").Cast<Trip>().Select(t => (double)t.Population));
            Assert.Equal(6, c["FS"].Out("Trips").Count);
            Assert.Equal(new[] { 2, 3, 2 }, c["FT"].Out("Trips").Cast<Trip>().Select(t => t.TimeOfDay1Based));
            Assert.Equal(6, c["FA"].Out("Trips").Count);
        }

        // Trip Volume On Streets with "car": the five streets of the car route (by East Ave, not the
        // service road) carry both car trips.
        [Fact]
        public void TripVolumeOnStreets_CarCountsTheCarTrips()
        {
            var c = Run("place V = Trip Volume On Streets\nwire T.Trips -> V.Trip\nwire S.Street Network -> V.Street Network\nwire G.Coordinate Reference -> V.Coordinate Reference\nset V.Mode = car");
            var volumes = c["V"].Out("Trip Volume On Streets").Cast<double>().ToList();
            Assert.Equal(5, volumes.Count(v => v == 12));
            Assert.Equal(60, volumes.Sum());
        }

        // Configure Simulation: the mode picked from its own dropdown items reaches the config; with
        // no pick, its default, every mode.
        [Fact]
        public void ConfigureSimulation_PickedModeReachesTheConfig()
        {
            var c = Run($"place C = Configure Simulation\nset C.Mode = {Key.DRIVE}\nplace U = Configure Simulation");
            Assert.Equal(new[] { Key.ParseModeIndex(Key.MODE_CAR) }, ((SimulationConfig)c["C"].Out("Simulation Config").Single()).modeIndices);
            Assert.Equal(Enumerable.Range(0, Key.COUNT_OF_MODE), ((SimulationConfig)c["U"].Out("Simulation Config").Single()).modeIndices);
        }

        // Export to Prisarix Viewer, Mode OD: only car trips count as "OD Car" (the b0-b3 pair,
        // 12 a day, 60 a week).
        [Fact]
        public void ExportToPrisarixViewer_CountsCarTripsAsCar()
        {
            var dir = Files.Value.Replace("\\", "/");
            var c = Run($"place J = Create Project Setting\nset J.Directory = {dir}\nwire G.Boundary -> J.Boundary\nwire G.Coordinate Reference -> J.Coordinate Reference\n" +
                "place E = ExportToPrisarixViewerComponent\nwire J.Json -> E.Project Setting\nset E.Layer Name = od\nset E.Type = Mode OD\nwire B.Blocks -> E.Block\nwire T.Trips -> E.Trip\nset E.Run = true");
            var lines = c["E"].Out("Metadata").Cast<Metadata>().ToList();
            Assert.NotEmpty(lines);
            Assert.All(lines, l => Assert.Equal(Convert.ToDouble(l["OD Total"]) == 60 ? 60.0 : 0, Convert.ToDouble(l["OD Car"])));
        }
    }
}
