using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Icons of the block metadata, street selection and simulation components.
    /// Each reads the PNG embedded under its own name.
    /// </summary>
    internal static class PrisarixIcons
    {
        internal static Bitmap BlcokMetadata => Resources.GetEmbeddedResourceBitmap("BlcokMetadata.png");
        internal static Bitmap MeasureStation => Resources.GetEmbeddedResourceBitmap("MeasureStation.png");
        internal static Bitmap Icon_RunSimulation => Resources.GetEmbeddedResourceBitmap("Icon_RunSimulation.png");
    }
}
