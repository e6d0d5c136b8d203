// Stands in for RhinoCommon (the host CAD system's SDK): text entities and Bezier curves. Bezier
// curves are evaluated for real (sampled into a polyline); text has no font outlines here, so
// text turns into the outline of its estimated box.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    [Flags]
    public enum TextJustification { None = 0, Left = 1, Center = 2, Right = 4, Bottom = 0x10000, Middle = 0x20000, Top = 0x40000 }

    public class TextEntity
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public string Text { get; set; }
        public TextJustification Justification { get; set; }
        public int FontIndex { get; set; }

        /// <summary>Glyph outlines are not modelled: returns the closed outline of the text box
        /// (about 0.6 of the text height per character wide, one text height tall), placed on the
        /// plane according to the justification.</summary>
        public Curve[] CreateCurves(DimensionStyle dimStyle, bool allowOpenCurves, double smallCapsScale, double spacing)
        {
            if (string.IsNullOrEmpty(Text)) return new Curve[0];
            var h = dimStyle?.TextHeight ?? 1.0;
            var w = h * 0.6 * Text.Length;
            double x0 = (Justification & TextJustification.Right) != 0 ? -w : (Justification & TextJustification.Center) != 0 ? -w / 2 : 0;
            double y0 = (Justification & TextJustification.Top) != 0 ? -h : (Justification & TextJustification.Middle) != 0 ? -h / 2 : 0;
            var box = new Rectangle3d(Plane, new Interval(x0, x0 + w), new Interval(y0, y0 + h));
            return new Curve[] { box.ToNurbsCurve() };
        }
    }

    /// <summary>A Bezier curve from its control points, evaluated by de Casteljau.</summary>
    public class BezierCurve
    {
        readonly List<Point3d> m_cv;
        public BezierCurve(IEnumerable<Point3d> controlPoints) { m_cv = controlPoints.ToList(); }
        public Point3d PointAt(double t)
        {
            var p = m_cv.ToArray();
            for (int k = p.Length - 1; k > 0; k--)
                for (int i = 0; i < k; i++) p[i] = p[i] + (p[i + 1] - p[i]) * t;
            return p.Length > 0 ? p[0] : Point3d.Unset;
        }
        /// <summary>The curve sampled at 64 spans (held as a polyline, like every curve here).</summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Enumerable.Range(0, 65).Select(i => PointAt(i / 64.0)));
    }
}
