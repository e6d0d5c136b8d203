using System.Reflection;
using Prisarix.Grasshopper;
using Xunit;
using Metadata = Prisarix.Core.Metadata;

namespace Prisarix.Tests
{
    // Results that came out wrong, each job run from the start on World's street grid (or
    // the data server's census area).
    public class ComponentResultTests
    {
        static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        // Every street pairs with its pieces cut by Street Clean: each of the 12 pieces is drawn
        // with 100 less its street's value.
        [Fact]
        public void ComparativeGraph_PairsStreetsWithTheirCleanedPieces()
        {
            var c = Definition.Run(World.Net + "place C = Street Clean\nwire O.Polylines -> C.Street Layout\nplace CG = Comparative value graph\n"
                + "wire O.Polylines -> CG.Geometry 1\nwire C.Cleaned Streets -> CG.Geometry 2\n" + string.Concat(Enumerable.Range(1, 6).Select(v => $"set CG.Values 1 = {10 * v}\n"))
                + string.Concat(Enumerable.Repeat("set CG.Values 2 = 100\n", 12)), World.Grid());

            var drawn = ((System.Collections.IList)Field(c["CG"], "m_data")).Cast<PathExtensions.PreviewGeometry>();
            Assert.Equal("90,90,80,80,70,70,60,60,50,50,40,40", string.Join(",", drawn.Select(d => d.Label)));
        }

        // One route around the boundary; stop B, 300 m inside it, is dropped, and A and C keep
        // their own names.
        [Fact]
        public void CreatePtNetwork_ADroppedStopLeavesTheOthersTheirNames()
        {
            var stops = new[] { ("A", "{100, 0, 0}"), ("B", "{300, 300, 0}"), ("C", "{0, 500, 0}") };
            var c = Definition.Run(World.Net + "place RM = Create Metadata\nset RM.Keys = transittype\nset RM.Values = bus\nset RM.Keys = routeId\nset RM.Values = 1\nplace P = Create Public Transit Network\n"
                + "wire D.Geometry -> P.Route Polylines\nwire RM.Metadata -> P.Route Meta\nwire G.Coordinate Reference -> P.Coordinate Reference\n"
                + string.Concat(stops.Select(s => $"set P.Stop Points = {s.Item2}\nplace M{s.Item1} = Create Metadata\nset M{s.Item1}.Keys = name\nset M{s.Item1}.Values = Stop {s.Item1}\nwire M{s.Item1}.Metadata -> P.Stop Meta\n"))
                + "place I = Inspect Transit Network\nwire P.Public Transit Network -> I.Public Transit Network\nwire G.Coordinate Reference -> I.Coordinate Reference", World.Grid());

            var stopMetas = c["I"].Params.Output.Where(o => o.Name == "Metadata").Last().VolatileData.AllData(false).Select(g => (Metadata)g.ScriptVariable());
            Assert.Equal(new[] { "Stop A", "Stop C" }, stopMetas.Select(m => m["name"].ToString()));
        }

        // Import PT Network with no transit type picked: the bus route is imported; stop Far, 170 m
        // from it, is dropped, and Near keeps its own name.
        [Fact]
        public void ImportPtNetwork_ADroppedStopLeavesTheOthersTheirNames()
        {
            string Stop(int id, double lat, double lon, string name) => $"<node id=\"{id}\" version=\"1\" lat=\"{lat}\" lon=\"{lon}\"><tag k=\"highway\" v=\"bus_stop\"/><tag k=\"bus\" v=\"yes\"/><tag k=\"name\" v=\"{name}\"/></node>";
            var dir = World.Grid(Stop(24, 42.3515, -71.0812, "Far") + Stop(25, 42.350, -71.0795, "Near"));
            var c = Definition.Run(World.Net + "place P = Import PT Network\nset P.Toggle to Import = true\nset P.Project Setting = " + World.Setting(dir)
                + "\nplace I = Inspect Transit Network\nwire P.Public Transport Network -> I.Public Transit Network\nwire G.Coordinate Reference -> I.Coordinate Reference", dir);

            var stopMetas = c["I"].Params.Output.Where(o => o.Name == "Metadata").Last().VolatileData.AllData(false).Select(g => (Metadata)g.ScriptVariable());
            Assert.Equal(new[] { null, "Near" }, stopMetas.Select(m => m.TryGetValue("name", out var v) ? v.ToString() : null));
        }
    }
}
