// Stand-in for Itinero's Itinero.Profiles.Vehicle: a means of travel that tells, from an edge's
// tags, whether it may use the edge, at what speed, and by what factor its preferred profile
// weighs the edge; it offers one or more named profiles (routing metrics).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Itinero.Attributes;

namespace Itinero.Profiles
{
    /// <summary>
    /// What a vehicle makes of one edge: speed in km/h (0 means no access) and a weight factor.
    /// </summary>
    public struct EdgeFactor
    {
        public EdgeFactor(float speedKmh, float factor)
        {
            SpeedKmh = speedKmh;
            Factor = factor;
        }

        public float SpeedKmh { get; }

        public float Factor { get; }

        public bool CanTraverse => SpeedKmh > 0 && Factor > 0;
    }

    public abstract class Vehicle
    {
        private readonly ConcurrentDictionary<string, EdgeFactor> _cache = new ConcurrentDictionary<string, EdgeFactor>();
        private readonly List<Profile> _profiles = new List<Profile>();

        public abstract string Name { get; }

        public IEnumerable<Profile> GetProfiles() => _profiles;

        protected void AddProfile(string name, ProfileMetric metric) => _profiles.Add(new Profile(this, name, metric));

        /// <summary>
        /// The profile with the given name, or null when this vehicle has none by that name.
        /// </summary>
        public Profile Profile(string name) => _profiles.FirstOrDefault(p => p.Name == name);

        /// <summary>
        /// The profile that weighs edges by travel time.
        /// </summary>
        public Profile Fastest() => Profile("fastest") ?? _profiles.FirstOrDefault(p => p.Metric == ProfileMetric.TimeInSeconds);

        /// <summary>
        /// The profile that weighs edges by length.
        /// </summary>
        public Profile Shortest() => Profile("shortest") ?? _profiles.FirstOrDefault(p => p.Metric == ProfileMetric.DistanceInMeters);

        /// <summary>
        /// Speed and factor for a tag set; each distinct set is worked out once.
        /// </summary>
        public EdgeFactor GetEdgeFactor(IAttributeCollection tags)
        {
            var collection = tags as AttributeCollection ?? new AttributeCollection(tags);
            return _cache.GetOrAdd(collection.Signature, _ => CalculateEdgeFactor(collection));
        }

        public bool CanTraverse(IAttributeCollection tags) => GetEdgeFactor(tags).CanTraverse;

        protected abstract EdgeFactor CalculateEdgeFactor(IAttributeCollection tags);

        public override string ToString() => Name;
    }
}
