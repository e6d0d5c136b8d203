using Grasshopper.Kernel;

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

    }
}
