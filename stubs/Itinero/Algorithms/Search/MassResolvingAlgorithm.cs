// Stand-in for Itinero's Itinero.Algorithms.Search.MassResolvingAlgorithm: resolves many
// locations at once; RouterPoints holds the ones that resolved (in order), Errors the others by
// their index in the input.
using System;
using System.Collections.Generic;
using Itinero.Data.Network;
using Itinero.LocalGeo;
using Itinero.Profiles;

namespace Itinero.Algorithms.Search
{
    public class LocationError
    {
        public LocationError(Coordinate location, string message)
        {
            Location = location;
            Message = message;
        }

        public Coordinate Location { get; }

        public string Message { get; }
    }

    public class MassResolvingAlgorithm
    {
        private readonly Router _router;
        private readonly Profile[] _profiles;
        private readonly Coordinate[] _locations;
        private readonly Func<RoutingEdge, bool> _matchEdge;
        private readonly float _maxSearchDistance;

        public MassResolvingAlgorithm(Router router, Profile[] profiles, Coordinate[] locations, Func<RoutingEdge, bool> matchEdge = null, float maxSearchDistance = 50)
        {
            _router = router;
            _profiles = profiles;
            _locations = locations;
            _matchEdge = matchEdge;
            _maxSearchDistance = maxSearchDistance;
        }

        public bool HasRun { get; private set; }

        public List<RouterPoint> RouterPoints { get; } = new List<RouterPoint>();

        public Dictionary<int, LocationError> Errors { get; } = new Dictionary<int, LocationError>();

        /// <summary>
        /// The input index of each entry of RouterPoints.
        /// </summary>
        public List<int> LocationIndices { get; } = new List<int>();

        public void Run()
        {
            for (var i = 0; i < _locations.Length; i++)
            {
                var result = _router.TryResolve(_profiles, _locations[i], _maxSearchDistance, _matchEdge);
                if (result.IsError)
                {
                    Errors[i] = new LocationError(_locations[i], result.ErrorMessage);
                    continue;
                }
                RouterPoints.Add(result.Value);
                LocationIndices.Add(i);
            }
            HasRun = true;
        }
    }
}
