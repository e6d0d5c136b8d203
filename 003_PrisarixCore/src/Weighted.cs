/*
 * Pairs a value with a weight. Instances order ascending by weight, and Deconstruct allows foreach
 * (var (value, weight) in ...) as BasicTripEngine uses it.
 */
using System;

namespace Prisarix.Core
{
    public struct Weighted<T> : IComparable<Weighted<T>>
    {
        public T Value;
        public double Weight;

        public void Deconstruct(out T value, out double weight)
        {
            value = Value;
            weight = Weight;
        }

        public Weighted(T value, double weight) => (Value, Weight) = (value, weight);

        /// <summary>
        /// Equal weights compare as 0, so a sort leaves their relative order unspecified.
        /// </summary>
        public int CompareTo(Weighted<T> other)
        {
            if (other.Weight > Weight)
            {
                return -1;
            }
            if (other.Weight == Weight)
            {
                return 0;
            }
            return 1;
        }
    }
}
