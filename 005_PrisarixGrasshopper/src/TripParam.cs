/*
 * Carries a Trip between components. GH_Trip wraps it in the generic entity goo, TripDescription
 * provides names, icon and a fixed Guid, and TripParam is the parameter, hidden from the toolbar.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct TripDescription : GH_EntityDescription
    {
        public string TypeName => "Trip";
        public string TypeNickname => "Trip";
        public string TypeDescription => "Trip";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_TripParam;
        public Guid ComponentGuid => new Guid("94347790-815b-4045-9377-efe729743dfd");
    }

    public class GH_Trip : GH_Entity<Trip, TripDescription>
    {
        public GH_Trip() : base() { }
        
    }

    public class TripParam : PrisarixParam<GH_Trip, TripDescription>
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
