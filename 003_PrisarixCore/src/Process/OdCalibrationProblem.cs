/*
 * Defines a JMetal optimisation problem that calibrates origin-destination flows against observed
 * edge counts for one mode and time slot. The constructor gathers the OD pairs that travel over
 * the target edges, removes duplicates, and makes one bounded decision variable per pair. Evaluate
 * writes each variable into OdCalibration as that pair's additive coefficient. It then recomputes
 * the flow on every target edge as base populations plus coefficients and scores the total
 * absolute gap to the target counts. TargetFlowCounts needs an entry for each position in
 * TargetIndices.
 */
using JMetalCSharp.Core;
using JMetalCSharp.Encoding.SolutionType;
using JMetalCSharp.Utils.Wrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Data;
namespace Prisarix.Core.Process
{
    public class OdCalibrationProblem : Problem
    {
        /// <summary>
        /// Variable i of every solution stands for the pair UniqueOdList[i]. This order is fixed at
        /// construction, and Evaluate relies on it.
        /// </summary>
        public List<(int originIndex, int destinationIndex)> UniqueOdList;
        public ODCalibration OdCalibration;
        List<Location> AllBlocks = new List<Location>();
        PrisarixODMatrix ODMatrix = new PrisarixODMatrix();
        PrisarixTravelFlow TravelFlow = new PrisarixTravelFlow();
        int ModeIndex = -1;
        int TimeIndex = -1;
        List<int> TargetIndices = new List<int>();
        List<double> TargetFlowCounts = new List<double>();
        
        /// <summary>
        /// create a origin-destination calibration problem
        /// </summary>
        /// <param name="solutionType"></param>
        /// <param name="numberOfObj"></param>
        /// <param name="coefUpperBound"></param>
        /// <param name="allBlocks"></param>
        /// <param name="odMatrix"></param>
        /// <param name="travelFlow"></param>
        /// <param name="modeIndex"></param>
        /// <param name="timeIndex"></param>
        /// <param name="targetIndices"></param>
        /// <param name="targetFlowCounts"></param>
        public OdCalibrationProblem(string solutionType,
     int numberOfObj,
     double coefUpperBound,
     List<Location> allBlocks,
     PrisarixODMatrix odMatrix,
     PrisarixTravelFlow travelFlow,
     int modeIndex,
     int timeIndex,
     List<int> targetIndices,
     List<double> targetFlowCounts
     )

        {
            AllBlocks = allBlocks;
            ODMatrix = odMatrix;
            TravelFlow = travelFlow;
            ModeIndex = modeIndex;
            TimeIndex = timeIndex;
            TargetIndices = targetIndices;
            TargetFlowCounts = targetFlowCounts;
            OdCalibration = new ODCalibration();

            // 1. 找出关联的OD对（去重）
            var edgeOdLists = TravelFlow.ModeTime_EdgeId_OdIndex[(modeIndex, timeIndex)].Values.ToList();
            var odList = new List<(int, int)>();
            // Target indices address edges by position among ModeTime_EdgeId_OdIndex's values for
            // this mode and time, not by edge id.
            foreach (var index in TargetIndices)
            {
                if (edgeOdLists[index] != null)
                {
                    var odListAtEdge = edgeOdLists[index];
                    odList.AddRange(odListAtEdge);
                }
            }
            // Distinct compares tuples by value, so a pair crossing several target edges, e.g.
            // (3,7) on edges 0 and 2, gets a single variable.
            UniqueOdList = odList.Distinct().ToList();

            // 2. 初始化优化参数
            NumberOfVariables = UniqueOdList.Count;
            NumberOfObjectives = numberOfObj;
            NumberOfConstraints = 0;
            ProblemName = this.GetType().Name;

            UpperLimit = new double[NumberOfVariables];
            LowerLimit = new double[NumberOfVariables];
            for (int i = 0; i < NumberOfVariables; i++)
            {
                var (originIdx, destIdx) = UniqueOdList[i];
                var odPair = ODMatrix.ODMatrix[allBlocks[originIdx]][allBlocks[destIdx]];
                var currentValue = odPair.GetTotalPopulation([modeIndex], [timeIndex]);

                LowerLimit[i] = 0;
                // Every coefficient lies between 0 and coefUpperBound, so calibration can only add
                // flow to a pair.
                UpperLimit[i] = coefUpperBound;
            }

            // 3. 初始化解的类型
            if (solutionType == "Binary")
                SolutionType = new BinaryRealSolutionType(this);
            else if (solutionType == "Real")
                SolutionType = new RealSolutionType(this);
            else if (solutionType == "ArrayReal")
                SolutionType = new ArrayRealSolutionType(this);
            else
            {
                Console.WriteLine("Error: solution type " + solutionType + " invalid");
                JMetalCSharp.Utils.Logger.Log.Error("Error: solution type " + solutionType + " invalid");
                // An unknown solution type ends the whole process with exit code -1 rather than
                // throwing.
                Environment.Exit(-1);
            }
        }

        public override void Evaluate(Solution solution)
        {
            var scaledSolution = new XReal(solution);
            var gFunctionValue = new double[NumberOfObjectives];
            var xFunctionValue = new double[NumberOfVariables];
            for (int i = 0; i < NumberOfVariables; i++)
            {
                xFunctionValue[i] = scaledSolution.GetValue(i);
                var (oIndex, dIndex) = UniqueOdList[i];
                // Coefficients are set before any flow is summed, so the loop below reads this
                // solution's values. Each pair it reads has a variable, as long as TravelFlow's
                // lists are unchanged since construction.
                OdCalibration.SetCoefficient(ModeIndex, TimeIndex, oIndex, dIndex, xFunctionValue[i]);
            }
            var edgeOdLists = TravelFlow.ModeTime_EdgeId_OdIndex[(ModeIndex, TimeIndex)].Values.ToList();

            var n = 0;
            gFunctionValue[0] = 0;
            for (int i = 0; i < TargetIndices.Count; i++)
            {
                var index = TargetIndices[i];
                var targetFlowCount = TargetFlowCounts[i];
                var odListAtEdge = edgeOdLists[index];
                if (odListAtEdge != null && odListAtEdge.Count > 0)
                {
                    // Edge flow is the sum over its OD pairs of base population plus coefficient.
                    // For pairs (0,1) and (2,1) with populations 10 and 5 and coefficients 3 and
                    // 2, the flow is 20, and a target of 25 adds 5 to the objective.
                    var flowCount = odListAtEdge.Select(x => ODMatrix.ODMatrix[AllBlocks[x.originIndex]][AllBlocks[x.destinationIndex]].GetTotalPopulation([ModeIndex], [TimeIndex]) + OdCalibration.GetCoefficient(ModeIndex, TimeIndex, x.originIndex, x.destinationIndex)).Sum();
                    gFunctionValue[0] += Math.Abs(targetFlowCount - flowCount);
                    n++;
                }
            }
            // Only the first objective is written, so numberOfObj must be at least 1. Edges with
            // no OD pairs add nothing.
            solution.Objective[0] = gFunctionValue[0];
        }
    }
}
