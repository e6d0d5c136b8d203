using System;
using System.Drawing;
using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class SaveOdMatrixComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public SaveOdMatrixComponent()
          : base("Save OD Matrix", "Save OD Matrix",
              "Save OD Matrix",
               PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new OdMatrixParam());
            pManager.AddTextParameter("File path", "File path", "File path", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("File path", "File path", "File path", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare a variable for the input 
            PrisarixODMatrix matrix = new PrisarixODMatrix();
            var path = "";

            // Collect data from inputs
            DA.GetData(0, ref matrix);
            // The path is used as given. Unlike the calibration component, no extension is
            // appended.
            DA.GetData(1, ref path);

            // Save to
            matrix.SaveToFile(path);
            DA.SetData(0, path);
        }

        protected override Bitmap Icon => Resources.PrisarixSaveODM;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{2f2b1960-07bf-41e7-863e-a8349afe7d7c}");
    }
}
