/*
 * Fits adjustment coefficients, one per origin and activity pair, so that modeled flow on chosen
 * travel-flow edges matches observed counts, as a single-objective problem for the jMetal
 * optimizer. The constructor collects the origins of every OD pair on the target edges and builds
 * the variable list from them. Evaluate writes a candidate's variables into the shared calibration
 * object, then sums the absolute gap between each observed count and the adjusted OD population on
 * that edge. GetCalibratedPopulation reads those coefficients back, so they must be set before any
 * edge is scored.
 */
using JMetalCSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using static Prisarix.Core.Data.Key;

namespace Prisarix.Core.Process
{
    public class ActivityCalibrationProblem : JMetalCSharp.Core.Problem
    {
        /// <summary>
        /// Overwritten on every Evaluate call, so it holds the coefficients of the solution
        /// evaluated last, not necessarily the best one.
        /// </summary>
        public Prisarix.Core.Data.ActivityCalibration calibration;

        private List<Location> allBlocks = new List<Location>();
        private PrisarixODMatrix odMatrix = new PrisarixODMatrix();
        private PrisarixTravelFlow travelFlow = new PrisarixTravelFlow();
        private int modeIndex = -1;
        private int timeIndex = -1;
        /// <summary>
        /// Parallel lists: targetIndices[k] is a position in this mode and time's edge list, and
        /// targetFlowCounts[k] is the observed count for that edge.
        /// </summary>
        private List<int> targetIndices = new List<int>();
        private List<double> targetFlowCounts = new List<double>();

        /// <summary>
        /// Origin ids are used as indices into allBlocks by GetCalibratedPopulation.
        /// </summary>
        public List<int> UniqueOriginList;
        public List<(int, int)> Unique_OriginODActivity_List;


        public ActivityCalibrationProblem(string solutionType,
            int numberOfObj,
            double coefUpperBound,
            List<Location> allBlocks,
            PrisarixODMatrix odMatrix,
            PrisarixTravelFlow travelFlow,
            int modeIndex,
            int timeIndex,
            List<int> targetIndices,
            List<double> targetFlowCounts)
        {
            this.allBlocks = allBlocks;
            this.odMatrix = odMatrix;
            this.travelFlow = travelFlow;
            this.modeIndex = modeIndex;
            this.timeIndex = timeIndex;
            this.targetIndices = targetIndices;
            this.targetFlowCounts = targetFlowCounts;

            this.calibration = new ActivityCalibration();

            // The dictionary's values become a list, so target indices are positions in this list
            // rather than keys; Evaluate rebuilds it the same way.
            var edgeMap = this.travelFlow.ModeTime_EdgeId_OdIndex[(this.modeIndex, this.timeIndex)].Values.ToList();

            // find out origins of interested target segments
            HashSet<int> originSet = new HashSet<int>();
            foreach (var i in this.targetIndices)
            {
                // Edges with no OD list add no origins, and an origin seen on several edges is
                // kept once by the set.
                if (edgeMap[i] != null)
                {
                    foreach (var oid in edgeMap[i].Select(p => p.Item1))
                    {
                        originSet.Add(oid);
                    }
                }
            }
            UniqueOriginList = originSet.ToList();
            Unique_OriginODActivity_List = new List<(int, int)>();
            // Variables are origin-major: with A activity pairs, variable i belongs to origin
            // UniqueOriginList[i / A] and pair i % A.
            foreach (var origin in UniqueOriginList)
            {
                for (int activityType = 0; activityType < COUNT_OF_ACTIVITY_TYPES * COUNT_OF_ACTIVITY_TYPES; activityType++) //  from 0 until 49
                {
                    Unique_OriginODActivity_List.Add((origin, activityType));
                }
            }


            int i1;
            NumberOfVariables = Unique_OriginODActivity_List.Count;
            NumberOfObjectives = numberOfObj;
            NumberOfConstraints = 0;
            ProblemName = "Build into jMetalCSharp library DTLZ";

            UpperLimit = new double[NumberOfVariables];
            LowerLimit = new double[NumberOfVariables];
            for (i1 = 0; i1 < NumberOfVariables; i1++)
            {
                // Every coefficient is searched between 0.1 and coefUpperBound.
                LowerLimit[i1] = 0.1;
                UpperLimit[i1] = coefUpperBound;
            }

            if (solutionType == "BinaryReal")
            {
                SolutionType = new JMetalCSharp.Encoding.SolutionType.BinaryRealSolutionType(this);
            }
            else if (solutionType == "Real")
            {
                SolutionType = new JMetalCSharp.Encoding.SolutionType.RealSolutionType(this);
            }
            else if (solutionType == "ArrayReal")
            {
                SolutionType = new JMetalCSharp.Encoding.SolutionType.ArrayRealSolutionType(this);
            }
            else
            {
                // An unknown type ends the whole process instead of throwing.
                Console.WriteLine("Error: solution type " + solutionType + " invalid");
                JMetalCSharp.Utils.Logger.Log.Error("Error: solution type " + solutionType + " invalid");
                Environment.Exit(-1);
            }


        }
        public override void Evaluate(JMetalCSharp.Core.Solution solution)
        {
            JMetalCSharp.Utils.Wrapper.XReal x = new JMetalCSharp.Utils.Wrapper.XReal(solution);
            double[] fitness = new double[NumberOfObjectives];

            double[] xreal = new double[NumberOfVariables];


            // All coefficients are stored before any edge is scored, because
            // GetCalibratedPopulation reads them back.
            for (int i = 0; i < NumberOfVariables; i++)
            {
                xreal[i] = x.GetValue(i);

                var (originId, activityType) = this.Unique_OriginODActivity_List[i];
                calibration.SetCoefficient(this.modeIndex, this.timeIndex, originId, activityType, xreal[i]);
            }

            var edgeMap = this.travelFlow.ModeTime_EdgeId_OdIndex[(this.modeIndex, this.timeIndex)].Values.ToList();
            /*          
             *          origin1 //////      
             *             |            /------//destinationX
             *             |           /
             *             |          /
             *             |         /
             *             |        /
             *             |       /
             *             |      /
             *             |     /-------// destinationY
             *             |    /
             *             | ///
             *     origin2 edge              //destinationZ
             * */
            var calibrationError = 0.0;
            int edgeCount = 0;
            for (int i2 = 0; i2 < targetIndices.Count(); i2++)
            {
                var edgeIndex = targetIndices[i2];
                var odPairs = edgeMap[edgeIndex];

                // possibly missing
                if (odPairs == null || odPairs.Count == 0)
                {
                    continue; 
                }

                // total calibrated population of od pairs on this edge
                var calibratedPopulation = odPairs.Sum(odPair => GetCalibratedPopulation(odPair));

                // The count is indexed by i2, the position in targetIndices, not by edgeIndex.
                // Example: targets 50 and 30 against calibrated 45 and 36 give 5 + 6 = 11.
                calibrationError += Math.Abs(this.targetFlowCounts[i2] - calibratedPopulation); // absolute difference
                edgeCount = edgeCount + 1;

            }
            // Only the first objective is written, and the error is a plain sum over edges, not a
            // mean.
            solution.Objective[0] = calibrationError;

        }

