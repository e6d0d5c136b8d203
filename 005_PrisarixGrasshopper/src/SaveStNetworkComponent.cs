using Prisarix.Core.Data;
using Grasshopper.Kernel;
using System.Drawing;
using System;
using Prisarix.Core;
using System.IO;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Serializes a street network to a file and refuses to replace an existing file unless
    /// Overwrite is true.
    /// </summary>
    public class SaveStNetworkComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Initializes a new instance of the SaveStNetworkComponent class.
        /// </summary>
        public SaveStNetworkComponent()
          : base(Constants.SaveStNetwork, Constants.SaveStNetwork, Constants.SaveStNetworkDescription, PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddTextParameter(Constants.SavePath, Constants.FilePath, Constants.SavePath, GH_ParamAccess.item);
            pManager.AddParameter(new GH_ToggleParam(Constants.Overwrite, Constants.Overwrite, Constants.Overwrite, this, false));
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter(Constants.Success, Constants.Success, Constants.Success, GH_ParamAccess.item);
            pManager.AddTextParameter(Constants.SavePath, Constants.SavePath, Constants.SavePath, GH_ParamAccess.item);
        }
        /// <summary>
        /// The Success and path outputs are set only after a write attempt. On refusal, Success is
        /// false and the path output is left empty.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            StreetNetwork network = new StreetNetwork();
            _ = DA.GetData(0, ref network);
            string path = string.Empty;
            _ = DA.GetData(1, ref path);
            bool overwrite = false;
            _ = DA.GetData(2, ref overwrite);
            // This check runs before any write, so an existing file is never touched while the
            // toggle is off.
            if (!overwrite && File.Exists(path))
            {
                Error(Constants.FileAlreadyExist);
                DA.SetData(0, false);
                return;
            }
            // This branch is reached only when Overwrite is on or no file exists at the path.
            if (overwrite || !File.Exists(path))
            {
                // Success is reported only after Serialize returns, so an exception from it leaves
                // no true output.
                network.Serialize(path);
                DA.SetData(0, true);
                DA.SetData(1, path);
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override Bitmap Icon => Resource.ImportStreetNetwork;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid(Constants.SaveStNetworkGuid);
    }
}
