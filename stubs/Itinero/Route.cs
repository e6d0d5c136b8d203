// Stand-in for Itinero's Itinero.Route: a calculated route, its geometry, length and travel time,
// and per stretch of edge the edge's tags and id ("edgeId") at the shape point where it ends.
using System.Collections;
using System.Collections.Generic;
using Itinero.Attributes;
using Itinero.LocalGeo;

namespace Itinero
{
    public class Route : IEnumerable<RoutePosition>
    {
        public Route(Coordinate[] shape, float totalDistance, float totalTime, string profile, Meta[] shapeMeta = null)
        {
            Shape = shape;
            TotalDistance = totalDistance;
            TotalTime = totalTime;
            Profile = profile;
            ShapeMeta = shapeMeta ?? new Meta[0];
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

        /// <summary>
        /// Attributes that hold from the previous entry's shape point up to this one's.
        /// </summary>
        public Meta[] ShapeMeta { get; }

        public class Meta
        {
            public int Shape { get; set; }

            public IAttributeCollection Attributes { get; set; }
        }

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

        private Route.Meta CurrentMeta()
        {
            foreach (var meta in Route.ShapeMeta)
                if (meta.Shape == Shape) return meta;
            return null;
        }

        /// <summary>
        /// Whether a stretch of the route ends at this point.
        /// </summary>
        public bool HasCurrentMeta() => CurrentMeta() != null;

        /// <summary>
        /// An attribute of the stretch that ends at this point, or null.
        /// </summary>
        public string GetMetaAttribute(string key)
        {
            var meta = CurrentMeta();
            if (meta == null || !meta.Attributes.TryGetValue(key, out var value)) return null;
            return value;
        }
    }
}
