/*
 * Offers time-of-day choices as a dropdown input. The first constructor takes any item list with
 * single or multiple selection, and the second uses Key.TimeOfDayOptions with multiple selection
 * and an initial itemIndicateAll choice. Both pass the names from TimeOfDayParamDescription to
 * GH_DropdownParam.
 */
using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct TimeOfDayParamDescription
        : GH_EntityDescription
    {
        public string TypeName => "Time of Day";
        public string TypeNickname => "TimeOfDay";
        public string TypeDescription => "Time of Day";
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("E6E89FB0-7C10-4D2A-87DA-6677A6E3A436");
    }

    public class TimeOfDayParam : GH_DropdownParam
    {
        private static TimeOfDayParamDescription _description = new();

        /// <summary>
        /// Access follows multiple: true gives list access so a solve receives every selected item,
        /// and false gives item access with one value. No initial value is passed.
        /// </summary>
        public TimeOfDayParam(GH_BeautifulComponent component, List<string> items, bool multiple)
            : base(items, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  multiple: multiple, access: multiple ? GH_ParamAccess.list : GH_ParamAccess.item)
        { }

        /// <summary>
        /// Every time of day, several selectable, starting with itemIndicateAll picked.
        /// </summary>
        public TimeOfDayParam(GH_BeautifulComponent component, string itemIndicateAll = null, bool optional = false)
            : base(Key.TimeOfDayOptions, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  null, itemIndicateAll, itemIndicateAll, multiple: true, access: GH_ParamAccess.list)
        {
            // Set after the base constructor runs; when true, Grasshopper lets the component solve
            // without data on this input.
            Optional = optional;
        }
    }
}
