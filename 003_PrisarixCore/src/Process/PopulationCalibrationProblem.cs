/*
 * Defines a JMetal optimisation problem that calibrates flows per origin rather than per OD pair,
 * for one mode and time slot. The constructor collects the distinct origins of the OD pairs on the
 * target edges and gives each one a bounded variable. Evaluate stores each variable as that
 * origin's coefficient in PopulationCalibration and spreads it over the origin's pairs in
 * proportion to their share of the origin's population. It then sums the adjusted flows on each
 * target edge and scores the total absolute gap to the target counts.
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
    public class PopulationCalibrationProblem : Problem
    {
        /// <summary>
        /// Variable i of each solution is the coefficient for origin UniqueOriginList[i].
        /// </summary>
        public List<int> UniqueOriginList;
        public PopulationCalibration calibration;
        List<Location> AllBlocks = new List<Location>();
        PrisarixODMatrix ODMatrix = new PrisarixODMatrix();
        PrisarixTravelFlow TravelFlow = new PrisarixTravelFlow();
        int ModeIndex = -1;
        int TimeIndex = -1;
        List<int> TargetIndices = new List<int>();
        List<double> TargetFlowCounts = new List<double>();


        public PopulationCalibrationProblem(string solutionType,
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
            calibration = new PopulationCalibration();

            // 1. 找出关联的OD对（去重）
            var edgeOdLists = TravelFlow.ModeTime_EdgeId_OdIndex[(modeIndex, timeIndex)].Values.ToList();
            var odList = new List<int>();
            foreach (var index in TargetIndices)
            {
                if (edgeOdLists[index] != null)
                {
                    var odListAtEdge = edgeOdLists[index];
                    // Only origins are kept, so every pair leaving one origin shares a single
                    // variable.
                    odList.AddRange(odListAtEdge.Select(x=>x.originIndex));
                }
            }
            UniqueOriginList = odList.Distinct().ToList();

            // 2. 初始化优化参数
            NumberOfVariables = UniqueOriginList.Count;
            NumberOfObjectives = numberOfObj;
            NumberOfConstraints = 0;
            ProblemName = this.GetType().Name;

            UpperLimit = new double[NumberOfVariables];
            LowerLimit = new double[NumberOfVariables];
            for (int i = 0; i < NumberOfVariables; i++)
            {
                LowerLimit[i] = 0;
                // Bounds start at 0, so a coefficient can only raise an origin's flows.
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
                // An unknown solution type ends the whole process with exit code -1.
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
                var originIndex = UniqueOriginList[i];
                calibration.SetCoefficient(ModeIndex, TimeIndex, originIndex, xFunctionValue[i]);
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
                    var flowCount = odListAtEdge.Select(x =>
                    {
                        // An origin with zero total population contributes nothing, which also
                        // keeps the ratio below from dividing by zero.
                        var originPopulation = ODMatrix.GetPopulationByOrigin(AllBlocks[x.originIndex], [ModeIndex], [TimeIndex]);
                        if (originPopulation == 0) return 0d;
                        var travelTimeAllocation = ODMatrix.ODMatrix[AllBlocks[x.originIndex]][AllBlocks[x.destinationIndex]].GetTotalPopulation([ModeIndex], [TimeIndex]);

                        var allocationRatio = travelTimeAllocation / originPopulation;
                        // Pairs holding under 1% of their origin's population keep their base
                        // value. With an origin of 200, a pair of 1 has ratio 0.005 and stays at
                        // 1.
                        if (allocationRatio < 0.01) return travelTimeAllocation; //比值很小，不调整

                        // The coefficient is split by share. For an origin of 200 and a pair of
                        // 50, the ratio is 0.25, so a coefficient of 40 gives 50 + 10 = 60.
                        var coefValue = calibration.GetCoefficient(ModeIndex, TimeIndex, x.originIndex)* allocationRatio;
                        return travelTimeAllocation + coefValue;
                    }).Sum();
                    gFunctionValue[0] += Math.Abs(targetFlowCount - flowCount);
                    n++;
                }
            }
            // Only the first objective is written, and edges with no OD pairs add nothing to it.
            solution.Objective[0] = gFunctionValue[0];
        }


    }
}
