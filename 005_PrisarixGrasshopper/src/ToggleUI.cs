/*
 * Static helpers for a boolean parameter's on-canvas button. Render paints a white capsule and,
 * while the toggle is on, a white dot inset inside it. RespondToMouseDown flips the value on a
 * click inside the same bounds, and IsToggleParam tests a parameter's type.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace Prisarix.Grasshopper;

public static class ToggleUI
{
    static int ToggleButtonRadius = 5;

    public static void Render(GH_ComponentUIAttributes attributes, Graphics graphics, RectangleF bounds, GH_ToggleParam toggleParam)
    {
        var capsule = GH_Capsule.CreateCapsule(bounds, GH_Palette.White, ToggleButtonRadius, 0);
        capsule.Render(graphics, attributes.Selected, attributes.Owner.Locked, false);
        // The capsule is created and disposed on every render call.
        capsule.Dispose();

        if (toggleParam.Toggle)
        {
            var innerBounds = bounds;
            // A negative inflate shrinks each side by 2, so 20x20 bounds give a 16x16 dot.
            innerBounds.Inflate(-2, -2);
            graphics.FillEllipse(Brushes.White, innerBounds);
        }
    }

    public static GH_ObjectResponse RespondToMouseDown(GH_CanvasMouseEvent e, RectangleF bounds, GH_ToggleParam toggleParam)
    {
        // Clicks outside the bounds return Ignore and leave the toggle unchanged.
        if (bounds.Contains(e.CanvasLocation))
        {
            toggleParam.SetToggle(!toggleParam.Toggle);
            return GH_ObjectResponse.Handled;
        }
        return GH_ObjectResponse.Ignore;
    }

    public static bool IsToggleParam(this IGH_Param param)
    {
        // This returns true for GH_ToggleParam and its subclasses, and false for null.
        return param as GH_ToggleParam is not null;
    }
}
