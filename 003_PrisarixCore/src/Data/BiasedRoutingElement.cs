namespace Prisarix.Core.Data
{
    /// <summary>
    /// One routing bias at a point: the perceived distance (+/- metres) it adds to the street
    /// segment it lies on, for one mode (index into Key.ModeOptions).
    /// </summary>
    public class BiasedRoutingElement
    {
        /// <summary>
        /// X is longitude and Y is latitude.
        /// </summary>
        public Point3f PtLonLat { get; set; }
        public double EquivalentDistanceChange { get; set; }
        public int ModeIndex { get; set; }

        public BiasedRoutingElement(Point3f ptLonLat, double equivalentDistanceChange, int modeIndex)
        {
            PtLonLat = ptLonLat;
            EquivalentDistanceChange = equivalentDistanceChange;
            ModeIndex = modeIndex;
        }
    }
}
