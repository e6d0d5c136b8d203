using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.IO;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class LoadTravelFlowComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Initializes a new instance of the LoadTravelFlowComponent class.
        /// </summary>
        public LoadTravelFlowComponent()
          : base("Load Trav. Flow", "Load Trav. Flow", "Load Trav. Flow", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            _ = pManager.AddTextParameter("Path", "Path", "Path", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new TravelFlowParam());
        }

        /// <summary>
        /// Loads a travel flow from the given file path through PrisarixTravelFlow.LoadFromFile.
        /// Errors from that call are not caught here and surface as a component error.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = string.Empty;
            _ = DA.GetData(0, ref path);
            var st = PrisarixTravelFlow.LoadFromFile(path);
            DA.SetData(0, st);
        }

        protected override System.Drawing.Bitmap Icon => GrasshopperResources.Ltr;


        public override Guid ComponentGuid => new Guid("86AD8064-4E32-4694-A6C4-5CC8540EF3D1");
    }
}
