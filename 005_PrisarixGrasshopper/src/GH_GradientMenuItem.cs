using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Gradient;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// A gradient preset in GH_GradientControl's menu, drawn as its colour band. A click with Ctrl
    /// held asks to delete the preset instead of applying it.
    /// </summary>
    public class GH_GradientMenuItem : ToolStripMenuItem
    {
        public GH_Gradient Gradient;

        /// <summary>
        /// Position of the preset in the list it was loaded from.
        /// </summary>
        public int Index;

        public bool DeleteRequested => (Control.ModifierKeys & Keys.Control) == Keys.Control;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Gradient == null) return;
            var band = new Rectangle(2, 2, Width - 4, Height - 4);
            for (int x = 0; x < band.Width; x++)
            {
                using var pen = new Pen(Gradient.ColourAt(band.Width > 1 ? x / (double)(band.Width - 1) : 0));
                e.Graphics.DrawLine(pen, band.X + x, band.Top, band.X + x, band.Bottom);
            }
        }
    }
}
