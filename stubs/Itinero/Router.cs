// Stand-in for Itinero's Itinero.Router: resolves locations onto a RouterDb's network and
// calculates routes, paths and weights between router points for a profile.
using System;
using System.Collections.Generic;
using System.Linq;
using Itinero.Algorithms;
using Itinero.Algorithms.Weights;
using Itinero.Data.Network;
using Itinero.LocalGeo;
using Itinero.Profiles;

namespace Itinero
{
    public class Router
    {
        public Router(RouterDb db)
        {
            Db = db;
        }

        public RouterDb Db { get; }

        /// <summary>
        /// Resolves a location to the nearest point of an edge that every given profile can use,
        /// within the search distance in metres.
        /// </summary>
        public Result<RouterPoint> TryResolve(Profile[] profiles, Coordinate location, float searchDistanceInMeter = 50)
        {
            return TryResolve(profiles, location, searchDistanceInMeter, null);
        }

        internal Result<RouterPoint> TryResolve(Profile[] profiles, Coordinate location, float searchDistanceInMeter, Func<RoutingEdge, bool> matchEdge)
        {
            // Profiles whose vehicle was never loaded are not rejected here. Itinero's router
            // returns an error for profiles the database does not support.
            var costs = profiles.Select(p => Db.CostsFor(p)).ToArray();
            var network = Db.Network;
            var bestDistance = double.MaxValue;
            var bestFraction = 0.0;
            var bestEdge = -1L;
            foreach (var e in Db.Index.Near(location.Latitude, location.Longitude, searchDistanceInMeter))
            {
                if (!costs.All(c => c.CanUse(e))) continue;
                var edge = network.GetEdge(e);
                if (matchEdge != null && !matchEdge(edge)) continue;
                var (distance, fraction) = EdgeGeometry.Project(network.GetShape(edge), location.Latitude, location.Longitude);
                if (distance <= searchDistanceInMeter && distance < bestDistance)
                {
                    bestDistance = distance;
                    bestFraction = fraction;
                    bestEdge = e;
                }
            }
            if (bestEdge < 0)
                return Result<RouterPoint>.Error($"Could not resolve point at {location}: no edge usable by {string.Join(", ", profiles.Select(p => p.FullName))} within {searchDistanceInMeter}m.");
            var offset = (ushort)Math.Round(bestFraction * ushort.MaxValue);
            return new Result<RouterPoint>(new RouterPoint(location.Latitude, location.Longitude, (uint)bestEdge, offset));
        }

        public Result<RouterPoint> TryResolve(Profile profile, Coordinate location, float searchDistanceInMeter = 50)
            => TryResolve(new[] { profile }, location, searchDistanceInMeter);

        public Result<RouterPoint> TryResolve(Profile profile, float latitude, float longitude, float searchDistanceInMeter = 50)
            => TryResolve(new[] { profile }, new Coordinate(latitude, longitude), searchDistanceInMeter);

        public Result<RouterPoint>[] TryResolve(Profile[] profiles, Coordinate[] locations, float searchDistanceInMeter = 50)
            => locations.Select(l => TryResolve(profiles, l, searchDistanceInMeter)).ToArray();

        public Result<RouterPoint>[] TryResolve(Profile profile, Coordinate[] locations, float searchDistanceInMeter = 50)
            => TryResolve(new[] { profile }, locations, searchDistanceInMeter);

        /// <summary>
        /// A failed resolve throws InvalidOperationException in this stub, where Itinero throws its
        /// ResolveFailedException.
        /// </summary>
        public RouterPoint Resolve(Profile profile, Coordinate location, float searchDistanceInMeter = 50)
            => TryResolve(profile, location, searchDistanceInMeter).Value;

        public RouterPoint Resolve(Profile[] profiles, Coordinate location, float searchDistanceInMeter = 50)
            => TryResolve(profiles, location, searchDistanceInMeter).Value;

        public WeightHandler GetDefaultWeightHandler(Profile profile) => new WeightHandler(profile);

        private static float MaxSearch(Profile profile, RoutingSettings<float> settings)
        {
            if (settings != null && settings.TryGetMaxSearch(profile.FullName, out var max)) return max;
            return float.MaxValue;
        }

        /// <summary>
        /// The best path between two router points by the profile's weight.
        /// </summary>
        public Result<EdgePath<float>> TryCalculateRaw(Profile profile, WeightHandler weightHandler, RouterPoint source, RouterPoint target, RoutingSettings<float> settings = null)
        {
            profile = weightHandler?.Profile ?? profile;
            var search = new PathSearch(Db, profile, source, MaxSearch(profile, settings)).Run(new[] { target });
            var path = search.PathTo(target);
            if (path == null) return Result<EdgePath<float>>.Error($"No path found for {profile.FullName} from {source} to {target}.");
            return new Result<EdgePath<float>>(path);
        }

        public Result<Route> TryCalculate(Profile profile, RouterPoint source, RouterPoint target)
        {
            var search = new PathSearch(Db, profile, source, float.MaxValue).Run(new[] { target });
            var legs = search.LegsTo(target);
            if (legs == null) return Result<Route>.Error($"No route found for {profile.FullName} from {source} to {target}.");
            return new Result<Route>(PathSearch.ToRoute(Db, profile, legs));
        }

        /// <summary>
        /// A route that visits the locations in order, each stretch within the maximum weight.
        /// </summary>
        public Result<Route> TryCalculate(Profile profile, RouterPoint[] locations, float maxSearch = float.MaxValue)
        {
            var legs = new List<Leg>();
            for (var i = 0; i + 1 < locations.Length; i++)
            {
                var search = new PathSearch(Db, profile, locations[i], maxSearch).Run(new[] { locations[i + 1] });
                var stretch = search.LegsTo(locations[i + 1]);
                if (stretch == null) return Result<Route>.Error($"No route found for {profile.FullName} from {locations[i]} to {locations[i + 1]}.");
                legs.AddRange(stretch);
            }
            if (legs.Count == 0) return Result<Route>.Error("A route needs at least two locations.");
            return new Result<Route>(PathSearch.ToRoute(Db, profile, legs));
        }

        public Route Calculate(Profile profile, RouterPoint source, RouterPoint target) => TryCalculate(profile, source, target).Value;

        /// <summary>
        /// The weights from every source to every target; float.MaxValue where a target can't be
        /// reached. Sources that reach no target and targets no source reaches are added to the
        /// invalid sets.
        /// </summary>
        public Result<float[][]> TryCalculateWeight(Profile profile, WeightHandler weightHandler, RouterPoint[] sources, RouterPoint[] targets,
            ISet<int> invalidSources, ISet<int> invalidTargets, RoutingSettings<float> settings = null)
        {
            profile = weightHandler?.Profile ?? profile;
            var weights = CalculateWeights(profile, sources, targets, MaxSearch(profile, settings));
            for (var s = 0; s < sources.Length; s++)
                if (targets.Length > 0 && weights[s].All(w => w == float.MaxValue)) invalidSources?.Add(s);
            for (var t = 0; t < targets.Length; t++)
                if (sources.Length > 0 && weights.All(row => row[t] == float.MaxValue)) invalidTargets?.Add(t);
            return new Result<float[][]>(weights);
        }

        internal float[][] CalculateWeights(Profile profile, RouterPoint[] sources, RouterPoint[] targets, float maxSearch)
        {
            var weights = new float[sources.Length][];
            for (var s = 0; s < sources.Length; s++)
            {
                var search = new PathSearch(Db, profile, sources[s], maxSearch).Run(targets);
                weights[s] = targets.Select(t => search.WeightTo(t)).ToArray();
            }
            return weights;
        }
    }
}
