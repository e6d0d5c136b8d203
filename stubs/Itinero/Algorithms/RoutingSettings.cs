// Stand-in for Itinero's Itinero.Algorithms.RoutingSettings<T>: per-profile limits of a search.
using System.Collections.Generic;

namespace Itinero.Algorithms
{
    public class RoutingSettings<T>
    {
        private readonly Dictionary<string, T> _maxSearch = new Dictionary<string, T>();

        /// <summary>
        /// The largest weight a search with the named profile (Profile.FullName) goes to.
        /// </summary>
        public void SetMaxSearch(string profile, T weight) => _maxSearch[profile] = weight;

        public bool TryGetMaxSearch(string profile, out T weight) => _maxSearch.TryGetValue(profile, out weight);
    }
}
