/*
 * Exposes a component that reads trips from a file path, passing in the connected Block items, and
 * outputs the resulting Trip list. All loading is done by TripExtension.LoadFromFile.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class LoadTripsComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public LoadTripsComponent() : base("Load Trip from File", "Load Trips from File", "Load Trips from File", PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "Path", "File Path", GH_ParamAccess.item);
            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), "Trips", "Trips", "Trips", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If no path is supplied, the empty string is passed to the loader as it is.
            string path = string.Empty;
            DA.GetData(0, ref path);

            List<Location> blocks = new List<Location>();
            // The Block values are passed to the loader as Location objects.
            DA.GetDataList(1, blocks);

            // The loaded list is output directly, and its order and count are whatever
            // LoadFromFile returns.
            List<Trip> trips = TripExtension.LoadFromFile(path, blocks);
            DA.SetDataList(0, trips);
        }

        protected override Bitmap Icon
        {
            get
            {
                return Resources.prisarix2_icon_LoadTripsFromFileComponent;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("F39555B7-CFC3-4A65-A576-FA4D2306C017"); }
        }
    }
}
