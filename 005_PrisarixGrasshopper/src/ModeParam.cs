using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct ModeParamDescription : GH_EntityDescription
    {
        public string TypeName => "Mode";
        public string TypeNickname => "Mode";
        public string TypeDescription => "Travel Mode";
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("8E1B4C5A-2F6D-4B0E-9C3A-7D5E1F2A4B6C");
    }

    /// <summary>
    /// Dropdown of travel modes; the picks are read as a list.
    /// </summary>
    public class ModeParam : GH_DropdownParam
    {
        private static ModeParamDescription _description = new();

        /// <summary>
        /// Items are modes, or Key.ModeOptions when none are given; value is picked first, else
        /// itemIndicateAll, else the first mode.
        /// </summary>
        public ModeParam(
            GH_BeautifulComponent component,
            string itemIndicateAll = null,
            string value = null,
            bool optional = false,
            List<string> modes = null,
            bool multiple = true)
            : base(modes ?? Key.ModeOptions, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  null, value ?? itemIndicateAll, itemIndicateAll, multiple, access: GH_ParamAccess.list)
        {
            Optional = optional;
        }
    }
}
