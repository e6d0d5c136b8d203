/*
 * Attributes for a floating dropdown parameter that add no behavior beyond their
 * GH_FloatingParamAttributes base.
 */
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace Prisarix.Grasshopper;

public class GH_FloatingDropdownParamAttributes : GH_FloatingParamAttributes
{
    public GH_FloatingDropdownParamAttributes(IGH_Param param) : base(param) { }
}
