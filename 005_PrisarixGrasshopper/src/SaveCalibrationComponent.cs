using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class SaveCalibrationComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public SaveCalibrationComponent()
          : base("Save Calibration", "Save Calibration",
              "Save Calibration",
               PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new CalibrationParam());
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
            Calibration calibration = null;
            var pathNoExtension = "";

            // Collect data from inputs
            DA.GetData(0, ref calibration);
            DA.GetData(1, ref pathNoExtension);

            ODCalibration odCalibration = new ODCalibration();
            PopulationCalibration popuCalibration = new PopulationCalibration();
            ActivityCalibration actCalibration = new ActivityCalibration();

            // The match is on the exact runtime type, so a subclass of any of these three types
            // matches no branch and nothing is saved.
            if (calibration.GetType() == odCalibration.GetType())
            {
                // The input path is expected without an extension, and the extension for the
                // calibration type is appended here.
                var path = pathNoExtension + Key.OD_CALIBRATION_EXTENSION;
                odCalibration = (ODCalibration)calibration;
                odCalibration.SaveToFile(path);
                DA.SetData(0, path);
            }
            else if (calibration.GetType() == popuCalibration.GetType())
            {
                var path = pathNoExtension + Key.POPULATION_CALIBRATION_EXTENSION;
                popuCalibration = (PopulationCalibration)calibration;
                popuCalibration.SaveToFile(path);
                DA.SetData(0, path);
            }
            else if (calibration.GetType() == actCalibration.GetType())
            {
                var path = pathNoExtension + Key.ACTIVITY_CALIBRATION_EXTENSION;
                actCalibration = (ActivityCalibration)calibration;
                actCalibration.SaveToFile(path);
                DA.SetData(0, path);
            }
        }

        protected override Bitmap Icon => Resources.PrisarixCalibration;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{9459e4f7-53e4-4d1a-9e1f-30262c3cbaa7}");
    }
}
