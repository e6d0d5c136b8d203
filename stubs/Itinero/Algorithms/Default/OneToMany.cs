// Stand-in for Itinero's Itinero.Algorithms.Default.OneToMany: weights from one router point to
// many (float.MaxValue where a target can't be reached within the maximum weight).
using Itinero.Profiles;

namespace Itinero.Algorithms.Default
{
    public class OneToMany
    {
        private readonly Router _router;
        private readonly Profile _profile;
        private readonly RouterPoint _source;
        private readonly RouterPoint[] _targets;
        private readonly float _maxSearch;

        public OneToMany(Router router, Profile profile, RouterPoint source, RouterPoint[] targets, float maxSearch)
        {
            _router = router;
            _profile = profile;
            _source = source;
            _targets = targets;
            _maxSearch = maxSearch;
        }

        public bool HasRun { get; private set; }

        public float[] Weights { get; private set; }

        public void Run()
        {
            Weights = _router.CalculateWeights(_profile, new[] { _source }, _targets, _maxSearch)[0];
            HasRun = true;
        }
    }
}
