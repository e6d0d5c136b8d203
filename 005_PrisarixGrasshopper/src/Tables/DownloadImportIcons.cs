using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Icons of the older download and edit components.
    /// Each reads the PNG embedded under its own name.
    /// </summary>
    internal static class DownloadImportIcons
    {
        internal static Bitmap DownloadTerrain => Resources.GetEmbeddedResourceBitmap("DownloadTerrain.png");
        internal static Bitmap DownloadOsm => Resources.GetEmbeddedResourceBitmap("DownloadOsm.png");
        internal static Bitmap DownloadBlock => Resources.GetEmbeddedResourceBitmap("DownloadBlock.png");
        internal static Bitmap ChangeCheckPts => Resources.GetEmbeddedResourceBitmap("ChangeCheckPts.png");
    }
}
