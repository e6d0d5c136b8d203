// Stands in for the Weighted_Randomizer library: draws items at random in proportion to their
// integer weights, with or without putting the drawn item back.
using System;
using System.Collections.Generic;

namespace Weighted_Randomizer
{
    public interface IWeightedRandomizer<TKey>
    {
        int Count { get; }
        void Add(TKey key);
        void Add(TKey key, int weight);
        TKey NextWithReplacement();
        TKey NextWithRemoval();
    }

    public class StaticWeightedRandomizer<TKey> : IWeightedRandomizer<TKey>
    {
        private static readonly Random Seeds = new Random();
        private readonly Random random = NewRandom();
        private readonly List<TKey> keys = new List<TKey>();
        private readonly List<int> weights = new List<int>();
        private readonly Dictionary<TKey, int> positions = new Dictionary<TKey, int>();
        private long totalWeight;

        // Randomizers are made on many threads at once, and Random is not safe to share.
        private static Random NewRandom()
        {
            lock (Seeds) return new Random(Seeds.Next());
        }

        public int Count => keys.Count;

        public void Add(TKey key) => Add(key, 1);

        /// <summary>Adds an item; weights are relative, and adding an item again adds to its weight.</summary>
        public void Add(TKey key, int weight)
        {
            if (weight < 0) throw new ArgumentOutOfRangeException(nameof(weight));
            if (!positions.TryGetValue(key, out int i))
            {
                positions[key] = keys.Count;
                keys.Add(key);
                weights.Add(weight);
            }
            else
            {
                totalWeight -= weights[i];
                weights[i] = (int)Math.Min(int.MaxValue, (long)weights[i] + weight);
                weight = weights[i];
            }
            totalWeight += weight;
        }

        public TKey NextWithReplacement() => keys[Draw()];

        public TKey NextWithRemoval()
        {
            int i = Draw();
            TKey key = keys[i];
            totalWeight -= weights[i];
            // The last item moves into the drawn one's place; the order of items does not matter.
            int last = keys.Count - 1;
            keys[i] = keys[last];
            weights[i] = weights[last];
            positions[keys[i]] = i;
            keys.RemoveAt(last);
            weights.RemoveAt(last);
            positions.Remove(key);
            return key;
        }

        // Picks position i with probability weights[i] / total. Where every weight is zero, all
        // items are equally likely.
        private int Draw()
        {
            if (keys.Count == 0) throw new InvalidOperationException("There are no items to draw from.");
            if (totalWeight == 0) return random.Next(keys.Count);
            long target = (long)(random.NextDouble() * totalWeight);
            long sum = 0;
            for (int i = 0; i < weights.Count; i++)
            {
                sum += weights[i];
                if (target < sum) return i;
            }
            return weights.FindLastIndex(w => w > 0);
        }
    }
}
