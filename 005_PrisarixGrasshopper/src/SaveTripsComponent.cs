/*
 * Writes a list of trips to a file through TripExtension.SaveToFile and refuses to replace an
 * existing file unless Overwrite is on. Success tells whether the write was reached, and the path
 * is echoed only after a write.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class SaveTripsComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public SaveTripsComponent() : base("Save Trips To File", "Save Trips To File", "Save Trips To File",
            PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), "Trips", "Trips", "Trips", GH_ParamAccess.list);
            pManager.AddTextParameter("File Path", "Path", "File Path", GH_ParamAccess.item);
            pManager.AddParameter(new GH_ToggleParam("Overwrite", "Overwrite", "Overwrite", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "Success", "Success", GH_ParamAccess.item);
            pManager.AddTextParameter("File Path", "Path", "File Path", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Trip> trips = new List<Trip>();
            string path = string.Empty;
            bool overWrite = false;

            DA.GetDataList(0, trips);
            DA.GetData(1, ref path);
            // overWrite starts false, so without a value from the toggle an existing file is kept.
            DA.GetData(2, ref overWrite);
            // For an existing file without overwrite, an error message is raised, Success is false
            // and Path stays unset.
            if (!overWrite && File.Exists(path))
            {
                Error("File already exists!");
                DA.SetData(0, false);
            }
            else if(overWrite || !File.Exists(path))
            {
                // Exceptions from SaveToFile are not caught here, so Success and Path are set only
                // after the write returns.
                TripExtension.SaveToFile(trips, path);
                DA.SetData(0, true);
                DA.SetData(1, path);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_SaveTripsToFileComponent;
        public override Guid ComponentGuid => new Guid("BFDB00B4-64B2-4755-93E1-7C2BB85E912C");

    }
}
