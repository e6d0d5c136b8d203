// Stand-in for Itinero's Itinero.Algorithms.Default.ManyToMany: weights and paths between every
// source and every target router point.
using System.Collections.Generic;
using Itinero.Profiles;

namespace Itinero.Algorithms.Default
{
    public class ManyToMany
    {
        private const int KeptSearches = 16;
        private readonly Router _router;
        private readonly Profile _profile;
        private readonly RouterPoint[] _sources;
        private readonly RouterPoint[] _targets;
        private readonly float _maxSearch;
        private readonly Dictionary<int, PathSearch> _searches = new Dictionary<int, PathSearch>();
        private readonly Queue<int> _searchOrder = new Queue<int>();

        public ManyToMany(Router router, Profile profile, RouterPoint[] sources, RouterPoint[] targets, float maxSearch)
        {
            _router = router;
            _profile = profile;
            _sources = sources;
            _targets = targets;
            _maxSearch = maxSearch;
        }

        public bool HasRun { get; private set; }

        /// <summary>
        /// [source][target]; float.MaxValue where the target can't be reached.
        /// </summary>
        public float[][] Weights { get; private set; }

        public void Run()
        {
            Weights = _router.CalculateWeights(_profile, _sources, _targets, _maxSearch);
            HasRun = true;
        }

        public float GetBestWeight(int source, int target) => Weights[source][target];

        /// <summary>
        /// The best path from a source to a target (by index); false when there is none.
        /// </summary>
        public bool TryGetPath(int source, int target, out EdgePath<float> path)
        {
            path = null;
            if (Weights[source][target] == float.MaxValue) return false;
            lock (_searches)
            {
                // The last few searches are kept, as paths are mostly asked for source by source.
                if (!_searches.TryGetValue(source, out var search))
                {
                    search = new PathSearch(_router.Db, _profile, _sources[source], _maxSearch).Run(_targets);
                    _searches[source] = search;
                    _searchOrder.Enqueue(source);
                    if (_searchOrder.Count > KeptSearches) _searches.Remove(_searchOrder.Dequeue());
                }
                path = search.PathTo(_targets[target]);
            }
            return path != null;
        }
    }
}
