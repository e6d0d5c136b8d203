/*
 * Reads a file path, deserializes its contents with protobuf-net as a list of Location, and
 * outputs that list through the Blocks parameter.
 */
using Grasshopper.Kernel;
using ProtoBuf;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class LoadBlocksComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Initializes a new instance of the LoadBlocksComponent class.
        /// </summary>
        public LoadBlocksComponent()
          : base("Load Blocks", "Load Blocks", "Load Blocks", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            _ = pManager.AddTextParameter("Path", "File Path", "Path", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = string.Empty;
            _ = DA.GetData(0, ref path);
            // The using declaration keeps the stream open until the end of the method. An empty or
            // missing path makes File.OpenRead throw before any deserialization.
            using var file = File.OpenRead(path);
            // protobuf-net reads the whole stream as one List<Location>, which is then set as the
            // output list.
            var pointCloud = Serializer.Deserialize<List<Location>>(file);
            DA.SetDataList(0, pointCloud);
        }

        protected override System.Drawing.Bitmap Icon => GrasshopperResources.Ls2paste;

        public override Guid ComponentGuid => new Guid("B7CAC6E0-D10A-41B3-B586-90FC0DD08641");
    }
}
