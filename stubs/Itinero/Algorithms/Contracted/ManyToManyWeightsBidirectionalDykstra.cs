// Stand-in for Itinero's Itinero.Algorithms.Contracted.ManyToManyWeightsBidirectionalDykstra: the
// weights between many router points. This stand-in keeps no contracted graph, so it searches the
// plain graph the same way ManyToMany does.
using Itinero.Profiles;

namespace Itinero.Algorithms.Contracted
{
    public class ManyToManyWeightsBidirectionalDykstra
    {
        private readonly Router _router;
        private readonly Profile _profile;
        private readonly RouterPoint[] _sources;
        private readonly RouterPoint[] _targets;
        private readonly float _maxSearch;

        public ManyToManyWeightsBidirectionalDykstra(Router router, Profile profile, RouterPoint[] sources, RouterPoint[] targets, float maxSearch)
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
    }
}
