/*
 * Lets a TransitNetwork travel through Grasshopper wires. GH_PtNet wraps it with the generic
 * entity goo, PublicTransitNetworkDescription names it and gives it a fixed Guid, and
 * PublicTransitNetworkParam is the hidden parameter that carries it.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct PublicTransitNetworkDescription : GH_EntityDescription
    {
        public string TypeName => "Public Transit Network";
        public string TypeNickname => "Public Transit Network";
        public string TypeDescription => "Public Transit Network";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_TransitNetworkParam;
        public Guid ComponentGuid => new Guid("423a5bcb-561f-4b2d-87a0-6742c45c02b6");
    }

    public class GH_PtNet : GH_Entity<TransitNetwork, PublicTransitNetworkDescription>
    {
        public GH_PtNet() : base() { }
        
    }

    public class PublicTransitNetworkParam : PrisarixParam<GH_PtNet, PublicTransitNetworkDescription>
    {
        /// <summary>
        /// Hidden exposure keeps the parameter out of the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
