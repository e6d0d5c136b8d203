// Stands in for JMetalCSharp's core types (Problem, Solution, SolutionSet, SolutionType, Operator):
// real-coded solutions and the sets NSGA-II works on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JMetalCSharp.Core
{
    public abstract class Problem
    {
        public int NumberOfVariables { get; set; }
        public int NumberOfObjectives { get; set; }
        public int NumberOfConstraints { get; set; }
        public string ProblemName { get; set; }
        public double[] LowerLimit { get; set; }
        public double[] UpperLimit { get; set; }
        public SolutionType SolutionType { get; set; }

        /// <summary>Fills solution.Objective (values to minimise).</summary>
        public abstract void Evaluate(Solution solution);
    }

    /// <summary>Makes the decision variables of a new solution.</summary>
    public abstract class SolutionType
    {
        protected SolutionType(Problem problem)
        {
            Problem = problem;
        }

        public Problem Problem { get; }

        public abstract double[] CreateVariables(Random random);
    }

    public class Solution
    {
        public Solution(Problem problem, Random random)
        {
            Problem = problem;
            Variables = problem.SolutionType.CreateVariables(random);
            Objective = new double[problem.NumberOfObjectives];
        }

        public Solution(Solution other)
        {
            Problem = other.Problem;
            Variables = (double[])other.Variables.Clone();
            Objective = (double[])other.Objective.Clone();
            Rank = other.Rank;
            CrowdingDistance = other.CrowdingDistance;
        }

        public Problem Problem { get; }
        public double[] Variables { get; }
        public double[] Objective { get; }
        /// <summary>Index of the non-dominated front the solution lies on (0 is the best).</summary>
        public int Rank { get; set; }
        public double CrowdingDistance { get; set; }

        /// <summary>True when this is no worse in every objective and better in one.</summary>
        public bool Dominates(Solution other)
        {
            bool better = false;
            for (int i = 0; i < Objective.Length; i++)
            {
                if (Objective[i] > other.Objective[i]) return false;
                if (Objective[i] < other.Objective[i]) better = true;
            }
            return better;
        }
    }

    public class SolutionSet
    {
        private readonly List<Solution> solutions = new List<Solution>();

        public int Count => solutions.Count;
        public Solution this[int i] => solutions[i];
        public void Add(Solution solution) => solutions.Add(solution);

        /// <summary>Each solution's objective values, one row per solution.</summary>
        public double[][] GetObjectives() => solutions.Select(s => (double[])s.Objective.Clone()).ToArray();

        /// <summary>One line per solution: every variable followed by a space.</summary>
        public string VariablesToString() => string.Concat(solutions.Select(s => Line(s.Variables) + "\n"));

        public void PrintVariablesToFile(string path) => Write(path, solutions, s => s.Variables);
        public void PrintObjectivesToFile(string path) => Write(path, solutions, s => s.Objective);
        // Problems here have no constraints, so every solution is feasible.
        public void PrintFeasibleVAR(string path) => PrintVariablesToFile(path);
        public void PrintFeasibleFUN(string path) => PrintObjectivesToFile(path);

        private static string Line(double[] values) => string.Concat(values.Select(v => v.ToString("R") + " "));

        private static void Write(string path, IEnumerable<Solution> solutions, Func<Solution, double[]> values)
        {
            File.WriteAllLines(path, solutions.Select(s => string.Concat(values(s).Select(v => v.ToString("R", CultureInfo.InvariantCulture) + " "))));
        }
    }

    /// <summary>An operator of the algorithm, set up from named parameters.</summary>
    public abstract class Operator
    {
        protected Operator(Dictionary<string, object> parameters)
        {
            Parameters = parameters ?? new Dictionary<string, object>();
        }

        protected Dictionary<string, object> Parameters { get; }

        protected double GetDouble(string name, double fallback) =>
            Parameters.TryGetValue(name, out var v) && v != null ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : fallback;

        public abstract object Execute(object obj, Random random);
    }
}
