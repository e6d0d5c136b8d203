using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Icons of the older OSM import and block components.
    /// Each reads the PNG embedded under its own name.
    /// </summary>
    internal static class PrisarixIcon
    {
        internal static Bitmap ST_Import => Resources.GetEmbeddedResourceBitmap("ST_Import.png");
        internal static Bitmap PT_Import => Resources.GetEmbeddedResourceBitmap("PT_Import.png");
        internal static Bitmap OSM_Import => Resources.GetEmbeddedResourceBitmap("OSM_Import.png");
        internal static Bitmap Inspect_BlockRel => Resources.GetEmbeddedResourceBitmap("Inspect_BlockRel.png");
        internal static Bitmap IconImportBlocks => Resources.GetEmbeddedResourceBitmap("IconImportBlocks.png");
    }
}
