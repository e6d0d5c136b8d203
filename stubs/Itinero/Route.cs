// Stand-in for Itinero's Itinero.Route: a calculated route, its geometry, length and travel time.
using System.Collections;
using System.Collections.Generic;
using Itinero.LocalGeo;

namespace Itinero
{
    public class Route : IEnumerable<RoutePosition>
    {
        public Route(Coordinate[] shape, float totalDistance, float totalTime, string profile)
        {
            Shape = shape;
            TotalDistance = totalDistance;
            TotalTime = totalTime;
            Profile = profile;
        }

        /// <summary>
        /// The route's points from start to end.
        /// </summary>
        public Coordinate[] Shape { get; }

        /// <summary>
        /// Length in metres.
        /// </summary>
        public float TotalDistance { get; }

        /// <summary>
        /// Travel time in seconds.
        /// </summary>
        public float TotalTime { get; }

        /// <summary>
        /// The full name of the profile it was calculated with.
        /// </summary>
        public string Profile { get; }

        public IEnumerator<RoutePosition> GetEnumerator()
        {
            for (var i = 0; i < Shape.Length; i++) yield return new RoutePosition(this, i);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One point of a route's shape.
    /// </summary>
    public struct RoutePosition
    {
        internal RoutePosition(Route route, int shape)
        {
            Route = route;
            Shape = shape;
        }

        public Route Route { get; }

        public int Shape { get; }

        public Coordinate Location() => Route.Shape[Shape];
    }
}
