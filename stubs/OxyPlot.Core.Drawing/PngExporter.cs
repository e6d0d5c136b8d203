// Stands in for OxyPlot's System.Drawing exporter (OxyPlot.Core.Drawing.PngExporter): renders a
// plot model into a System.Drawing bitmap, which can be saved as PNG.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using OxyPlot;

namespace OxyPlot.Core.Drawing
{
    public class PngExporter
    {
        public int Width { get; set; } = 700;
        public int Height { get; set; } = 400;
        /// <summary>Dots per inch; 96 draws at one pixel per device-independent unit.</summary>
        public double Resolution { get; set; } = 96;

        public Bitmap ExportToBitmap(IPlotModel model)
        {
            var bitmap = new Bitmap(Width, Height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                double scale = Resolution / 96;
                g.ScaleTransform((float)scale, (float)scale);
                var background = model.Background.IsVisible() ? model.Background : OxyColors.White;
                g.Clear(ToColor(background));
                model.Update(true);
                model.Render(new GraphicsRenderContext(g), new OxyRect(0, 0, Width / scale, Height / scale));
            }
            bitmap.SetResolution((float)Resolution, (float)Resolution);
            return bitmap;
        }

        internal static Color ToColor(OxyColor c) => Color.FromArgb(c.A, c.R, c.G, c.B);
    }

    internal class GraphicsRenderContext : RenderContextBase
    {
        private readonly Graphics g;
        private readonly Stack<GraphicsState> clips = new Stack<GraphicsState>();

        public GraphicsRenderContext(Graphics g)
        {
            this.g = g;
            RendersToScreen = false;
        }

        private static PointF[] ToPoints(IList<ScreenPoint> points) => points.Select(p => new PointF((float)p.X, (float)p.Y)).ToArray();

        private static Pen ToPen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            var pen = new Pen(PngExporter.ToColor(stroke), (float)thickness);
            if (dashArray != null && dashArray.Length > 1) pen.DashPattern = dashArray.Select(d => (float)Math.Max(d, 0.1)).ToArray();
            pen.LineJoin = lineJoin == LineJoin.Round ? System.Drawing.Drawing2D.LineJoin.Round
                : lineJoin == LineJoin.Bevel ? System.Drawing.Drawing2D.LineJoin.Bevel : System.Drawing.Drawing2D.LineJoin.Miter;
            return pen;
        }

        /// <summary>
        /// edgeRenderingMode is ignored here, and also in DrawPolygon and DrawEllipse, so every
        /// shape keeps the anti-aliasing set in ExportToBitmap. OxyPlot's own render context picks
        /// a smoothing mode for each shape from this argument.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count < 2 || !stroke.IsVisible() || thickness <= 0) return;
            using (var pen = ToPen(stroke, thickness, dashArray, lineJoin)) g.DrawLines(pen, ToPoints(points));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count < 2) return;
            var pts = ToPoints(points);
            if (fill.IsVisible())
                using (var brush = new SolidBrush(PngExporter.ToColor(fill))) g.FillPolygon(brush, pts);
            if (stroke.IsVisible() && thickness > 0)
                using (var pen = ToPen(stroke, thickness, dashArray, lineJoin)) g.DrawPolygon(pen, pts);
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode)
        {
            var r = new RectangleF((float)rect.Left, (float)rect.Top, (float)rect.Width, (float)rect.Height);
            if (fill.IsVisible())
                using (var brush = new SolidBrush(PngExporter.ToColor(fill))) g.FillEllipse(brush, r);
            if (stroke.IsVisible() && thickness > 0)
                using (var pen = new Pen(PngExporter.ToColor(stroke), (float)thickness)) g.DrawEllipse(pen, r);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible()) return;
            using (var font = CreateFont(fontFamily, fontSize, fontWeight))
            using (var brush = new SolidBrush(PngExporter.ToColor(fill)))
            {
                var size = g.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
                if (maxSize.HasValue)
                    size = new SizeF((float)Math.Min(size.Width, maxSize.Value.Width), (float)Math.Min(size.Height, maxSize.Value.Height));
                float dx = halign == HorizontalAlignment.Center ? -size.Width / 2 : halign == HorizontalAlignment.Right ? -size.Width : 0;
                float dy = valign == VerticalAlignment.Middle ? -size.Height / 2 : valign == VerticalAlignment.Bottom ? -size.Height : 0;
                var state = g.Save();
                g.TranslateTransform((float)p.X, (float)p.Y);
                if (Math.Abs(rotation) > double.Epsilon) g.RotateTransform((float)rotation);
                g.DrawString(text, font, brush, new RectangleF(dx, dy, size.Width + 1, size.Height + 1), StringFormat.GenericTypographic);
                g.Restore(state);
            }
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text)) return OxySize.Empty;
            using (var font = CreateFont(fontFamily, fontSize, fontWeight))
            {
                var size = g.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
                return new OxySize(size.Width, size.Height);
            }
        }

        public override void PushClip(OxyRect clippingRectangle)
        {
            clips.Push(g.Save());
            g.SetClip(new RectangleF((float)clippingRectangle.Left, (float)clippingRectangle.Top, (float)clippingRectangle.Width, (float)clippingRectangle.Height), CombineMode.Intersect);
        }

        public override int ClipCount => clips.Count;

        public override void PopClip()
        {
            if (clips.Count > 0) g.Restore(clips.Pop());
        }

        private static Font CreateFont(string fontFamily, double fontSize, double fontWeight)
        {
            var style = fontWeight >= 700 ? FontStyle.Bold : FontStyle.Regular;
            // Sizes are in device-independent units, as GraphicsUnit.Pixel draws them.
            float size = (float)(fontSize > 0 ? fontSize : 12);
            try { return new Font(string.IsNullOrEmpty(fontFamily) ? FontFamily.GenericSansSerif.Name : fontFamily, size, style, GraphicsUnit.Pixel); }
            catch (ArgumentException) { return new Font(FontFamily.GenericSansSerif, size, style, GraphicsUnit.Pixel); }
        }
    }
}
