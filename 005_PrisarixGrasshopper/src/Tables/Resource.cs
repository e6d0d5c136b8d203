using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Icons of the save, select and OSM import components.
    /// Each reads the PNG embedded under its own name.
    /// </summary>
    internal static class Resource
    {
        internal static Bitmap osmimport => Resources.GetEmbeddedResourceBitmap("osmimport.png");
        internal static Bitmap SelectBlock => Resources.GetEmbeddedResourceBitmap("SelectBlock.png");
        internal static Bitmap ImportTravelFlow => Resources.GetEmbeddedResourceBitmap("ImportTravelFlow.png");
        internal static Bitmap ImportTransitNetwork => Resources.GetEmbeddedResourceBitmap("ImportTransitNetwork.png");
        internal static Bitmap ImportStreetNetwork => Resources.GetEmbeddedResourceBitmap("ImportStreetNetwork.png");
    }
}
