/*
 * Presents traveler types as a multi-select dropdown with list access. The dropdown is filled from
 * Key.TravelerTypesOptions and named by TravelerTypeParamDescription.
 */
using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct TravelerTypeParamDescription : GH_EntityDescription
    {
        public string TypeName => "Traveler Type";
        public string TypeNickname => "Traveler Type";
        public string TypeDescription => "Traveler Type";
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("3968327A-75C8-4E6F-8D39-E575876FFD89");
    }

    /// <summary>
    /// Dropdown for traveler type.
    /// </summary>
    public class TravelerTypeParam : GH_DropdownParam
    {
        /// <summary>
        /// Static and shared by every instance. It must be static because the constructor reads it
        /// inside the base call, where instance fields cannot be used; the struct only returns
        /// constant strings.
        /// </summary>
        private static TravelerTypeParamDescription _description = new();

        /// <summary>
        /// Every option of Key.TravelerTypesOptions, several selectable, starting with
        /// itemIndicateAll picked.
        /// </summary>
        public TravelerTypeParam(GH_BeautifulComponent component, string itemIndicateAll = null)
            : base(Key.TravelerTypesOptions, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  null, itemIndicateAll, itemIndicateAll, multiple: true, access: GH_ParamAccess.list)
        { }
    }
}
