// Stands in for JMetalCSharp's NSGA-II: the elitist non-dominated sorting genetic algorithm.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JMetalCSharp.Core;

namespace JMetalCSharp.Metaheuristics.NSGAII
{
    public class NSGAII
    {
        private readonly Problem problem;
        private readonly Dictionary<string, object> inputParameters = new Dictionary<string, object>();
        private readonly Dictionary<string, Operator> operators = new Dictionary<string, Operator>();
        private readonly Random random = new Random();

        public NSGAII(Problem problem)
        {
            this.problem = problem;
        }

        public void SetInputParameter(string name, object value) => inputParameters[name] = value;

        /// <summary>Names used: "crossover", "mutation" and "selection".</summary>
        public void AddOperator(string name, Operator op) => operators[name] = op;

        /// <summary>
        /// Evolves a population of "populationSize" solutions until "maxEvaluations" evaluations
        /// are spent and returns its non-dominated front, one solution per distinct objective
        /// vector.
        /// </summary>
        public SolutionSet Execute()
        {
            int size = Convert.ToInt32(inputParameters["populationSize"], CultureInfo.InvariantCulture);
            int maxEvaluations = Convert.ToInt32(inputParameters["maxEvaluations"], CultureInfo.InvariantCulture);
            var crossover = operators["crossover"];
            var mutation = operators["mutation"];
            var selection = operators["selection"];

            var population = new List<Solution>();
            int evaluations = 0;
            for (int i = 0; i < size; i++)
            {
                var s = new Solution(problem, random);
                problem.Evaluate(s);
                evaluations++;
                population.Add(s);
            }
            Rank(population);

            while (evaluations < maxEvaluations)
            {
                var parents = ToSet(population);
                var offspring = new List<Solution>();
                while (offspring.Count < size && evaluations < maxEvaluations)
                {
                    var p1 = (Solution)selection.Execute(parents, random);
                    var p2 = (Solution)selection.Execute(parents, random);
                    foreach (var child in (Solution[])crossover.Execute(new[] { p1, p2 }, random))
                    {
                        mutation.Execute(child, random);
                        problem.Evaluate(child);
                        evaluations++;
                        offspring.Add(child);
                    }
                }

                // Elitism: the next population is the best of parents and children together,
                // front by front, with the last front cut by crowding distance.
                var fronts = Rank(population.Concat(offspring).ToList());
                population = new List<Solution>();
                foreach (var front in fronts)
                {
                    if (population.Count + front.Count <= size) population.AddRange(front);
                    else
                    {
                        population.AddRange(front.OrderByDescending(s => s.CrowdingDistance).Take(size - population.Count));
                        break;
                    }
                }
            }

            var best = new SolutionSet();
            // Duplicate objective vectors are dropped here, so this stub can return fewer
            // solutions than the first front holds. JMetalCSharp returns the whole first front of
            // the final ranking.
            var seen = new HashSet<string>();
            foreach (var s in Rank(population)[0])
                if (seen.Add(string.Join(" ", s.Objective.Select(o => o.ToString("R", CultureInfo.InvariantCulture)))))
                    best.Add(s);
            return best;
        }

        private static SolutionSet ToSet(IEnumerable<Solution> solutions)
        {
            var set = new SolutionSet();
            foreach (var s in solutions) set.Add(s);
            return set;
        }

        /// <summary>
        /// Sorts the solutions into non-dominated fronts (setting Rank) and sets each one's
        /// crowding distance within its front.
        /// </summary>
        private static List<List<Solution>> Rank(List<Solution> solutions)
        {
            int n = solutions.Count;
            var dominatedBy = new int[n];
            var dominates = new List<int>[n];
            var fronts = new List<List<Solution>>();
            var current = new List<int>();
            for (int p = 0; p < n; p++)
            {
                dominates[p] = new List<int>();
                for (int q = 0; q < n; q++)
                {
                    if (p == q) continue;
                    if (solutions[p].Dominates(solutions[q])) dominates[p].Add(q);
                    else if (solutions[q].Dominates(solutions[p])) dominatedBy[p]++;
                }
                if (dominatedBy[p] == 0) current.Add(p);
            }
            for (int rank = 0; current.Count > 0; rank++)
            {
                var next = new List<int>();
                foreach (int p in current)
                {
                    solutions[p].Rank = rank;
                    foreach (int q in dominates[p])
                        if (--dominatedBy[q] == 0) next.Add(q);
                }
                var front = current.Select(i => solutions[i]).ToList();
                SetCrowdingDistance(front);
                fronts.Add(front);
                current = next;
            }
            return fronts;
        }

        // The sum over objectives of the normalised gap between each solution's neighbours; the
        // ends of each objective's range get an infinite distance.
        private static void SetCrowdingDistance(List<Solution> front)
        {
            foreach (var s in front) s.CrowdingDistance = 0;
            if (front.Count < 3)
            {
                foreach (var s in front) s.CrowdingDistance = double.PositiveInfinity;
                return;
            }
            int objectives = front[0].Objective.Length;
            for (int m = 0; m < objectives; m++)
            {
                var sorted = front.OrderBy(s => s.Objective[m]).ToList();
                double min = sorted[0].Objective[m], max = sorted[sorted.Count - 1].Objective[m];
                sorted[0].CrowdingDistance = double.PositiveInfinity;
                sorted[sorted.Count - 1].CrowdingDistance = double.PositiveInfinity;
                if (max - min <= 0) continue;
                for (int i = 1; i < sorted.Count - 1; i++)
                    sorted[i].CrowdingDistance += (sorted[i + 1].Objective[m] - sorted[i - 1].Objective[m]) / (max - min);
            }
        }
    }
}
