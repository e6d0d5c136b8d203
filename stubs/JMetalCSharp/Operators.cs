// Stands in for JMetalCSharp's operators: SBX crossover, polynomial mutation and binary
// tournament selection on real-coded solutions.
using System;
using System.Collections.Generic;
using JMetalCSharp.Core;

namespace JMetalCSharp.Operators.Crossover
{
    /// <summary>Takes two parent solutions (Solution[]) and returns two children.</summary>
    public abstract class Crossover : Operator
    {
        protected Crossover(Dictionary<string, object> parameters) : base(parameters) { }
    }

    /// <summary>
    /// Simulated binary crossover: with the given probability each variable of the children is
    /// spread around the parents' values, closer to them the larger the distribution index.
    /// </summary>
    public class SBXCrossover : Crossover
    {
        private const double Eps = 1e-14;
        private readonly double probability, eta;

        public SBXCrossover(Dictionary<string, object> parameters) : base(parameters)
        {
            probability = GetDouble("probability", 0.9);
            eta = GetDouble("distributionIndex", 20.0);
        }

        public override object Execute(object obj, Random random)
        {
            var parents = (Solution[])obj;
            var c1 = new Solution(parents[0]);
            var c2 = new Solution(parents[1]);
            if (random.NextDouble() > probability) return new[] { c1, c2 };
            var lower = c1.Problem.LowerLimit;
            var upper = c1.Problem.UpperLimit;
            for (int i = 0; i < c1.Variables.Length; i++)
            {
                double x1 = parents[0].Variables[i], x2 = parents[1].Variables[i];
                if (random.NextDouble() > 0.5 || Math.Abs(x1 - x2) <= Eps) continue;
                double y1 = Math.Min(x1, x2), y2 = Math.Max(x1, x2), lo = lower[i], hi = upper[i];
                double u = random.NextDouble();
                double a = Spread(u, 1.0 + 2.0 * (y1 - lo) / (y2 - y1));
                double b = Spread(u, 1.0 + 2.0 * (hi - y2) / (y2 - y1));
                double v1 = Clamp(0.5 * (y1 + y2 - a * (y2 - y1)), lo, hi);
                double v2 = Clamp(0.5 * (y1 + y2 + b * (y2 - y1)), lo, hi);
                if (random.NextDouble() <= 0.5) { var t = v1; v1 = v2; v2 = t; }
                c1.Variables[i] = v1;
                c2.Variables[i] = v2;
            }
            return new[] { c1, c2 };
        }

        // The spread factor for a random u, with the probability beyond a bound folded back in.
        private double Spread(double u, double beta)
        {
            double alpha = 2.0 - Math.Pow(beta, -(eta + 1.0));
            return u <= 1.0 / alpha
                ? Math.Pow(u * alpha, 1.0 / (eta + 1.0))
                : Math.Pow(1.0 / (2.0 - u * alpha), 1.0 / (eta + 1.0));
        }

        internal static double Clamp(double v, double lo, double hi) => v < lo ? lo : v > hi ? hi : v;
    }
}

namespace JMetalCSharp.Operators.Mutation
{
    /// <summary>Changes one solution in place and returns it.</summary>
    public abstract class Mutation : Operator
    {
        protected Mutation(Dictionary<string, object> parameters) : base(parameters) { }
    }

    /// <summary>
    /// Polynomial mutation: each variable, with the given probability, moves by a random step
    /// that is small most of the time (the larger the distribution index, the smaller) and stays
    /// within its limits.
    /// </summary>
    public class PolynomialMutation : Mutation
    {
        private readonly double probability, eta;

        public PolynomialMutation(Dictionary<string, object> parameters) : base(parameters)
        {
            probability = GetDouble("probability", 0.1);
            eta = GetDouble("distributionIndex", 20.0);
        }

        public override object Execute(object obj, Random random)
        {
            var s = (Solution)obj;
            for (int i = 0; i < s.Variables.Length; i++)
            {
                if (random.NextDouble() > probability) continue;
                double lo = s.Problem.LowerLimit[i], hi = s.Problem.UpperLimit[i], y = s.Variables[i];
                if (hi <= lo) continue;
                double d1 = (y - lo) / (hi - lo), d2 = (hi - y) / (hi - lo), u = random.NextDouble(), pow = 1.0 / (eta + 1.0), dq;
                if (u <= 0.5)
                    dq = Math.Pow(2.0 * u + (1.0 - 2.0 * u) * Math.Pow(1.0 - d1, eta + 1.0), pow) - 1.0;
                else
                    dq = 1.0 - Math.Pow(2.0 * (1.0 - u) + 2.0 * (u - 0.5) * Math.Pow(1.0 - d2, eta + 1.0), pow);
                s.Variables[i] = Crossover.SBXCrossover.Clamp(y + dq * (hi - lo), lo, hi);
            }
            return s;
        }
    }
}

namespace JMetalCSharp.Operators.Selection
{
    /// <summary>Picks one solution of a SolutionSet.</summary>
    public abstract class Selection : Operator
    {
        protected Selection(Dictionary<string, object> parameters) : base(parameters) { }
    }

    /// <summary>
    /// Binary tournament: of two solutions drawn at random, the one on the better front wins, then
    /// the one in the less crowded place, else either at random.
    /// </summary>
    public class BinaryTournament2 : Selection
    {
        public BinaryTournament2(Dictionary<string, object> parameters) : base(parameters) { }

        public override object Execute(object obj, Random random)
        {
            var set = (SolutionSet)obj;
            var a = set[random.Next(set.Count)];
            if (set.Count == 1) return a;
            int j;
            do j = random.Next(set.Count); while (set[j] == a);
            var b = set[j];
            if (a.Rank != b.Rank) return a.Rank < b.Rank ? a : b;
            if (a.CrowdingDistance != b.CrowdingDistance) return a.CrowdingDistance > b.CrowdingDistance ? a : b;
            return random.NextDouble() < 0.5 ? a : b;
        }
    }
}
