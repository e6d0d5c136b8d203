using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct FromActivityParamDescription
        : GH_EntityDescription
    {
        public string TypeName => "From Activity";
        public string TypeNickname => "From";
        public string TypeDescription => "From Activity";
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("5A7C2E91-3B4D-4F60-8E1A-C9D2B3F4A5E6");
    }

    /// <summary>
    /// Dropdown of the activities a trip starts from, as ToActivityParam is for where it ends.
    /// </summary>
    public class FromActivityParam : GH_DropdownParam
    {
        private static FromActivityParamDescription _description = new();

        /// <summary>
        /// Items are Key.FromActivities minus the positions in excludeIndices; the last activity
        /// is picked first.
        /// </summary>
        public FromActivityParam(
            GH_BeautifulComponent? component = null,
            string? itemIndicateAll = null,
            IEnumerable<int>? excludeIndices = null)
        : base(Key.FromActivities.Where((x, i) => excludeIndices is null || !excludeIndices.Contains(i)),
              _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
              null,
              Key.FromActivities[Key.FromActivities.Count - 1],
              itemIndicateAll,
              multiple: true,
              access: GH_ParamAccess.list)
        { }
    }
}
