using Grasshopper.Kernel;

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
    /// Dropdown for traveler type. Its only member is a static description.
    /// </summary>
    public class TravelerTypeParam : GH_DropdownParam
    {
        private static TravelerTypeParamDescription _description = new();
    }
}
