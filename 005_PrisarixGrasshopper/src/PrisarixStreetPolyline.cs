using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class PrisarixStreetPolyline
    {
        public Rhino.Geometry.PolylineCurve Curve { get; set; }

        public Prisarix.Core.Data.Key.PrisarixStreetLevel StreetLevel { get; set; }

        public PrisarixStreetPolyline(Rhino.Geometry.PolylineCurve plc, Key.PrisarixStreetLevel level)
        {
            Curve = plc;
            StreetLevel = level;
        }
        /// <summary>
        /// Primary and Express share black, and Other matches the default, so any
        /// unlisted level draws light grey.
        /// </summary>
        public System.Drawing.Color GetStreetLevelColor()
        {
            switch (this.StreetLevel)
            {
                case (Key.PrisarixStreetLevel.Primary):
                    return System.Drawing.Color.Black;
                case (Key.PrisarixStreetLevel.Express):
                    return System.Drawing.Color.Black;
                case (Key.PrisarixStreetLevel.Secondary):
                    return System.Drawing.Color.DarkGray;
                case (Key.PrisarixStreetLevel.Local):
                    return System.Drawing.Color.Gray;
                case (Key.PrisarixStreetLevel.Other):
                    return System.Drawing.Color.LightGray;
                default:
                    return System.Drawing.Color.LightGray;
            }
        }


        /// <summary>
        /// Only Primary streets get a 2-pixel line; every other level, including unknown values,
        /// gets 1 pixel.
        /// </summary>
        public int GetStreetLevelLineWeightPixel()
        {
            switch (StreetLevel)
            {
                case Key.PrisarixStreetLevel.Primary:
                    return 2;
                default:
                    return 1;
            }
        }

    }
}
