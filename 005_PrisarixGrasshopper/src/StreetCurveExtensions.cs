using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    public static class StreetCurveExtensions
    {
        /// <summary>
        /// Street metadata for a curve that has none: an unclassified street open to walking,
        /// cycling and driving, as StreetMetadataComponent writes it with every toggle on.
        /// </summary>
        public static Metadata AsStreet(this Curve curve)
        {
            var metadata = new Metadata();
            metadata[Key.META_KEY_HIGHWAY] = "unclassified";
            metadata[Key.META_KEY_FOOT] = Key.META_DEFAULT_VALUE;
            metadata[Key.META_KEY_BICYCLE] = Key.META_DEFAULT_VALUE;
            metadata[Key.META_KEY_VEHICLE] = Key.META_DEFAULT_VALUE;
            return metadata;
        }
    }
}
