/*
 * Runs one of three calibrations, OD, population or activity, chosen by a dropdown. SolveInstance
 * collects the blocks, OD matrix, travel flow, mode, OD level, debug flags and a number list. It
 * passes them to the matching CalibrationExtensions runner. The runner returns a jMetal
 * SolutionSet and hands back the fitted calibration through an out parameter. The solution set's
 * objectives and variables are written as TSV reports into the cache folder. The component then
 * outputs the calibration and the first solution's first objective as a score.
 */
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Grasshopper.Kernel;
using JMetalCSharp.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using static Prisarix.Core.Data.Key;

namespace Prisarix.Grasshopper
{
    public class CalibrateComponent : GH_BeautifulComponent
    {
        public CalibrateComponent() : base(
            $"{PrisarixName.Default}: Calibrate",
            $"{PrisarixName.Default}: Calibrate",
            $"{PrisarixName.Default}: Calibrate",
            PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The three labels are the exact strings SolveInstance compares against to pick the
            // runner.
            pManager.AddParameter(new GH_DropdownParam(
                new string[] { "OD", "Population", "Activity" },
                "Select the calibration type",
                "Select the calibration type",
                "Select the calibration type"
                , this, null, null));

            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
            pManager.AddParameter(new OdMatrixParam());
            pManager.AddParameter(new TravelFlowParam());
            // Only the first COUNT_OF_MODE mode options are offered; the selected name is turned
            // back into an index after reading.
            pManager.AddParameter(new ModeParam(this, modes: ModeOptions.GetRange(0, COUNT_OF_MODE)));

            pManager.AddIntegerParameter("OD Level", "OD Level", "OD Level", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Debug mode", "Debug mode", "Debug mode", GH_ParamAccess.list);
            // This number list, read from index 7, becomes costFunction and is passed unchanged to
            // the runner.
            pManager.AddNumberParameter("Block", "Block", "Block", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new CalibrationParam());
            pManager.AddNumberParameter("Score", "Score", "Score", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var calibrationType = string.Empty;
            var blocks = new List<Location>();

            var od = new PrisarixODMatrix();
            var travelFlow = new PrisarixTravelFlow();

            // Grasshopper leaves a variable unchanged when GetData finds no value, so an absent OD
            // level stays -1.
            int odLevel = -1;
            var debugMode = new List<int>();

            var costFunction = new List<double>();

            string str = string.Empty;

            DA.GetData(0, ref calibrationType);
            DA.GetDataList(1, blocks);
            DA.GetData(2, ref od);
            DA.GetData(3, ref travelFlow);
            DA.GetData(4, ref str);

            DA.GetData(5, ref odLevel);

            DA.GetDataList(6, debugMode);
            DA.GetDataList(7, costFunction);

            // IndexOf maps the mode name to its position in ModeOptions; a name not in the list
            // gives -1.
            var mode = ModeOptions.IndexOf(str);

            Calibration calibration = null;

            SolutionSet solution = null;

            // The comparison is exact and case-sensitive, matching the dropdown labels.
            if (calibrationType == "OD")
            {
                solution = CalibrationExtensions.RunOdCalibration(blocks, od, travelFlow, mode, odLevel, debugMode, costFunction, out ODCalibration c);
                calibration = c;
            }
            else if (calibrationType == "Population")
            {
                solution = CalibrationExtensions.RunPopulationCalibration(blocks, od, travelFlow, mode, odLevel, debugMode, costFunction, out PopulationCalibration c);
                calibration = c;
            }
            else if (calibrationType == "Activity")
            {
                solution = CalibrationExtensions.RunActivityCalibration(blocks, od, travelFlow, mode, odLevel, debugMode, costFunction, out ActivityCalibration c);
                calibration = c;
            }

            // The cache folder must exist before the four report files are written into it.
            PrisarixPath.Cache.TryCreateFolderIfAbsent();
            var FUNC_QUALITY_FILE = System.IO.Path.Combine(PrisarixPath.Cache, "FUN_report.tsv");
            var VAR_QUALITY_FILE = System.IO.Path.Combine(PrisarixPath.Cache, "VAR_report.tsv");
            var FUNC_FEASIBLE_FILE = System.IO.Path.Combine(PrisarixPath.Cache, "FUN_min_conflicts.tsv");
            var VAR_FEASIBLE_FILE = System.IO.Path.Combine(PrisarixPath.Cache, "VAR_min_conflicts.tsv");

            Console.WriteLine($"DEBUGGING: {FUNC_QUALITY_FILE}");

            // The quality reports hold all objectives and variables; the min_conflicts reports are
            // written from the feasible solutions.
            solution.PrintObjectivesToFile(FUNC_QUALITY_FILE);
            solution.PrintVariablesToFile(VAR_QUALITY_FILE);

            solution.PrintFeasibleVAR(VAR_FEASIBLE_FILE);
            solution.PrintFeasibleFUN(FUNC_FEASIBLE_FILE);

            DA.SetData(0, calibration);
            // The score is objective 0 of solution 0 in the returned set.
            DA.SetData(1, solution.GetObjectives()[0][0]);
        }

        protected override System.Drawing.Bitmap Icon => Prisarix.Grasshopper.Resources.CalibrationIcon;

        public override Guid ComponentGuid => new Guid("853f4a84-f62b-4104-92b7-7d64e025fb9d");
    }
}
