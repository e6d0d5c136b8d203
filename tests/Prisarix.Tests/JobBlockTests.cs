using System.IO;
using Prisarix.Core.Data;
using Xunit;

namespace Prisarix.Tests
{
    // Blocks made with Create Block at the trip world's four block points, on its street and
    // transit networks.
    public class JobBlockTests
    {
        static readonly string Blocks = TripWorld.Load + @"
place S = Load Street Network
set S.Path = file:world_ST.geojson
place P = Load PT Network
set P.Path = file:world_PT.geojson
place PB = Project Geographic Boundary
wire G.Boundary -> PB.Boundary
wire G.Coordinate Reference -> PB.Coordinate Reference
" + string.Concat(new[] { "-71.081, 42.348", "-71.079, 42.352", "-71.082, 42.351", "-71.078, 42.349" }.Select((p, i) =>
            $"place P{i} = Project Geographic Point\nset P{i}.Point = {{{p}, 0}}\nwire G.Coordinate Reference -> P{i}.Coordinate Reference" + World.Block("B" + i, i, $"P{i}.Out", "PB.Geometry")));

        // The four blocks wired into an input.
        static string Wire(string input) => string.Concat(Enumerable.Range(0, 4).Select(i => $"\nwire B{i}.Block -> {input}"));

        // Initiate Blocks relates the blocks; Inspect Block Relation lists, per block, those
        // reached by the picked mode within the picked duration.
        [Fact]
        public void InspectBlockRelation_ListsTheBlocksReachedByModeAndDuration()
        {
            var c = Definition.Run(Blocks + @"
place I = Initiate Blocks" + Wire("I.Blocks") + @"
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

        // _0034 (PreProcess Blocks) on the blocks.
        static readonly string PreProcess = Blocks + "place X = _0034" + Wire("X._1") + "\nwire S.Street Network -> X.Street Network\nwire G.Coordinate Reference -> X.Coordinate Reference\n";

        // _0034 routes between the blocks by each mode within its cut-off (transit is not routed and
        // stays -1).
        [Fact]
        public void PreProcessBlocks_TimesTheRoutesBetweenTheBlocks()
        {
            var c = Definition.Run(PreProcess, TripWorld.Copy());

            var times = ((Location)c["X"].Out("_18")[0]).TravelTimeToOtherBlocks;
            Assert.Equal(new[] { 0, 2, 1, 1 }, Enumerable.Range(0, 4).Select(j => times[1, j]));
            Assert.All(Enumerable.Range(0, 4), j => Assert.Equal(-1, times[3, j]));
        }

        // Save writes _0034's blocks as CSV, one row each after the header, each time as
        // "target_minutes".
        [Fact]
        public void Save_WritesTheBlocksAndTheirTimesAsCsv()
        {
            var dir = TripWorld.Copy();
            Definition.Run(PreProcess + "place CSV = Save\nwire X._18 -> CSV.Blocks\nset CSV.File Path = file:blocks.csv", dir);

            var rows = File.ReadAllLines(Path.Combine(dir, "blocks.csv"));
            Assert.Equal(5, rows.Length);
            Assert.StartsWith("0,0,3,2,4,0,0,16,5,120,5000,100,", rows[1]);
            Assert.Contains(",\"1_2,2_1,3_1\",", rows[1]);
        }

        static IEnumerable<string> Branch(global::Grasshopper.Kernel.GH_Component c, int block) =>
            c.Params.Output[0].VolatileData.get_Branch(new global::Grasshopper.Kernel.Data.GH_Path(0, block)).Cast<global::Grasshopper.Kernel.Types.IGH_Goo>().Select(g => ((Location)g.ScriptVariable()).ID);
    }
}
