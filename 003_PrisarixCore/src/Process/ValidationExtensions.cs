/*
 * Measures how far apart two discrete distributions are, using the square root of the
 * Jensen-Shannon divergence computed with natural logarithms.
 */
using System;
using MongoDB.Driver;
using Microsoft.Data.Analysis;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Process
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// Adding 0.00001 to both sides keeps entries of 0 from giving log(0) or a division by
        /// zero. A term with p[i] = 0 still contributes 0, and q must be at least as long as p.
        /// </summary>
        private static double KullbackLeiblerDivergence(double[] p, double[] q)
        {
            double result = 0.0;

            for (int i = 0; i < p.Length; i++)
            {
                result += p[i] * Math.Log((p[i] + 0.00001) / (q[i] + 0.00001));
            }

            return result;
        }

        /// <summary>
        /// m is the pointwise midpoint of p and q. Identical inputs give 0, and the result is
        /// symmetric in p and q.
        /// </summary>
        public static double JSDivergence(double[] p, double[] q)
        {
            double[] m = new double[p.Length];

            for (int i = 0; i < p.Length; i++)
            {
                m[i] = 0.5 * (p[i] + q[i]);
            }

            double result = 0.5 * KullbackLeiblerDivergence(p, m) + 0.5 * KullbackLeiblerDivergence(q, m);

            return Math.Sqrt(result);
        }
    }
}
