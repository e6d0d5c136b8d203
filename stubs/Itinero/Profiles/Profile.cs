// Stand-in for Itinero's Itinero.Profiles.Profile: one routing metric of a vehicle.
using System;
using Itinero.Algorithms.Weights;
using Itinero.Attributes;

namespace Itinero.Profiles
{
    public enum ProfileMetric
    {
        /// <summary>Travel time in seconds.</summary>
        TimeInSeconds,
        /// <summary>Length in metres.</summary>
        DistanceInMeters,
        /// <summary>Travel time in seconds times the vehicle's factor for the edge.</summary>
        Custom
    }

    public class Profile
    {
        internal Profile(Vehicle vehicle, string name, ProfileMetric metric)
        {
            Vehicle = vehicle;
            Name = name;
            Metric = metric;
        }

        public Vehicle Vehicle { get; }

        public string Name { get; }

        /// <summary>
        /// vehicle.profile, for example "car.fastest".
        /// </summary>
        public string FullName => Vehicle.Name + "." + Name;

        public ProfileMetric Metric { get; }

        public WeightHandler DefaultWeightHandler(Router router) => new WeightHandler(this);

        /// <summary>
        /// The weight of a whole edge of the given length and tags; +infinity where it can't be used.
        /// </summary>
        public float Weight(IAttributeCollection tags, float distance)
        {
            var factor = Vehicle.GetEdgeFactor(tags);
            if (!factor.CanTraverse) return float.PositiveInfinity;
            switch (Metric)
            {
                case ProfileMetric.DistanceInMeters: return distance;
                case ProfileMetric.Custom: return distance / (factor.SpeedKmh / 3.6f) * factor.Factor;
                default: return distance / (factor.SpeedKmh / 3.6f);
            }
        }

        /// <summary>
        /// The time in seconds to travel a whole edge; +infinity where it can't be used.
        /// </summary>
        public float Time(IAttributeCollection tags, float distance)
        {
            var factor = Vehicle.GetEdgeFactor(tags);
            if (!factor.CanTraverse) return float.PositiveInfinity;
            return distance / (factor.SpeedKmh / 3.6f);
        }

        public override string ToString() => FullName;
    }
}
