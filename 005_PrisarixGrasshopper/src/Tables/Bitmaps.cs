using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Icons of the save blocks and Sankey diagram components.
    /// Each reads the PNG embedded under its own name.
    /// </summary>
    internal static class Bitmaps
    {
        internal static Bitmap Save => Resources.GetEmbeddedResourceBitmap("Save.png");
        internal static Bitmap Network => Resources.GetEmbeddedResourceBitmap("Network.png");
    }
}
