/*
 * Loads a calibration file chosen by its extension and outputs it as a Calibration. SolveInstance
 * checks the end of the path against the OD, population and activity calibration extensions, in
 * that order. It creates the matching subtype, calls its LoadFromFile and sets the loaded object
 * on the single output.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.UI;
using Prisarix.Core;
using System.IO;

namespace Prisarix.Grasshopper
{
    public class LoadCalibrationComponent : GH_BeautifulComponent
    {
        public LoadCalibrationComponent()
          : base("LoadCalibration", "LoadCalibration", "LoadCalibration", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path", "Path", "Path", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new CalibrationParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = string.Empty;
            DA.GetData(0, ref path);

            Calibration calibration = null;

            // EndsWith here is case-sensitive, and the first extension that matches wins, so later
            // branches are not tried.
            if (path.EndsWith(Key.OD_CALIBRATION_EXTENSION))
            {
                var temp = new ODCalibration();
                temp.LoadFromFile(path);
                calibration = temp;
            } 
            else if(path.EndsWith(Key.POPULATION_CALIBRATION_EXTENSION))
            {
                var temp = new PopulationCalibration();
                temp.LoadFromFile(path);
                calibration = temp;
            }
            else if(path.EndsWith(Key.ACTIVITY_CALIBRATION_EXTENSION))
            {
                var temp = new ActivityCalibration();
                temp.LoadFromFile(path);
                calibration = temp;
            }

            // When the path ends with none of the three extensions, calibration stays null and
            // null is set on the output.
            DA.SetData(0, calibration);
        }

        protected override Bitmap Icon => Util.Img24.LoadCalibration;

        public override System.Guid ComponentGuid => new Guid("44C31F9F-F160-4AA2-8B77-AA09A6AAA184");
    }
}
