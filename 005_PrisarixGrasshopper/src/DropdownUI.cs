using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace Prisarix.Grasshopper;

/// <summary>
/// Draws a dropdown input's marker and opens its item menu on a click.
/// </summary>
public static class DropdownUI
{
    static int DropdownButtonRadius = 2;

    public static void Render(GH_ComponentUIAttributes attributes, Graphics graphics, RectangleF bounds, GH_DropdownParam dropdownParam)
    {
        var capsule = GH_Capsule.CreateCapsule(bounds, GH_Palette.Black, DropdownButtonRadius, 0);
        capsule.Render(graphics, attributes.Selected, attributes.Owner.Locked, false);
        capsule.Dispose();

        // A small downward triangle marks the input as a dropdown.
        var cx = bounds.X + bounds.Width / 2;
        var cy = bounds.Y + bounds.Height / 2;
        graphics.FillPolygon(Brushes.White, new[] { new PointF(cx - 3, cy - 2), new PointF(cx + 3, cy - 2), new PointF(cx, cy + 2) });

        if (dropdownParam.ShowSelection && dropdownParam.SelectedItems.Count > 0)
        {
            var text = string.Join(", ", dropdownParam.SelectedItems.ConvertAll(dropdownParam.DisplayText));
            var width = GH_FontServer.StringWidth(text, GH_FontServer.Small);
            graphics.DrawString(text, GH_FontServer.Small, Brushes.DimGray, new PointF(bounds.Left - width - 2, bounds.Bottom));
        }
    }

    /// <summary>
    /// A click inside the bounds opens the menu of items, with the picked ones checked; clicks
    /// outside return Ignore so other handlers still receive them.
    /// </summary>
    public static GH_ObjectResponse RespondToMouseDown(GH_CanvasMouseEvent e, RectangleF bounds, GH_DropdownParam dropdownParam)
    {
        if (dropdownParam == null || !bounds.Contains(e.CanvasLocation))
            return GH_ObjectResponse.Ignore;

        var menu = new ToolStripDropDownMenu();
        menu.AutoClose = true;
        foreach (var item in dropdownParam.Items)
        {
            var menuItem = new ToolStripMenuItem(dropdownParam.DisplayText(item));
            menuItem.Checked = dropdownParam.SelectedItems.Contains(item);
            menuItem.Click += (s, a) => dropdownParam.ToggleItem(item);
            menu.Items.Add(menuItem);
        }
        if (dropdownParam.KeepMenuOpen)
            menu.Closing += (s, a) => a.Cancel = a.CloseReason == ToolStripDropDownCloseReason.ItemClicked;
        menu.Show(Cursor.Position);
        return GH_ObjectResponse.Handled;
    }
}
