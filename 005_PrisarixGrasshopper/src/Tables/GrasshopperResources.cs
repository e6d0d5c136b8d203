using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Icons of the load and intersect components.
    /// Each reads the PNG embedded under its own name.
    /// </summary>
    internal static class GrasshopperResources
    {
        internal static Bitmap Ltr => Resources.GetEmbeddedResourceBitmap("Ltr.png");
        internal static Bitmap Lst => Resources.GetEmbeddedResourceBitmap("Lst.png");
        internal static Bitmap Ls2paste => Resources.GetEmbeddedResourceBitmap("Ls2paste.png");
        internal static Bitmap Lpt => Resources.GetEmbeddedResourceBitmap("Lpt.png");
        internal static Bitmap IntCurves => Resources.GetEmbeddedResourceBitmap("IntCurves.png");
    }
}
