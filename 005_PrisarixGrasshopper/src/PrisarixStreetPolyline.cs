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
        /// PRIMARY and UNCLASSIFIED share black, and RESIDENTIAL matches the default, so any
        /// unlisted level draws light grey.
        /// </summary>
        public System.Drawing.Color GetStreetLevelColor()
        {
            switch (this.StreetLevel)
            {
                case (Key.PrisarixStreetLevel.PRIMARY):
                    return System.Drawing.Color.Black;
                case (Key.PrisarixStreetLevel.UNCLASSIFIED):
                    return System.Drawing.Color.Black;
                case (Key.PrisarixStreetLevel.SECONDARY):
                    return System.Drawing.Color.DarkGray;
                case (Key.PrisarixStreetLevel.TERTIARY):
                    return System.Drawing.Color.Gray;
                case (Key.PrisarixStreetLevel.RESIDENTIAL):
                    return System.Drawing.Color.LightGray;
                default:
                    return System.Drawing.Color.LightGray;
            }
        }


        /// <summary>
        /// Only PRIMARY streets get a 2-pixel line; every other level, including unknown values,
        /// gets 1 pixel.
        /// </summary>
        public int GetStreetLevelLineWeightPixel()
        {
            switch (StreetLevel)
            {
                case Key.PrisarixStreetLevel.PRIMARY:
                    return 2;
                default:
                    return 1;
            }
        }

    }
}
