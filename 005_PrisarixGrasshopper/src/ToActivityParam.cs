/*
 * Builds a multi-select dropdown with list access from Key.ToActivities, optionally leaving out
 * entries by their position in that list.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct ToActivityParamDescription
        : GH_EntityDescription
    {
        public string TypeName => "To Activity";
        public string TypeNickname => "To";
        public string TypeDescription => "To Activity";
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("C1C52CE0-2EFA-4F32-B2D1-DED613B8A582");
    }

    public class ToActivityParam : GH_DropdownParam
    {
        private static ToActivityParamDescription _description = new();

        /// <summary>
        /// Indices refer to the full Key.ToActivities list: with five entries and excludeIndices
        /// {1, 3}, the dropdown shows entries 0, 2 and 4. The argument after null is the last entry
        /// of the unfiltered list, read before any exclusion.
        /// </summary>
        public ToActivityParam(
            GH_BeautifulComponent? component = null,
            string? itemIndicateAll = null,
            IEnumerable<int>? excludeIndices = null)
        : base(Key.ToActivities.Where((x, i) => excludeIndices is null || !excludeIndices.Contains(i)),
              _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
              null,
              Key.ToActivities[Key.ToActivities.Count - 1],
              itemIndicateAll,
              multiple: true,
              access: GH_ParamAccess.list)
        { }
    }
}
