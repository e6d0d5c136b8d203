/*
 * Eto drawable that paints a translucent background over its whole size. It then paints an opaque
 * fill from the left edge whose width tracks Progress.
 */
using Eto.Forms;
using Eto.Drawing;

namespace Prisarix.Grasshopper;

// Progress bar widget, with progress a fraction between 
// 0 and 1. 
public class ProgressBar : Drawable
{
    public float Progress;
    /// <summary>
    /// The alpha of 50 keeps the background translucent, unlike the fully opaque fill.
    /// </summary>
    Color backColor = Color.FromArgb(212, 237, 252, 50);
    Color fillColor = Color.FromArgb(53, 120, 246, 255);

    public ProgressBar()
    {
        Height = 20;
        Width = 100;
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        var bounds = new RectangleF(this.Size);
        e.Graphics.FillRectangle(new SolidBrush(backColor), bounds);
        // Values above 1 are clamped so the fill never overflows, and zero or negative values draw
        // only the background. For example, 0.25 on the default 100-wide bar fills 25 pixels.
        var relWidth = Progress > 1 ? 1 : Progress;
        if (relWidth > 0)
        {
            var barSize = new SizeF(relWidth * bounds.Width, bounds.Height);
            // Only the size changes, so the fill stays anchored at the top-left corner.
            bounds.Size = barSize;
            e.Graphics.FillRectangle(new SolidBrush(fillColor), bounds);
        }
    }
}
