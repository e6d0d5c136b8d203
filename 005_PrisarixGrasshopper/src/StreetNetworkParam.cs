/*
 * Carries a StreetNetwork between components. GH_StrNet wraps it in the generic entity goo,
 * StreetNetworkDescription gives the names, icon and fixed Guid, and StreetNetworkParam is a
 * parameter kept out of the toolbar.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct StreetNetworkDescription : GH_EntityDescription
    {
        public string TypeName => "Street Network";
        public string TypeNickname => "Street Network";
        public string TypeDescription => "Street Network";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_StreetNetworkParam;
        /// <summary>
        /// The Guid string is parsed on each access but yields the same value every time, which
        /// identifies the parameter in saved files.
        /// </summary>
        public Guid ComponentGuid => new Guid("6955b693-1cfe-4372-ae9f-3458b8419d76");
    }

    public class GH_StrNet : GH_Entity<StreetNetwork, StreetNetworkDescription>
    {
        public GH_StrNet() : base() { }
        
    }

    public class StreetNetworkParam : PrisarixParam<GH_StrNet, StreetNetworkDescription>
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
