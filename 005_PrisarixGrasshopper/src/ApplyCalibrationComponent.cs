/*
 * Rebuilds a travel flow whose edge populations are recomputed from an OD matrix with a
 * calibration's coefficients added. SolveInstance reads the calibration, OD matrix and travel
 * flow, then branches on the calibration's exact runtime type. Every branch walks the same
 * mode/time-period grid. For each slot the input flow holds, it starts from a copy of that slot's
 * population array. It then overwrites each edge that has an OD list with the calibrated sum over
 * its OD pairs. Only the slots rebuilt this way appear in the output flow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Grasshopper.Kernel;
using static Prisarix.Core.Data.Key;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Grasshopper component that rebuilds a travel flow so each edge's population is re-summed
    /// from the supplied OD matrix with the calibration's coefficients applied.
    /// </summary>
    public class ApplyCalibrationComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Name, nickname and description share one string; the last two arguments place the
        /// component in the mobility subcategory.
        /// </summary>
        public ApplyCalibrationComponent() : base(
            $"{PrisarixName.Default}: Apply Calibration",
            $"{PrisarixName.Default}: Apply Calibration",
            $"{PrisarixName.Default}: Apply Calibration",
            PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        { }

        /// <summary>
        /// Tertiary exposure puts the component in the third group of its subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// Registration order fixes the indices SolveInstance reads: 0 calibration, 1 OD matrix, 2
        /// travel flow, 3 block list.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new CalibrationParam());
            pManager.AddParameter(new OdMatrixParam());
            pManager.AddParameter(new TravelFlowParam());
            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // The single output at index 0 is the rebuilt travel flow.
            pManager.AddParameter(new TravelFlowParam());
        }

        /// <summary>
        /// The three calibration branches run the same loop and add the cast calibration's
        /// coefficients as its calibration problem does.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The calibration starts as null and is only set if input 0 supplies one; the other
            // inputs start as empty instances.
            var calibration = default(Calibration);
            var odMatrix = new PrisarixODMatrix();
            var travelFlow = new PrisarixTravelFlow();
            var blocks = new List<Location>();

            DA.GetData(0, ref calibration);
            DA.GetData(1, ref odMatrix);
            DA.GetData(2, ref travelFlow);
            DA.GetDataList(3, blocks);

            // Starts empty, so a calibration of none of the three handled types, or a flow with no
            // usable slots, yields an empty travel flow.
            var calibratedTf = new PrisarixTravelFlow();

            // GetType equality is an exact type match, so a subclass of ODCalibration does not
            // enter this branch.
            if (calibration.GetType() == new ODCalibration().GetType())
            {
                var cal = (ODCalibration)calibration;

                for (int mode = 0; mode < COUNT_OF_MODE; mode++)
                {
                    for (int timePeriod = 0; timePeriod < COUNT_OF_TIME_PERIOD; timePeriod++)
                    {
                        // A mode/time slot the flow does not hold is skipped like a null one.
                        if (travelFlow.ModeTime_EdgeId_OdIndex.TryGetValue((mode, timePeriod), out var edge_od) && travelFlow.PopulationByModeTime[(mode, timePeriod)] != null)
                        {
                            // Cloning keeps the input flow untouched and lets edges whose OD list
                            // is null keep their original population.
                            var pps1 = (double[])travelFlow.PopulationByModeTime[(mode, timePeriod)].Clone();

                            // pps1 follows the edge order of the edge map, so each edge is found by
                            // its position there.
                            foreach (var (edgePopulation, e) in edge_od.Select((x, i) => (x, i)))
                            {
                                // Each OD pair adds the matrix population for this one mode and
                                // period, plus the coefficient stored for (mode, period, origin,
                                // destination). A pair absent from the matrix adds 0 population,
                                // but its coefficient still counts. For example, pairs (3,5) and
                                // (3,7) with populations 10 and 4 and only (3,5) having
                                // coefficient 2 give 12 + 4 = 16.
                                if (edgePopulation.Value != null)
                                    pps1[e]
                                        = edgePopulation.Value.Select(x => (odMatrix.ODMatrix_ByIndex.TryGetValue((x.Item1, x.Item2), out var pair) ? pair.GetTotalPopulation(new List<int> { mode }, new List<int> { timePeriod }) : 0) + (cal.TryGetCoefficient(mode, timePeriod, x.Item1, x.Item2, out var c) ? c : 0)).Sum();
                            }

                            // The output slot gets the edge map through Utility.CloneDictionary,
                            // next to the recomputed array, so positions in the array still match
                            // the map's edge order.
                            calibratedTf.ModeTime_EdgeId_OdIndex[(mode, timePeriod)] = Utility.CloneDictionary(edge_od);
                            calibratedTf.PopulationByModeTime[(mode, timePeriod)] = pps1;
                        }
                    }
                }
            }
            else if (calibration.GetType() == new PopulationCalibration().GetType())
            {
                var cal = (PopulationCalibration)calibration;

                for (int mode = 0; mode < COUNT_OF_MODE; mode++)
                {
                    for (int timePeriod = 0; timePeriod < COUNT_OF_TIME_PERIOD; timePeriod++)
                    {
                        if (travelFlow.ModeTime_EdgeId_OdIndex.TryGetValue((mode, timePeriod), out var edge_od) && travelFlow.PopulationByModeTime[(mode, timePeriod)] != null)
                        {
                            var pps1 = (double[])travelFlow.PopulationByModeTime[(mode, timePeriod)].Clone();

                            foreach (var (edgePopulation, e) in edge_od.Select((x, i) => (x, i)))
                            {
                                if (edgePopulation.Value != null)
                                    pps1[e]
                                        = edgePopulation.Value.Select(x =>
                                        {
                                            // As in PopulationCalibrationProblem: the origin's
                                            // coefficient in proportion to the pair's share of the
                                            // origin, none under 1%.
                                            var p = odMatrix.ODMatrix_ByIndex.TryGetValue((x.Item1, x.Item2), out var pair) ? pair.GetTotalPopulation(new List<int> { mode }, new List<int> { timePeriod }) : 0;
                                            // o is the origin's total for this mode and period,
                                            // summed over every pair in the whole matrix that
                                            // starts at x.Item1, not only the pairs on this edge.
                                            var o = odMatrix.ODMatrix_ByIndex.Where(y => y.Key.Item1 == x.Item1).Sum(y => y.Value.GetTotalPopulation(new List<int> { mode }, new List<int> { timePeriod }));
                                            // For example, with p = 20, o = 200 and origin
                                            // coefficient 50, the share is 0.1, giving 20 + 50 ×
                                            // 0.1 = 25. With p = 1 the share is 0.005, below 1%,
                                            // so the pair stays at 1.
                                            return o == 0 || p / o < 0.01 || !cal.TryGetCoefficient(mode, timePeriod, x.Item1, out var c) ? p : p + c * p / o;
                                        }).Sum();
                            }

                            calibratedTf.ModeTime_EdgeId_OdIndex[(mode, timePeriod)] = Utility.CloneDictionary(edge_od);
                            calibratedTf.PopulationByModeTime[(mode, timePeriod)] = pps1;
                        }
                    }
                }
            }
            else if (calibration.GetType() == new ActivityCalibration().GetType())
            {
                var cal = (ActivityCalibration)calibration;

                for (int mode = 0; mode < COUNT_OF_MODE; mode++)
                {
                    for (int timePeriod = 0; timePeriod < COUNT_OF_TIME_PERIOD; timePeriod++)
                    {
                        if (travelFlow.ModeTime_EdgeId_OdIndex.TryGetValue((mode, timePeriod), out var edge_od) && travelFlow.PopulationByModeTime[(mode, timePeriod)] != null)
                        {
                            var pps1 = (double[])travelFlow.PopulationByModeTime[(mode, timePeriod)].Clone();

                            foreach (var (edgePopulation, e) in edge_od.Select((x, i) => (x, i)))
                            {
                                if (edgePopulation.Value != null)
                                    pps1[e]
                                        = edgePopulation.Value.Select(x => Enumerable.Range(0, COUNT_OF_ACTIVITY_TYPES * COUNT_OF_ACTIVITY_TYPES).Sum(a =>
                                        {
                                            // As in ActivityCalibrationProblem: per activity pair,
                                            // the origin's coefficient in proportion to the pair's
                                            // share of the origin.
                                            var key = (mode, timePeriod, a / COUNT_OF_ACTIVITY_TYPES, a % COUNT_OF_ACTIVITY_TYPES);
                                            // a runs over every from/to activity pair. With 3
                                            // activity types, a = 5 gives from 5 / 3 = 1 and to 5
                                            // % 3 = 2. The key selects that pair's population for
                                            // this mode and period.
                                            var p = odMatrix.ODMatrix_ByIndex.TryGetValue((x.Item1, x.Item2), out var pair) ? pair.PopulationBy_Mode_TimeOfDay_From_To[key] : 0;
                                            var o = odMatrix.ODMatrix_ByIndex.Where(y => y.Key.Item1 == x.Item1).Sum(y => y.Value.PopulationBy_Mode_TimeOfDay_From_To[key]);
                                            // Coefficients are looked up per origin and activity
                                            // index a. This branch has no minimum share, so any
                                            // nonzero origin total lets the coefficient apply.
                                            return o == 0 || !cal.TryGetCoefficient(mode, timePeriod, x.Item1, a, out var c) ? p : p + c * p / o;
                                        })).Sum();
                            }

                            calibratedTf.ModeTime_EdgeId_OdIndex[(mode, timePeriod)] = Utility.CloneDictionary(edge_od);
                            calibratedTf.PopulationByModeTime[(mode, timePeriod)] = pps1;
                        }
                    }
                }
            }

            // The flow is set even when no branch ran, so the output then holds an empty flow.
            DA.SetData(0, calibratedTf);
        }

        protected override System.Drawing.Bitmap Icon => Prisarix.Grasshopper.Resources.ApplyCalibration;

        /// <summary>
        /// Grasshopper uses this GUID to find the component in saved definitions, so changing it
        /// breaks existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("de13d810-417b-4598-a317-f9950806d7bb");
    }
}
