using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Preview items the map components collect while solving and draw in DrawViewportWires and
    /// DrawViewportMeshes; like PrisarixCustomPreviewItem (and cm), each holds the geometry, its
    /// shading and wire colour, line weight and a label with its anchor point, under the names each
    /// caller uses.
    /// </summary>
    public static partial class PathExtensions
    {
        /// <summary>
        /// A shaded block mesh with its trip count label (TripVolumeFromBlocks).
        /// </summary>
        public struct RenderData
        {
            public GH_Mesh Mesh;
            public DisplayMaterial displayMaterial;
            public Color colorVersion;
            public GH_Material materialVersion;
            public string TripText;
            public Point3d TripTextPoint;
        }

        /// <summary>
        /// A curve or mesh with its value label (CompareComponent).
        /// </summary>
        public struct PreviewGeometry
        {
            public IGH_PreviewData Geometry;
            public DisplayMaterial DisplayMaterial;
            public Color DrawColour;
            public double LineWeight;
            public GH_Material GH_Material;
            public string Label;
            public Point3d Position;
        }
    }

    /// <summary>
    /// A shaded block mesh with its value label (TripVolumeToBlocks_Trips).
    /// </summary>
    public struct ChartMesh
    {
        public GH_Mesh Mesh;
        public DisplayMaterial Material;
        public Color Color;
        public GH_Material GH_Mat;
        public string Text;
        public Point3d Center;
    }
}
