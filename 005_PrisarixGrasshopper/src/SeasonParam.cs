using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct SeasonParamDescription : GH_EntityDescription
    {
        public string TypeName => "Season";
        public string TypeNickname => "Season";
        public string TypeDescription => "Season";
        /// <summary>
        /// Dropdown descriptions carry no icon, so the Bitmap is nullable.
        /// </summary>
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("1F495758-39E4-48C0-9F03-DB0907FEE1F9");
    }

    public class SeasonParam : GH_DropdownParam
    {
        /// <summary>
        /// Static, so every instance shares one stateless description.
        /// </summary>
        private static SeasonParamDescription _description = new();

        /// <summary>
        /// With multiple set, the parameter takes a list and allows several selections; value is
        /// picked first.
        /// </summary>
        public SeasonParam(GH_BeautifulComponent component, List<string> items, bool multiple, string value)
            : base(items, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  value: value, multiple: multiple, access: multiple ? GH_ParamAccess.list : GH_ParamAccess.item)
        { }

        /// <summary>
        /// Every option of Key.SeasonOptions, several selectable, starting with itemIndicateAll picked.
        /// </summary>
        public SeasonParam(GH_BeautifulComponent component, string itemIndicateAll = null, bool optional = false)
            : base(Key.SeasonOptions, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  null, itemIndicateAll, itemIndicateAll, multiple: true, access: GH_ParamAccess.list)
        {
            Optional = optional;
        }

    }
}
