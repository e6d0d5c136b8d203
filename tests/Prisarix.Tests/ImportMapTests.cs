using System.Drawing;
using System.IO;
using System.Reflection;
using Grasshopper.Kernel;
using Metadata = Prisarix.Core.Metadata;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Rhino.Geometry;
using Xunit;

namespace Prisarix.Tests
{
    /// <summary>Issue 18: the import components on a small OSM file (a 498 m street, a bus route, a
    /// building tagged with storeys and one with a height, a park, a tree) and its project setting
    /// given as JSON text; metadata read from geometry; Draw Map's scale; Sankey; Osm Feature Query.</summary>
    public class ImportMapTests
    {
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "prisarix-import-" + Guid.NewGuid())).FullName;
        static readonly string Setting = Write();

        static string Write()
        {
            string N(int id, double lat, double lon, string tags = "") => $"<node id=\"{id}\" lat=\"{lat}\" lon=\"{lon}\" version=\"1\">{tags}</node>";
            string W(int id, string nds, string tags) => $"<way id=\"{id}\" version=\"1\">{string.Concat(nds.Split(' ').Select(n => $"<nd ref=\"{n}\"/>"))}{tags}</way>";
            string T(string k, string v) => $"<tag k=\"{k}\" v=\"{v}\"/>";
            File.WriteAllText(Path.Combine(Dir, "map.osm"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><osm version=\"0.6\">"
                + N(1, 42.35, -71.083) + N(2, 42.35, -71.08) + N(3, 42.35, -71.07695) + N(11, 42.352, -71.083) + N(12, 42.352, -71.08) + N(13, 42.352, -71.07695)
                + N(21, 42.349, -71.082) + N(22, 42.349, -71.0817) + N(23, 42.3492, -71.0817) + N(24, 42.3492, -71.082)
                + N(31, 42.349, -71.079) + N(32, 42.349, -71.0787) + N(33, 42.3492, -71.0787) + N(34, 42.3492, -71.079)
                + N(41, 42.353, -71.082) + N(42, 42.353, -71.079) + N(43, 42.354, -71.079) + N(51, 42.3535, -71.0805, T("natural", "tree") + T("species", "Acer"))
                + W(101, "1 2 3", T("highway", "primary") + T("name", "Boylston St")) + W(103, "11 12 13", "")
                + W(201, "21 22 23 24 21", T("building", "yes") + T("building:levels", "5")) + W(202, "31 32 33 34 31", T("building", "yes") + T("height", "12"))
                + W(301, "41 42 43 41", T("leisure", "park"))
                + "<relation id=\"401\" version=\"1\"><member type=\"way\" ref=\"103\" role=\"\"/>" + T("type", "route") + T("route", "bus") + "</relation></osm>");
            return "{\"Top\":42.355,\"Bottom\":42.345,\"Left\":-71.085,\"Right\":-71.075,\"Folder\":\"" + Dir + "\",\"OsmFilePath\":\"" + Path.Combine(Dir, "map.osm")
                + "\",\"ElevationFilePath\":\"\",\"CoordinateReference\":{\"Utm\":\"19T\",\"BottomLeftUtm\":{\"Item1\":328257.618,\"Item2\":4690187.845},\"BottomRightUtm\":{\"Item1\":329081.533,\"Item2\":4690167.689}}}";
        }

        static Dictionary<string, GH_Component> Run(string text) => Definition.Run(text.Replace("SETTING", Setting), Dir);

        [Fact]
        public void StreetsAndTransitLinesStayOpenWithTheirLengths()
        {
            var c = Run("place S = Import Streets\nset S.Project Setting = SETTING\nplace T = Import Public Transits\nset T.Project Setting = SETTING");
            foreach (var line in new[] { (Curve)c["S"].Out("Streets").Single(), (Curve)c["T"].Out("Transit Lines").Single() })
            {
                Assert.False(line.IsClosed);
                Assert.InRange(line.GetLength(), 490, 505);
            }
        }

        [Fact]
        public void BuildingsGetHeightsFromStoreysAndHeightTags()
        {
            var c = Run("place B = Import Buildings\nset B.Project Setting = SETTING");
            Assert.Equal(new[] { "20", "12" }, c["B"].Out("2D Footprints").Select(g => ((GeometryBase)g).GetString(Key.PRISARIX_METADATA_HEIGHT)));
        }

        // Lookup Metadata reads from a street curve and from a tree (a meta point) of Import Green Spaces.
        [Fact]
        public void GreenSpacesGiveTreesAndLookupReadsMetadataFromGeometry()
        {
            var c = Run(@"place S = Import Streets
set S.Project Setting = SETTING
place P = Import Green Spaces
set P.Project Setting = SETTING
place L = Lookup Metadata
wire S.Streets -> L.Metadata / Geometry
set L.Search Key = name
place K = Lookup Metadata
wire P.Trees -> K.Metadata / Geometry
set K.Search Key = species");
            Assert.Single(c["P"].Out("Trees"));
            Assert.Equal("Boylston St", c["L"].Out("Value").Single());
            Assert.Equal("Acer", c["K"].Out("Value").Single());
        }

        [Fact]
        public void EmbedMetadataIntoCurveStoresMetadata()
        {
            var c = Run("place S = Import Streets\nset S.Project Setting = SETTING\nplace M = Create Metadata\nset M.Keys = k\nset M.Values = v\n"
                + "place E = Embed Metadata into Curve\nwire S.Streets -> E.Curve\nwire M.Metadata -> E.Metadata");
            var meta = ((Curve)c["E"].Out("Curve with metadata").Single()).UserDictionary[Key.METADATA_GH] as Metadata;
            Assert.Equal("v", meta?["k"]);
        }

        // Values 10, 20, 40: the top value gets the gradient's top colour and the widest line.
        [Fact]
        public void DrawMapGivesTheTopValueTheTopColourAndWidth()
        {
            var c = Run("place S = Import Streets\nset S.Project Setting = SETTING\nplace T = Import Public Transits\nset T.Project Setting = SETTING\n"
                + "place P = Import Green Spaces\nset P.Project Setting = SETTING\nplace D = Draw Map\nwire S.Streets -> D.Geometries\nwire T.Transit Lines -> D.Geometries\n"
                + "wire P.Green Spaces -> D.Geometries\nset D.Values = 10\nset D.Values = 20\nset D.Values = 40");
            object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
            var top = ((System.Collections.IList)Field(c["D"], "m_items")).Cast<object>().Last();
            Assert.Equal(new MapVisualizationSettings().Gradient.ColourAt(1), (Color)Field(top, "color"));
            Assert.Equal(10, (double)Field(top, "lineweight"));
        }

        [Fact]
        public void SankeyDiagramGivesItsColours()
        {
            var c = Run("place K = SankeyDiagramComponent\nset K.SourceCategories = home\nset K.SourceCategories = work\nset K.TargetCategories = shop\n"
                + "set K.TargetCategories = school\nset K.Value = 10\nset K.Value = 20");
            Assert.Empty(c["K"].Messages());
            Assert.Equal(2, c["K"].Out("Colors").Count);
        }

        [Fact]
        public void OsmFeatureQueryOffersTheImportQueries()
        {
            var c = Run("place Q = Osm Feature Query");
            Assert.Equal(new object[] { "highway=*" }, c["Q"].Out("Osm Features"));
        }
    }
}
