using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace Prisarix.Grasshopper;

/// <summary>
/// Draws a toggle or dropdown control left of each such input of a component and passes clicks
/// on them to ToggleUI and DropdownUI.
/// </summary>
public static class ParamUI
{
    public static int ControlSize = 10;
    static int Spacing = 3;

    /// <summary>
    /// Widens the component to the left so the controls sit inside it.
    /// </summary>
    public static void ModifyBounds(GH_ComponentUIAttributes attributes)
    {
        var bounds = attributes.Bounds;
        bounds.X -= ControlSize + Spacing;
        bounds.Width += ControlSize + Spacing;
        attributes.Bounds = bounds;
    }

    static RectangleF ControlBounds(IGH_Param param)
    {
        var b = param.Attributes.Bounds;
        return new RectangleF(b.X - ControlSize - Spacing, b.Y + (b.Height - ControlSize) / 2, ControlSize, ControlSize);
    }

    public static void Render(GH_ComponentUIAttributes attributes, Graphics graphics)
    {
        foreach (var param in attributes.Component.Params.Input)
        {
            if (param is GH_ToggleParam toggle)
                ToggleUI.Render(attributes, graphics, ControlBounds(param), toggle);
            else if (param is GH_DropdownParam dropdown)
                DropdownUI.Render(attributes, graphics, ControlBounds(param), dropdown);
        }
    }

    public static GH_ObjectResponse RespondToMouseDown(GH_ComponentUIAttributes attributes, GH_CanvasMouseEvent e)
    {
        foreach (var param in attributes.Component.Params.Input)
        {
            var response = GH_ObjectResponse.Ignore;
            if (param is GH_ToggleParam toggle)
                response = ToggleUI.RespondToMouseDown(e, ControlBounds(param), toggle);
            else if (param is GH_DropdownParam dropdown)
                response = DropdownUI.RespondToMouseDown(e, ControlBounds(param), dropdown);
            if (response != GH_ObjectResponse.Ignore)
                return response;
        }
        return GH_ObjectResponse.Ignore;
    }
}
