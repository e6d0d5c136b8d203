using System.IO;
using Prisarix.Core.Data;
using Xunit;

namespace Prisarix.Tests
{
    // Blocks made with Create Block at the trip world's four block points, on its street and
    // transit networks.
    public class JobBlockTests
    {
        const string Blocks = TripWorld.Load + @"
place S = Load Street Network
set S.Path = file:world_ST.geojson
place P = Load PT Network
set P.Path = file:world_PT.geojson
place PP = Project Geographic Point
set PP.Point = {-71.081, 42.348, 0}
set PP.Point = {-71.079, 42.352, 0}
set PP.Point = {-71.082, 42.351, 0}
set PP.Point = {-71.078, 42.349, 0}
wire G.Coordinate Reference -> PP.Coordinate Reference
place PB = Project Geographic Boundary
wire G.Boundary -> PB.Boundary
wire G.Coordinate Reference -> PB.Coordinate Reference
place M = Block Metadata
set M.BlockId = 0
set M.BlockId = 1
set M.BlockId = 2
set M.BlockId = 3
set M.Population = 120
set M.HotelCount = 1
set M.AreaLandSqm = 5000
set M.AreaParkSqm = 100
set M.total_jobs = 30
set M.rtl_jobs = 3
set M.rec_jobs = 2
set M.accom_food = 4
set M.educ_jobs = 5
set M.cnt_Shop = 1
set M.cnt_Leisure = 1
set M.cnt_Food = 2
set M.cnt_School = 1
set M.cnt_Hotel = 1
set M.cnt_Park = 1
set M.Rooms Offered = 10
set M.Beds Offered = 12
set M.ClusterPpcnt = 0.5
place CB = Create Block
wire PP.Out -> CB.Point
wire PB.Geometry -> CB.Polygon
wire M.Metadata -> CB.Block Meta
wire G.Coordinate Reference -> CB.Coordinate Reference
";

        // Initiate Blocks relates the blocks; Inspect Block Relation lists, per block, those
        // reached by the picked mode within the picked duration.
        [Fact]
        public void InspectBlockRelation_ListsTheBlocksReachedByModeAndDuration()
        {
            var c = Definition.Run(Blocks + @"
place I = Initiate Blocks
wire CB.Block -> I.Blocks
wire S.Street Network -> I.StreetNetwork
wire P.Public Transit Network -> I.PublicTransitNetwork
place R = Inspect Block Relation
wire I.Blocks -> R.Block
set R.Mode = walk
set R.Travel Duration Level = short
place RA = Inspect Block Relation
wire I.Blocks -> RA.Block
set RA.Mode = walk", TripWorld.Copy());

            // Walking from block 0, the other three are "short" (2.4 to 7.8 minutes); all levels
            // together hold block 0 itself too.
            Assert.Equal(new[] { "1", "2", "3" }, Branch(c["R"], 0));
            Assert.Equal(new[] { "0", "1", "2", "3" }, Branch(c["RA"], 0).OrderBy(id => id));
        }

        // _0034 (PreProcess Blocks) routes between the blocks by each mode within its cut-off
        // (transit is not routed and stays -1); Save writes the blocks as CSV, each time as
        // "target_minutes".
        [Fact]
        public void PreProcessBlocks_TimesAreSavedAsCsv()
        {
            var dir = TripWorld.Copy();
            var c = Definition.Run(Blocks + @"
place X = _0034
wire CB.Block -> X._1
wire S.Street Network -> X.Street Network
wire G.Coordinate Reference -> X.Coordinate Reference
place CSV = Save
wire X._18 -> CSV.Blocks
set CSV.File Path = file:blocks.csv", dir);

            var times = ((Location)c["X"].Out("_18")[0]).TravelTimeToOtherBlocks;
            Assert.Equal(new[] { 0, 2, 1, 1 }, Enumerable.Range(0, 4).Select(j => times[1, j]));
            Assert.All(Enumerable.Range(0, 4), j => Assert.Equal(-1, times[3, j]));
            var rows = File.ReadAllLines(Path.Combine(dir, "blocks.csv"));
            Assert.Equal(5, rows.Length);
            Assert.StartsWith("0,0,3,2,4,0,0,16,5,120,5000,100,", rows[1]);
            Assert.Contains(",\"1_2,2_1,3_1\",", rows[1]);
        }

        static IEnumerable<string> Branch(global::Grasshopper.Kernel.GH_Component c, int block) =>
            c.Params.Output[0].VolatileData.get_Branch(new global::Grasshopper.Kernel.Data.GH_Path(0, block)).Cast<global::Grasshopper.Kernel.Types.IGH_Goo>().Select(g => ((Location)g.ScriptVariable()).ID);
    }
}
