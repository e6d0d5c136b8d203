/*
 * Supplies a Weekday dropdown parameter whose name, nickname and description all come from one
 * shared WeekdayParamDescription. One constructor takes a caller's item list and switches between
 * item and list access based on the multiple flag. The other offers every entry of
 * Key.WeekdayOptions as a multi-select list.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Fixed identity for the weekday parameter, in which every text property returns the same
    /// word.
    /// </summary>
    public struct WeekdayParamDescription : GH_EntityDescription
    {
        public string TypeName
        {
            get
            {
                return "Weekday";

            }
        }

        public string TypeNickname 
        { 
            get 
            {
                return "Weekday";
            } 
        }

        public string TypeDescription
        {
            get
            {
                return "Weekday";
            }
        }

        /// <summary>
        /// The description supplies no icon.
        /// </summary>
        public Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public Guid ComponentGuid
        {
            // Note that the Guid should not change
            get { return new Guid("0BF9FEC5-35B2-4B94-84B5-76037B500FCA"); }
        }
    }

    public class WeekdayParam : GH_DropdownParam
    {
        /// <summary>
        /// Created once in the static constructor so that the instance constructors' base calls can
        /// read its names.
        /// </summary>
        private static WeekdayParamDescription _description;

        static WeekdayParam()
        {
            _description = new WeekdayParamDescription();
        }

        /// <summary>
        /// With multiple set, the parameter takes a list and allows several selections; value is
        /// picked first.
        /// </summary>
        public WeekdayParam(GH_BeautifulComponent component, List<string> items, bool multiple, string value)
            : base(items, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  value: value, multiple: multiple, access: multiple ? GH_ParamAccess.list : GH_ParamAccess.item)
        { }

        /// <summary>
        /// Every option of Key.WeekdayOptions, several selectable, starting with itemIndicateAll picked.
        /// </summary>
        public WeekdayParam(GH_BeautifulComponent component, string itemIndicateAll = null, bool optional = false)
            : base(Key.WeekdayOptions, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  null, itemIndicateAll, itemIndicateAll, multiple: true, access: GH_ParamAccess.list)
        {
            // When optional is true, a component can solve while this input is unwired.
            Optional = optional;
        }
    }
}
