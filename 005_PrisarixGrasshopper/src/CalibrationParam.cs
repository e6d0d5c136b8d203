/*
 * Declares the calibration parameter type by pairing the GH_Calibration goo with a description
 * struct. That struct supplies the type name, icon and GUID; PrisarixParam does the rest.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Display;
using Prisarix.Core;
using static Prisarix.Core.Data.Key;

namespace Prisarix.Grasshopper
{
    public struct CalibrationDescription : GH_EntityDescription
    {
        public string TypeName => "Calibration";
        public string TypeNickname => "Calibration";
        public string TypeDescription => "Calibration";

        public System.Drawing.Bitmap Icon => Prisarix.Grasshopper.Resources.CalibrationParamIcon;

        public Guid ComponentGuid => new Guid("cd7b743a-908e-4b20-ba07-f0e2d8dd9a84");
    }
    public class CalibrationParam : PrisarixParam<GH_Calibration, CalibrationDescription>
    {
    }
}