        /// <summary>
        /// Sums over all activity pairs the OD population plus the origin's coefficient scaled by
        /// this OD's share of the origin total. Example: OD 20, origin total 100, coefficient 5
        /// gives portion 0.2, adjustment 1, contribution 21.
        /// </summary>
        private double GetCalibratedPopulation((int, int) odPair)
        {
            double population = 0.0;
            for (int activityType = 0; activityType < COUNT_OF_ACTIVITY_TYPES * COUNT_OF_ACTIVITY_TYPES; activityType++)
            {
                // The activity-pair index is from * COUNT_OF_ACTIVITY_TYPES + to.
                var key = (this.modeIndex, this.timeIndex, activityType / COUNT_OF_ACTIVITY_TYPES, activityType % COUNT_OF_ACTIVITY_TYPES);
                var originPairs = this.odMatrix.ODMatrix[this.allBlocks[odPair.Item1]].Values;
                // Key presence is tested on the origin's first destination entry only; the sum
                // below then reads that key from every entry.
                if (originPairs.First().PopulationBy_Mode_TimeOfDay_From_To.ContainsKey(key))
                {
                    double originPopulation = originPairs.Sum(p => p.PopulationBy_Mode_TimeOfDay_From_To[key]);
                    // A zero origin total skips the pair, avoiding division by zero in the share.
                    if (originPopulation != 0)
                    {
                        double odPopulation = this.odMatrix.ODMatrix[this.allBlocks[odPair.Item1]][this.allBlocks[odPair.Item2]].PopulationBy_Mode_TimeOfDay_From_To[key];
                        double portion = odPopulation / originPopulation;
                        double adjustment = calibration.GetCoefficient(this.modeIndex, this.timeIndex, odPair.Item1, activityType) * portion;
                        population += odPopulation + adjustment;
                    }
                }
            }
            return population;
        }
    }
}
