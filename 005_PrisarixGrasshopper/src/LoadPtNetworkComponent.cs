/*
 * Takes a file path and outputs the transit network that TransitNetwork.Deserialize builds from
 * it, as one item through PublicTransitNetworkParam.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.IO;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class LoadPtNetworkComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Initializes a new instance of the LoadPtNetworkComponent class.
        /// </summary>
        public LoadPtNetworkComponent()
          : base("Load PT Network", "Load PT Network", "Load PT Network", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            _ = pManager.AddTextParameter("Path", "File Path", "Path", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new PublicTransitNetworkParam());
        }

        /// <summary>
        /// The path is passed straight to TransitNetwork.Deserialize with no existence check. The
        /// result is set on the single output at index 0.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = string.Empty;
            _ = DA.GetData(0, ref path);
            var pt = TransitNetwork.Deserialize(path);
            DA.SetData(0, pt);
        }

        protected override System.Drawing.Bitmap Icon => GrasshopperResources.Lpt;


        public override Guid ComponentGuid => new Guid("DBCF9BDA-F24C-42BB-9CE4-C06FCF10A7D7");
    }
}
