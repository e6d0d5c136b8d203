using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    public static partial class PathExtensions
    {
        /// <summary>
        /// One coloured preview line with its label: the trip volume components draw each as a
        /// wire of the given weight and write the text at its midpoint. The streets component
        /// fills the first set of fields, the transit component the second.
        /// </summary>
        public class cm
        {
            public GH_Curve polylineCurve;
            public DisplayMaterial previewMaterial;
            public Color dColor;
            public double lineStrength;
            public GH_Material wireMaterial;
            public string normalUnitizedVolumeText;
            public Point3d midpoint;

            public GH_Curve lineString;
            public DisplayMaterial materialRhino;
            public Color materialColor;
            public double lineWith;
            public GH_Material material;
            public string onMapText;
            public Point3d anchorPoint;
        }
    }
}
