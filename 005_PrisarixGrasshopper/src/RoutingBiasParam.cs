/*
 * Carries a BiasedRoutingElement between components. GH_RoutingBias is the generic entity goo for
 * it, RoutingBiasDescription supplies the "Route Bias" names, icon and fixed Guid, and
 * RoutingBiasParam exposes it as a hidden parameter.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct RoutingBiasDescription : GH_EntityDescription
    {
        public string TypeName => "Route Bias";
        public string TypeNickname => "Route Bias";
        public string TypeDescription => "Route Bias";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_BiasElementParam;
        /// <summary>
        /// Kept fixed, because saved definitions find the parameter by this Guid.
        /// </summary>
        public Guid ComponentGuid => new Guid("7950FE48-5964-4F6F-8CEE-23CFD8C81D6E");
    }

    public class GH_RoutingBias : GH_Entity<BiasedRoutingElement, RoutingBiasDescription>
    {
        public GH_RoutingBias() : base() { }
    }

    public class RoutingBiasParam : PrisarixParam<GH_RoutingBias, RoutingBiasDescription>
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
