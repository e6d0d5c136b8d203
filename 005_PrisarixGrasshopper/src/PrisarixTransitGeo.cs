/*
 * Holds one transit element, either a polyline curve or a point, together with its transit mode,
 * and maps that mode to a display colour and a line width. Each constructor sets one geometry and
 * leaves the other null, and IsPoint relies on this.
 */
using static Prisarix.Core.Data.Key;

using Rhino;
using Rhino.Geometry;
using System.Drawing;
using Point = Rhino.Geometry.Point;

namespace Prisarix.Grasshopper
{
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
        /// True only when a point is set and no curve is. An item built from the point constructor
        /// with a non-null point gives true. One built from the curve constructor gives false, and
        /// so does one with neither set.
        /// </summary>
        public bool IsPoint => Pt != null && Curve == null;

        /// <summary>
        /// Bake and preview colour per mode; unknown modes fall back to the Rail colour.
        /// </summary>
        public Color GetTransitModeColor()
        {
            switch (TransitMode)
            {
                case PrisarixTransitMode.Rail:
                    return Color.Magenta;
                case PrisarixTransitMode.Aerial:
                    return Color.Pink;
                case PrisarixTransitMode.Other:
                    return Color.Orange;
                case PrisarixTransitMode.Water:
                    return Color.Yellow;
                case PrisarixTransitMode.Road:
                    return Color.LightPink;
                default:
                    return Color.Magenta;
            }
        }

        /// <summary>
        /// Line width in pixels; only Aerial differs, at 3, and every other mode, including
        /// unknown, gets 2.
        /// </summary>
        public int GetTransitModeLineWeightPixel()
        {
            switch (TransitMode)
            {
                case PrisarixTransitMode.Rail:
                    return 2;
                case PrisarixTransitMode.Aerial:
                    return 3;
                case PrisarixTransitMode.Other:
                    return 2;
                case PrisarixTransitMode.Water:
                    return 2;
                case PrisarixTransitMode.Road:
                    return 2;
                default:
                    return 2;
            }
        }
    }
}
