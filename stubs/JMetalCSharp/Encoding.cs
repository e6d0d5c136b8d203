// Stands in for JMetalCSharp's real solution types (Real, BinaryReal, ArrayReal): each makes one
// real variable per problem variable, drawn uniformly between its limits.
using System;

namespace JMetalCSharp.Encoding.SolutionType
{
    public class RealSolutionType : JMetalCSharp.Core.SolutionType
    {
        public RealSolutionType(JMetalCSharp.Core.Problem problem) : base(problem) { }

        public override double[] CreateVariables(Random random)
        {
            var p = Problem;
            var x = new double[p.NumberOfVariables];
            for (int i = 0; i < x.Length; i++)
                x[i] = p.LowerLimit[i] + random.NextDouble() * (p.UpperLimit[i] - p.LowerLimit[i]);
            return x;
        }
    }

    /// <summary>Binary-coded reals are held as plain reals here.</summary>
    public class BinaryRealSolutionType : RealSolutionType
    {
        public BinaryRealSolutionType(JMetalCSharp.Core.Problem problem) : base(problem) { }
    }

    public class ArrayRealSolutionType : RealSolutionType
    {
        public ArrayRealSolutionType(JMetalCSharp.Core.Problem problem) : base(problem) { }
    }
}
