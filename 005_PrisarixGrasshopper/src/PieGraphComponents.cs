/*
 * Supplies default pie chart data and a custom canvas look for GraphPlotterComponent that adds a
 * plot area between the input and output parameter columns. Layout reads the owner's Bitmap,
 * LabelXSpace and LabelYSpace, grows the component box to hold them and places the parameters on
 * either side. PlotterRegion returns the rectangle that Layout reserved. Render draws that
 * rectangle as a capsule on the objects channel and fills it with the bitmap, or with a grey
 * placeholder and message when no bitmap is set.
 */
using System;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using OxyPlot;
using Grasshopper;
using Point = System.Drawing.Point;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Default chart contents: four values with four labels and four colours.
    /// </summary>
    public class PieGraphData
    {
        public string title { get; set; } = "Graph";
        public double[] data { get; set; } = new double[] { 20, 30, 50, 40 };
        public string[] labels { get; set; } = new string[] { "Label 1", "Label 2", "Label 3", "Label 4" };

        public OxyColor[] colors { get; set; } = new OxyColor[]
  {
                    OxyColor.FromArgb(255, 234, 38, 0),   // Naranja
                    OxyColor.FromArgb(180, 234, 38, 0),   // Naranja transparente
                    OxyColor.FromArgb(255, 69, 90, 100),  // Gris oscuro
                    OxyColor.FromArgb(255, 255, 243, 224) // arena clara
  };
    }

    /// <summary>
    /// Draws GraphPlotterComponent with a plot area whose size comes from the component.
    /// </summary>
    public class ResultsPlotterAttributes : GH_ComponentAttributes
    {
        private Bitmap bitmap;
        private Graphics graphics;
        private GraphPlotterComponent comp;
        /// <summary>
        /// Gap in pixels between the box edge, the parameter columns and the plot area.
        /// </summary>
        private float padding = 3f;
        /// <summary>
        /// Width and height of the plot area, set in Layout and read by PlotterRegion and
        /// RenderWhenNull.
        /// </summary>
        private float bitmapoffsetX = 1f;
        float bitmapoffsetY = 1f;

        /// <summary>
        /// Initializes a new instance of the ResultsPlotterAttributes class.
        /// </summary>
        /// <param name="owner"></param>
        public ResultsPlotterAttributes(GraphPlotterComponent owner)
          : base(owner)
        {
            // The bitmap is read again on every Layout, so Render shows the one seen at the last
            // layout.
            bitmap = owner.Bitmap;
            comp = (GraphPlotterComponent)Owner;
        }

        // Change the layout of the Attibutes box
        protected override void Layout()
        {
            // Create base layout
            base.Layout();

            // Update Bitmap
            bitmap = comp.Bitmap;
            // LabelYSpace sets the plot height and LabelXSpace sets its width.
            bitmapoffsetY = comp.LabelYSpace;
            bitmapoffsetX = comp.LabelXSpace;

            // Modify the size of the Attributes box
            float onlyTextHeight = m_innerBounds.Height + padding;
            float onlyTextWidth = m_innerBounds.Width + padding;

            // Keep at least the size needed by the parameter text
            if (bitmapoffsetY < onlyTextHeight) { bitmapoffsetY = onlyTextHeight; }
            // The plot area is never smaller than the default parameter area plus padding.
            if (bitmapoffsetX < onlyTextWidth) { bitmapoffsetX = onlyTextWidth; }

            // Modify the size of the Attributes box
            RectangleF bounds = Bounds;
            bounds.Height = bitmapoffsetY + 2 * padding;
            // Example: plot width 200, InputWidth 40 and OutputWidth 30 give a box width of 200 +
            // 40 + 6 + 30 = 276.
            bounds.Width = bitmapoffsetX + comp.Params.InputWidth + 2 * padding + comp.Params.OutputWidth;
            Bounds = bounds;

            // Update the parameters
            m_innerBounds.Y += padding;
            LayoutInputParams(Owner, m_innerBounds);

            // Moves the inner rectangle to the right so the outputs sit against the right edge,
            // past the plot area.
            m_innerBounds.X = Bounds.Right - padding - comp.Params.OutputWidth - m_innerBounds.Width;
            LayoutOutputParams(Owner, m_innerBounds);
        }

        /// <summary>
        /// Dimension of the Plotter zone
        /// </summary>
        public RectangleF PlotterRegion()
        {
            // Starts just after the input column, which is the gap that Layout reserved.
            float pltRegX = Bounds.Left + padding + comp.Params.InputWidth;
            float pltRegY = Bounds.Top + padding;
            PointF pltRegPt = new PointF(pltRegX, pltRegY);
            SizeF pltRegSz = new SizeF(bitmapoffsetX, bitmapoffsetY);

            RectangleF pltReg = new RectangleF(pltRegPt, pltRegSz);

            return pltReg;
        }

        // Render the attributes to the plotter
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            this.graphics = graphics;

            base.Render(canvas, graphics, channel);

            // Drawn on the objects channel after base.Render, so the plot rectangle is painted
            // after the base component capsule.
            if (channel == GH_CanvasChannel.Objects)
            {
                RectangleF pltReg = PlotterRegion();

                // Create outer rectangle
                var palette = Owner.Hidden ? GH_Palette.Hidden : GH_Palette.Normal;
                // Later checks win: Locked overrides Warning or Error, which override Hidden or
                // Normal.
                if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
                {
                    palette = GH_Palette.Error;
                }
                if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
                {
                    palette = GH_Palette.Warning;
                }
                if (Owner.Locked)
                {
                    palette = GH_Palette.Locked;
                }
                GH_Capsule.CreateCapsule(pltReg, palette, 0, 0).Render(graphics, Selected, Owner.Locked, false);

                // Create inner rectangle
                float x2 = pltReg.X + 2;
                // Insets 2 pixels on each side so the capsule outline stays visible around the
                // white fill.
                float y2 = pltReg.Y + 2;
                float width2 = pltReg.Width - 4;
                float height2 = pltReg.Height - 4;
                pltReg = new RectangleF(x2, y2, width2, height2);
                graphics.FillRectangle(Brushes.White, pltReg);

                // Override inner rectangle, it doesn't work well otherwise
                float x3 = pltReg.X;
                float y3 = pltReg.Y;
                float width3 = pltReg.Width;
                float height3 = pltReg.Height;
                RectangleF pltReg3 = new RectangleF(x3, y3, width3, height3);

                // Render the given bitmap
                if (bitmap is null)
                {
                    // Passes the inset rectangle, so the placeholder covers the same area a bitmap
                    // would.
                    RenderWhenNull(pltReg3);
                }
                else
                {
                    this.graphics.DrawImage(bitmap, pltReg3);
                }
            }
        }

        /// <summary>
        /// Draws through the Graphics stored by Render, so it must only be called from Render.
        /// </summary>
        private void RenderWhenNull(RectangleF pltReg)
        {
            // Restart the bitmap
            bitmap = null;

            Owner.Message = null;

            // A white bitmap of the plot size, drawn stretched over the grey fill.
            Bitmap bmp = new Bitmap((int)bitmapoffsetX, (int)bitmapoffsetY);
            using (var grph = Graphics.FromImage(bmp))
            {
                Rectangle ee = new Rectangle(0, 0, (int)bitmapoffsetX, (int)bitmapoffsetY);
                grph.FillRectangle(Brushes.White, ee);
            }

            Pen graypen = new Pen(Color.Gray, 3);
            var brush = new SolidBrush(Color.Gray);
            var masterFont = GH_FontServer.Standard;
            // Example: a standard font height of 12 gives a size of 120 / 12 = 10.
            var smallFont = GH_FontServer.NewFont(masterFont, (float)Math.Round(120m / masterFont.Height));
            var stringFormat = new StringFormat();
            this.graphics.FillRectangle(brush, Rectangle.Round(pltReg));
            this.graphics.DrawImage(bmp, new RectangleF(pltReg.X, pltReg.Y, pltReg.Width, pltReg.Height));
            // The message starts 12 pixels from the left and 20 pixels above the bottom of the
            // plot area.
            this.graphics.DrawString("Conectar el componente Graphplotter", smallFont, Brushes.Black, new Point((int)pltReg.X + 12, (int)pltReg.Y + (int)pltReg.Height - 20), stringFormat);
            brush.Dispose();
            stringFormat.Dispose();
        }
    }
}
