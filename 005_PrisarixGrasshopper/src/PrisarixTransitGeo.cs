using static Prisarix.Core.Data.Key;

using Rhino;
using Rhino.Geometry;
using System.Drawing;
using Point = Rhino.Geometry.Point;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Holds either a polyline or a point stop, tagged with its transit mode.
    /// </summary>
    public class PrisarixTransitGeo
    {
        public PolylineCurve Curve { get; set; }

        public Point Pt { get; set; } = null;

        public PrisarixTransitMode TransitMode { get; set; }

        public PrisarixTransitGeo(PolylineCurve plc, PrisarixTransitMode transitMode)
        {
            Curve = plc;
            TransitMode = transitMode;
        }
        public PrisarixTransitGeo(Point pt, PrisarixTransitMode transitMode)
        {
            Pt = pt;
            TransitMode = transitMode;
        }

        /// <summary>
        /// True only for a point with no curve; anything else is treated as a curve by callers.
        /// </summary>
        public bool IsPoint => Pt != null && Curve == null;

        /// <summary>
        /// Bake and preview colour per mode; unknown modes fall back to the Metro colour.
        /// </summary>
        public Color GetTransitModeColor()
        {
            switch (TransitMode)
            {
                case PrisarixTransitMode.Metro:
                    return Color.Magenta;
                case PrisarixTransitMode.MetroLigero:
                    return Color.Pink;
                case PrisarixTransitMode.Tranvia:
                    return Color.Orange;
                case PrisarixTransitMode.Cercanias:
                    return Color.Yellow;
                case PrisarixTransitMode.RAM:
                    return Color.LightPink;
                default:
                    return Color.Magenta;
            }
        }

        /// <summary>
        /// Line width in pixels; only MetroLigero differs, at 3, and every other mode, including
        /// unknown, gets 2.
        /// </summary>
        public int GetTransitModeLineWeightPixel()
        {
            switch (TransitMode)
            {
                case PrisarixTransitMode.Metro:
                    return 2;
                case PrisarixTransitMode.MetroLigero:
                    return 3;
                case PrisarixTransitMode.Tranvia:
                    return 2;
                case PrisarixTransitMode.Cercanias:
                    return 2;
                case PrisarixTransitMode.RAM:
                    return 2;
                default:
                    return 2;
            }
        }
    }
}
