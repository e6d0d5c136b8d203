using Grasshopper.GUI.Gradient;
using Prisarix.Core;
using Prisarix.Grasshopper;
using Rhino.Geometry;
using Xunit;

namespace Prisarix.Tests
{
    // The plug-in's small utility jobs, each solved from the start's definition format.
    public class JobUtilityTests
    {
        const string Boundary = BlockFileTests.Boundary;

        // Create Metadata makes one dictionary from keys and values; Merge Metadata joins two;
        // Deconstruct Metadata lists them back; Search Metadata gives the keys of both; Embed
        // Metadata into Point / Curve carry it on the geometry, where Lookup Metadata finds it.
        [Fact]
        public void MetadataIsMadeMergedListedAndEmbedded()
        {
            var c = Definition.Run(Boundary + @"
place A = Create Metadata
set A.Keys = height
set A.Keys = name
set A.Values = 12
set A.Values = Copley
place B = Create Metadata
set B.Keys = levels
set B.Values = 5
place M = Merge Metadata
wire A.Metadata -> M.List of Metadata
wire B.Metadata -> M.List of Metadata
place DM = Deconstruct Metadata
wire M.Metadata -> DM.Metadata
place S = Search Metadata
wire A.Metadata -> S.Metadata
wire B.Metadata -> S.Metadata
place P = Embed Metadata into Point
set P.Point = {1, 2, 3}
wire A.Metadata -> P.Metadata
place C = Embed Metadata into Curve
wire D.Geometry -> C.Curve
wire A.Metadata -> C.Metadata
place LC = Lookup Metadata
wire C.Curve with metadata -> LC.Metadata / Geometry
set LC.Search Key = name
place LP = Lookup Metadata
wire P.Prisarix Pt -> LP.Metadata / Geometry
set LP.Search Key = height");

            Assert.Equal(new object[] { "height", "name", "levels" }, c["DM"].Out("Keys"));
            Assert.Equal(new[] { "12", "Copley", "5" }, c["DM"].Out("Values").Select(v => v.ToString()));
            Assert.Equal(new object[] { "height", "name", "levels" }, c["S"].Out("Unique Keys"));
            Assert.Equal("Copley", c["LC"].Out("Value").Single().ToString());
            Assert.Equal("12", c["LP"].Out("Value").Single().ToString());
        }

        // Deconstruct Boundary gives the box back; Project Geographic Boundary / Point put it and
        // a point in model coordinates, whose origin is the box's south-west corner; Create 3D
        // Mesh extrudes the outline; Relative Path resolves beside the definition.
        [Fact]
        public void BoundaryIsProjectedExtrudedAndPathsResolved()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "prisarix-util-" + Guid.NewGuid())).FullName;
            var c = Definition.Run(Boundary + @"
place PB = Project Geographic Boundary
wire G.Boundary -> PB.Boundary
wire G.Coordinate Reference -> PB.Coordinate Reference
place PP = Project Geographic Point
set PP.Point = {-71.10, 42.34, 0}
wire G.Coordinate Reference -> PP.Coordinate Reference
place X = Create 3D Mesh
wire D.Geometry -> X.Polygon
set X.Height = 10
place R = Relative Path
set R.File Name = data/x.osm", dir);

            Assert.Equal(-71.10, (double)c["D"].Out("Left").Single(), 5);
            Assert.Equal(42.37, (double)c["D"].Out("Top").Single(), 5);
            var outline = ((Curve)c["PB"].Out("Geometry").Single()).GetBoundingBox(true);
            Assert.InRange(outline.Max.X - outline.Min.X, 4000, 4300);   // 0.05 degree of longitude at 42.35 N
            Assert.InRange(outline.Max.Y - outline.Min.Y, 3300, 3400);   // 0.03 degree of latitude
            var corner = (Point3d)c["PP"].Out("Out").Single();
            Assert.InRange(corner.DistanceTo(outline.Min), 0, 150);
            var mesh = (Mesh)c["X"].Out("3D Mesh").Single();
            Assert.Equal(10, mesh.GetBoundingBox(true).Max.Z - mesh.GetBoundingBox(true).Min.Z, 6);
            Assert.Equal(Path.Combine(dir, "data", "x.osm"), c["R"].Out("Directory/File Path").Single());
        }

        // Prisarix Gradient reversed swaps its end colours; Map Settings keeps what it is given.
        [Fact]
        public void GradientAndMapSettingsCarryWhatTheyAreGiven()
        {
            var c = Definition.Run(@"
place GR = Prisarix Gradient
place RG = Prisarix Gradient
set RG.Reverse = true
place MS = Map Settings
wire RG.Gradient -> MS.Gradient
set MS.Max = 40
set MS.Min = 10
set MS.Legend Title = Trips");

            var plain = (GH_Gradient)c["GR"].Out("Gradient").Single();
            var reversed = (GH_Gradient)c["RG"].Out("Gradient").Single();
            Assert.Equal(plain.ColourAt(0).ToArgb(), reversed.ColourAt(1).ToArgb());
            Assert.NotEqual(plain.ColourAt(0).ToArgb(), plain.ColourAt(1).ToArgb());
            var settings = (MapVisualizationSettings)c["MS"].Out("Map Settings").Single();
            Assert.Equal(40, settings.MaxValue);
            Assert.Equal(10, settings.MinValue);
            Assert.Equal("Trips", settings.LegendTitle);
            Assert.Equal(reversed.ColourAt(0).ToArgb(), settings.Gradient.ColourAt(0).ToArgb());
        }
    }
}
