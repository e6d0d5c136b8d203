/*
 * Canvas attributes for a dropdown parameter attached to a parent component. Right-button presses
 * go to DropdownUI with this parameter's bounds, and every other press goes to the base
 * linked-attribute handling.
 */
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace Prisarix.Grasshopper;

public class GH_LinkedDropdownParamAttributes : GH_LinkedParamAttributes
{
    public GH_LinkedDropdownParamAttributes(IGH_Param param, IGH_Attributes parent) : base(param, parent) { }

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Right)
        {
            // The as-cast yields null when the owner is not a GH_DropdownParam, and that null is
            // passed on.
            return DropdownUI.RespondToMouseDown(e, Bounds, Owner as GH_DropdownParam);
        }
        else
        {
            return base.RespondToMouseDown(sender, e);
        }
    }
}
