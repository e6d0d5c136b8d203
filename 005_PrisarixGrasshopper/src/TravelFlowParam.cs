/*
 * Carries a PrisarixTravelFlow between components. TravelFlowDescription supplies its names, icon
 * and fixed Guid, GH_TravelFlow is the goo, and TravelFlowParam is a parameter hidden from the
 * toolbar.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct TravelFlowDescription : GH_EntityDescription
    {
        public string TypeName => "Travel Flow";
        public string TypeNickname => "Travel Flow";
        public string TypeDescription => "Travel Flow";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_TravelFlowParam;
        /// <summary>
        /// This Guid identifies the parameter in saved definitions, so it must stay the same.
        /// </summary>
        public Guid ComponentGuid => new Guid("0e2be63a-d030-4cd3-9d36-c4ebda7b8967");
    }

    /// <summary>
    /// Goo for an PrisarixTravelFlow. It adds nothing beyond its generic base.
    /// </summary>
    public class GH_TravelFlow : GH_Entity<PrisarixTravelFlow, TravelFlowDescription>
    {
        public GH_TravelFlow() : base() { }
        
    }

    public class TravelFlowParam : PrisarixParam<GH_TravelFlow, TravelFlowDescription>
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
