/*
 * Runs three calibrations, per origin, per OD pair and per origin and activity pair, with the
 * jMetal NSGA-II optimizer, and returns the coefficients through an out parameter. Each method
 * builds a single-objective problem with Real encoding, sets population size and evaluation
 * budget, attaches SBX crossover, polynomial mutation and binary tournament selection, and
 * executes. The parsed values are then mapped by position onto the problem's own variable list, so
 * that list's order must match the order the problem uses for its variables.
 */
using JMetalCSharp.Core;
using JMetalCSharp.Metaheuristics.NSGAII;
using JMetalCSharp.Operators.Crossover;
using JMetalCSharp.Operators.Mutation;
using JMetalCSharp.Operators.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process
{
    public static class CalibrationExtensions
    {
        public static SolutionSet RunPopulationCalibration(
            List<Location> allBlocks,
            PrisarixODMatrix odMatrix,
            PrisarixTravelFlow travelFlow,
            int modeIndex,
            int timeIndex,
            List<int> targetIndices,
            List<double> targetFlowCounts,
            out PopulationCalibration popCalibration)
        {
            var problem = new PopulationCalibrationProblem("Real", 1, 1000, allBlocks, odMatrix, travelFlow, modeIndex, timeIndex, targetIndices, targetFlowCounts);
            var algorithm = new NSGAII(problem);

            // Algorithm parameters
            algorithm.SetInputParameter("populationSize", 100);
            // At 100 solutions per generation, 25,000 evaluations is about 250 generations.
            algorithm.SetInputParameter("maxEvaluations", 25000);

            // Mutation and Crossover
            Dictionary<string, Object> crossoverParameters = new Dictionary<string, object>();
            // All three runs use probability 0.9 and distribution index 20 for both crossover and
            // mutation.
            crossoverParameters.Add("probability", 0.9);
            crossoverParameters.Add("distributionIndex", 20.0);
            Crossover crossover = new SBXCrossover(crossoverParameters);
            algorithm.AddOperator("crossover", crossover);

            Dictionary<string, Object> mutationParameters = new Dictionary<string, Object>();
            mutationParameters.Add("probability", 0.9);
            mutationParameters.Add("distributionIndex", 20.0);
            Mutation mutation = new PolynomialMutation(mutationParameters);
            algorithm.AddOperator("mutation", mutation);

            Dictionary<string, Object> selectionParameters = new Dictionary<string, object>();
            selectionParameters.Add("min", 0.0);
            selectionParameters.Add("max", 0.0);
            Selection selection = new JMetalCSharp.Operators.Selection.BinaryTournament2(selectionParameters);
            algorithm.AddOperator("selection", selection);

            // Execute calls the problem's Evaluate for each candidate and returns only when the
            // evaluation budget is spent.
            var population = algorithm.Execute();

            // The variable string is split on spaces and its last piece dropped; of the rest only
            // the first NumberOfVariables values are kept, parsed with the current culture's
            // number format.
            var allPopulations = population.VariablesToString().Split(' ');
            var popCoefs = allPopulations.Take(allPopulations.Length - 1).Take(problem.NumberOfVariables).Select(x => Convert.ToDouble(x)).ToList();

            popCalibration = new PopulationCalibration();
            {
                // Coefficient k is stored for origin UniqueOriginList[k], so that list must follow
                // the problem's variable order.
                for (int iAddr = 0; iAddr < popCoefs.Count; iAddr++)
                {
                    var originId = problem.UniqueOriginList[iAddr];
                    popCalibration.SetCoefficient(modeIndex, timeIndex, originId, popCoefs[iAddr]);
                }
            }

            return population;
        }

        public static SolutionSet RunOdCalibration(
            List<Location> allBlocks,
            PrisarixODMatrix odMatrix,
            PrisarixTravelFlow travelFlow,
            int modeIndex,
            int timeIndex,
            List<int> targetIndices,
            List<double> targetFlowCounts,
            out ODCalibration odCalibration)
        {
            // The OD run searches with a 200 bound passed to its problem, and a wider budget
            // below.
            var problem = new OdCalibrationProblem("Real", 1, 200, allBlocks, odMatrix, travelFlow, modeIndex, timeIndex, targetIndices, targetFlowCounts);
            var algorithm = new NSGAII(problem);

            // Algorithm parameters
            algorithm.SetInputParameter("populationSize", 500);
            // 100,000 evaluations at 500 per generation is about 200 generations.
            algorithm.SetInputParameter("maxEvaluations", 100000);

            // Mutation and Crossover
            Dictionary<string, Object> crossoverParameters = new Dictionary<string, object>();
            crossoverParameters.Add("probability", 0.9);
            crossoverParameters.Add("distributionIndex", 20.0);
            Crossover crossover = new SBXCrossover(crossoverParameters);
            algorithm.AddOperator("crossover", crossover);

            Dictionary<string, Object> mutationParameters = new Dictionary<string, Object>();
            mutationParameters.Add("probability", 0.9);
            mutationParameters.Add("distributionIndex", 20.0);
            Mutation mutation = new PolynomialMutation(mutationParameters);
            algorithm.AddOperator("mutation", mutation);

            Dictionary<string, Object> selectionParameters = new Dictionary<string, object>();
            selectionParameters.Add("min", 0.0);
            selectionParameters.Add("max", 0.0);
            Selection selection = new JMetalCSharp.Operators.Selection.BinaryTournament2(selectionParameters);
            algorithm.AddOperator("selection", selection);

            var population = algorithm.Execute();


            var allPopulations = population.VariablesToString().Split(' ');
            var odCoefs = allPopulations.Take(allPopulations.Length - 1).Take(problem.NumberOfVariables).Select(x => Convert.ToDouble(x)).ToList();

            odCalibration = new ODCalibration();
            {
                for (int iAddr = 0; iAddr < odCoefs.Count; iAddr++)
                {
                    // Each value is keyed by the origin and destination pair at the same position
                    // in UniqueOdList.
                    var (originId, destId) = problem.UniqueOdList[iAddr];
                    odCalibration.SetCoefficient(modeIndex, timeIndex, originId, destId, odCoefs[iAddr]);
                }
            }

            return population;
        }

        public static SolutionSet RunActivityCalibration(
            List<Location> allBlocks,
            PrisarixODMatrix odMatrix,
            PrisarixTravelFlow travelFlow,
            int modeIndex,
            int timeIndex,
            List<int> targetIndices,
            List<double> targetFlowCounts,
            out ActivityCalibration calibration)
        {
            // This problem orders its variables origin-major over every activity pair, so the
            // parsed values follow Unique_OriginODActivity_List.
            var problem = new ActivityCalibrationProblem("Real", 1, 10, allBlocks, odMatrix, travelFlow, modeIndex, timeIndex, targetIndices, targetFlowCounts);
            var algorithm = new NSGAII(problem);

            // Algorithm parameters
            algorithm.SetInputParameter("populationSize", 100);
            // 50,000 evaluations at 100 per generation is about 500 generations.
            algorithm.SetInputParameter("maxEvaluations", 50000);

            // Mutation and Crossover
            Dictionary<string, Object> crossoverParameters = new Dictionary<string, object>();
            crossoverParameters.Add("probability", 0.9);
            crossoverParameters.Add("distributionIndex", 20.0);
            Crossover crossover = new SBXCrossover(crossoverParameters);
            algorithm.AddOperator("crossover", crossover);

            Dictionary<string, Object> mutationParameters = new Dictionary<string, Object>();
            mutationParameters.Add("probability", 0.9);
            mutationParameters.Add("distributionIndex", 20.0);
            Mutation mutation = new PolynomialMutation(mutationParameters);
            algorithm.AddOperator("mutation", mutation);

            Dictionary<string, Object> selectionParameters = new Dictionary<string, object>();
            selectionParameters.Add("min", 0.0);
            selectionParameters.Add("max", 0.0);
            Selection selection = new JMetalCSharp.Operators.Selection.BinaryTournament2(selectionParameters);
            algorithm.AddOperator("selection", selection);

            var population = algorithm.Execute();

            var allPopulations = population.VariablesToString().Split(' ');
            var odCoefs = allPopulations.Take(allPopulations.Length - 1).Take(problem.NumberOfVariables).Select(x => Convert.ToDouble(x)).ToList();

            // A new ActivityCalibration is built here; problem.calibration keeps what the last
            // evaluation wrote and is not returned.
            calibration = new ActivityCalibration();
            {
                for (int iAddr = 0; iAddr < odCoefs.Count; iAddr++)
                {
                    // The second tuple item is the activity-pair index from the problem's list,
                    // held under the name destId.
                    var (originId, destId) = problem.Unique_OriginODActivity_List[iAddr];
                    calibration.SetCoefficient(modeIndex, timeIndex, originId, destId, odCoefs[iAddr]);
                }
            }

            // The full solution set is returned alongside the out coefficients, so callers can
            // inspect the objective values.
            return population;
        }
    }
}
