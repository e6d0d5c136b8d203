/*
 * Small drawing helpers that give the centre of a rectangle and the three corners of a triangle.
 */
using System.Drawing;

namespace Prisarix.Grasshopper
{
    public static class Draw
    {
        public static PointF GetCenter(this RectangleF region)
        {
            return new PointF((float)(region.Left + region.Width / 2.0), (float)(region.Top + region.Height / 2.0));
        }

        /// <summary>
        /// The flat edge of the given width sits 0.4 times the height above center and the apex 0.6
        /// times below. For example, height 10 puts the edge 4 up and the apex 6 down, which points
        /// downward in screen coordinates.
        /// </summary>
        public static PointF[] Triangle(PointF center, float width, float height)
        {
            var r = width / 2;
            var c = height * 0.4f;
            var d = height * 0.6f;

            return new PointF[]
            {
            new PointF(center.X - r, center.Y - c),
            new PointF(center.X + r, center.Y - c),
            new PointF(center.X, center.Y + d)
            };
        }
    }
}
