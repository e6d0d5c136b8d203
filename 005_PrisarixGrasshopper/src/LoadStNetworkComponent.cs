/*
 * Takes a file path and outputs the street network that StreetNetwork.Deserialize builds from it,
 * as one item through StreetNetworkParam.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.IO;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class LoadStNetworkComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Initializes a new instance of the LoadStNetworkComponent class.
        /// </summary>
        public LoadStNetworkComponent()
          : base("Load Street Network", "Load Street Network", "Load Street Network", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            _ = pManager.AddTextParameter("Path", "File Path", "Path", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new StreetNetworkParam());
        }

        /// <summary>
        /// The path is passed straight to StreetNetwork.Deserialize with no existence check. The
        /// result is set on the single output at index 0.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = string.Empty;
            _ = DA.GetData(0, ref path);
            var st = StreetNetwork.Deserialize(path);
            DA.SetData(0, st);
        }

        protected override System.Drawing.Bitmap Icon => GrasshopperResources.Lst;


        public override Guid ComponentGuid => new Guid("A234E552-2DAF-458E-A45E-B7863B225ACA");
    }
}
