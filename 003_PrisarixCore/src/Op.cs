using System;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Core
{
    /// <summary>
    /// Operations over weighted options. A weight is a utility: higher is better (costs are
    /// negative times).
    /// </summary>
    public static class Op
    {
        /// <summary>
        /// The option with the highest weight; the default (null value) when there is none.
        /// </summary>
        public static Weighted<T> Best<T>(this IEnumerable<Weighted<T>> options)
        {
            return options.DefaultIfEmpty().Max();
        }

        /// <summary>
        /// Scales the weights so that they sum to one.
        /// </summary>
        public static IEnumerable<Weighted<T>> Normalize<T>(this IEnumerable<Weighted<T>> options)
        {
            var list = options.ToList();
            double total = list.Sum(option => option.Weight);
            return list.Select(option => new Weighted<T>(option.Value, option.Weight / total));
        }

        /// <summary>
        /// Multinomial logit: each option's share is exp(weight) over the sum of exp(weight) of all
        /// options.
        /// </summary>
        public static IEnumerable<Weighted<T>> Logit<T>(this IEnumerable<Weighted<T>> options)
        {
            var list = options.ToList();
            if (list.Count == 0) return list;
            double max = list.Max(option => option.Weight);
            return list.Select(option => new Weighted<T>(option.Value, Math.Exp(option.Weight - max))).Normalize();
        }
    }
}
