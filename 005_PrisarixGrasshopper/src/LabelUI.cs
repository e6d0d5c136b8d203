/*
 * Extension methods store text labels on a GH_BeautifulComponent, and Render draws them as a dark
 * strip just below a component's bounds. Render scales a font from the standard one and shrinks it
 * further when the longest label is wider than the bounds allow. It then draws each label centred,
 * one per HeightPerLine step.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Undo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Prisarix.Grasshopper
{
    public static class LabelUI
    {
        public static void SetLabel(this GH_BeautifulComponent component, string label)
        {
            // Replaces any existing labels with just this one.
            component.Labels = new string[] { label };
        }

        public static void SetLabels(this GH_BeautifulComponent component, IEnumerable<string> labels)
        {
            component.Labels = labels.ToArray();
        }

        /// <summary>
        /// Vertical step between labels and the strip height added per label.
        /// </summary>
        public static int HeightPerLine = 15;
        public static Color BackgroundColor = Color.FromArgb(GH_Canvas.ZoomFadeLow, 35, 35, 35);
        public static Color TextColor = Color.FromArgb(GH_Canvas.ZoomFadeLow, 248, 248, 248);

        public static void Render(GH_ComponentUIAttributes attributes, Graphics graphics)
        {
            var bounds = attributes.Bounds;
            var labels = attributes.Component.Labels;

            // Scale is 116 over the standard font height, rounded to a whole number; a height of 8
            // gives 14.5, which decimal rounding to even makes 14.
            float proportion = (float)Math.Round(116m / (decimal)GH_FontServer.Standard.Height);
            var font2 = GH_FontServer.NewFont(GH_FontServer.Standard, proportion);

            // Longest by character count, not by drawn width, so it only approximates the widest
            // label.
            var longest_string = labels.OrderByDescending(l => l.Length).First();
            var width = GH_FontServer.StringWidth(longest_string, font2);

            int max_block_width = (int)bounds.Width - 6;
            if (max_block_width < width)
            {
                // if possible then make the font smaller to fit
                font2 = GH_FontServer.NewFont(GH_FontServer.Standard, proportion * max_block_width / width);
                width = GH_FontServer.StringWidth(longest_string, font2);
            }
            // The strip is never narrower than the measured text plus 4.
            max_block_width = Math.Max(width + 4, max_block_width);  // at least as large as then text

            var count = labels.Length;
            var height = HeightPerLine * count;

            var lowerPoint = bounds.Bottom;

            // Strip is centred on the bounds horizontally and starts at their bottom edge, 15 px
            // per label tall.
            var area = new Rectangle((int)(bounds.X + bounds.Width / 2 - max_block_width / 2), (int)lowerPoint, max_block_width, height);

            var backgroundBrush = new SolidBrush(BackgroundColor);
            var foregroundBrush = new SolidBrush(TextColor);

            graphics.FillRectangle(backgroundBrush, area);
            for (int i = 0; i < labels.Length; i++)
            {
                var message = labels[i];
                var message_width = GH_FontServer.StringWidth(message, font2);
                graphics.DrawString(message, font2, foregroundBrush, new PointF(bounds.Left + bounds.Width / 2 - message_width / 2, lowerPoint + HeightPerLine * i));
            }
            // Brushes and font are created per call and disposed here after drawing.
            backgroundBrush.Dispose();
            foregroundBrush.Dispose();
            font2.Dispose();
        }
    }
}
