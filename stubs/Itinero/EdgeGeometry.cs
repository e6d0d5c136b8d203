// Part of the Itinero stand-in: geometry along edges (snapping a location to an edge, points and
// pieces of an edge by fraction of its length) and a grid index to find edges near a location.
using System;
using System.Collections.Generic;
using Itinero.Data.Network;
using Itinero.LocalGeo;

namespace Itinero
{
    internal static class EdgeGeometry
    {
        private const double MetersPerDegree = 6371000 * Math.PI / 180;

        /// <summary>
        /// The lengths of the pieces of an edge's full shape, in metres.
        /// </summary>
        public static double[] PieceLengths(List<Coordinate> shape)
        {
            var lengths = new double[shape.Count - 1];
            for (var i = 0; i < lengths.Length; i++)
                lengths[i] = Coordinate.DistanceInMeter(shape[i].Latitude, shape[i].Longitude, shape[i + 1].Latitude, shape[i + 1].Longitude);
            return lengths;
        }

        /// <summary>
        /// The point of the shape nearest to a location: its distance to the location and its
        /// position as a fraction (0..1) of the shape's length from the first point.
        /// </summary>
        public static (double distance, double fraction) Project(List<Coordinate> shape, float latitude, float longitude)
        {
            var lengths = PieceLengths(shape);
            double total = 0;
            foreach (var length in lengths) total += length;

            var cosLat = Math.Cos(latitude * Math.PI / 180);
            double best = double.MaxValue, bestAlong = 0, along = 0;
            for (var i = 0; i < lengths.Length; i++)
            {
                var ax = (shape[i].Longitude - longitude) * cosLat * MetersPerDegree;
                var ay = (shape[i].Latitude - latitude) * MetersPerDegree;
                var bx = (shape[i + 1].Longitude - longitude) * cosLat * MetersPerDegree;
                var by = (shape[i + 1].Latitude - latitude) * MetersPerDegree;
                var dx = bx - ax;
                var dy = by - ay;
                var lengthSq = dx * dx + dy * dy;
                var t = lengthSq > 0 ? Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / lengthSq)) : 0;
                var px = ax + t * dx;
                var py = ay + t * dy;
                var distance = Math.Sqrt(px * px + py * py);
                if (distance < best)
                {
                    best = distance;
                    bestAlong = along + t * lengths[i];
                }
                along += lengths[i];
            }
            return (best, total > 0 ? bestAlong / total : 0);
        }

        /// <summary>
        /// The shape between two fractions of the edge's length, in the order from -> to.
        /// </summary>
        public static List<Coordinate> Piece(List<Coordinate> shape, double from, double to)
        {
            if (from > to)
            {
                var reversed = Piece(shape, to, from);
                reversed.Reverse();
                return reversed;
            }
            var lengths = PieceLengths(shape);
            double total = 0;
            foreach (var length in lengths) total += length;

            var result = new List<Coordinate> { PointAt(shape, lengths, total, from) };
            double along = 0;
            for (var i = 0; i < lengths.Length - 1; i++)
            {
                along += lengths[i];
                var fraction = total > 0 ? along / total : 0;
                if (fraction > from && fraction < to) result.Add(shape[i + 1]);
            }
            result.Add(PointAt(shape, lengths, total, to));
            return result;
        }

        public static Coordinate PointAt(List<Coordinate> shape, double fraction)
        {
            var lengths = PieceLengths(shape);
            double total = 0;
            foreach (var length in lengths) total += length;
            return PointAt(shape, lengths, total, fraction);
        }

        private static Coordinate PointAt(List<Coordinate> shape, double[] lengths, double total, double fraction)
        {
            if (fraction <= 0 || total <= 0) return shape[0];
            if (fraction >= 1) return shape[shape.Count - 1];
            var target = fraction * total;
            double along = 0;
            for (var i = 0; i < lengths.Length; i++)
            {
                if (along + lengths[i] >= target && lengths[i] > 0)
                {
                    var t = (target - along) / lengths[i];
                    var a = shape[i];
                    var b = shape[i + 1];
                    var point = new Coordinate((float)(a.Latitude + t * (b.Latitude - a.Latitude)), (float)(a.Longitude + t * (b.Longitude - a.Longitude)));
                    if (a.Elevation.HasValue && b.Elevation.HasValue)
                        point.Elevation = (short)Math.Round(a.Elevation.Value + t * (b.Elevation.Value - a.Elevation.Value));
                    return point;
                }
                along += lengths[i];
            }
            return shape[shape.Count - 1];
        }

        /// <summary>
        /// Metres to degrees of latitude and of longitude at the given latitude.
        /// </summary>
        public static (double dLat, double dLon) Degrees(double meters, double latitude)
        {
            var dLat = meters / MetersPerDegree;
            var cosLat = Math.Max(0.01, Math.Cos(latitude * Math.PI / 180));
            return (dLat, dLat / cosLat);
        }
    }

    /// <summary>
    /// Edges by grid cell of their bounding box.
    /// </summary>
    internal sealed class EdgeIndex
    {
        private const double CellSize = 0.01;
        private readonly Dictionary<(int, int), List<uint>> _cells = new Dictionary<(int, int), List<uint>>();
        private readonly uint _edgeCount;

        public EdgeIndex(RoutingNetwork network)
        {
            _edgeCount = network.EdgeCount;
            for (uint e = 0; e < network.EdgeCount; e++)
            {
                var shape = network.GetShape(network.GetEdge(e));
                double minLat = double.MaxValue, minLon = double.MaxValue, maxLat = double.MinValue, maxLon = double.MinValue;
                foreach (var point in shape)
                {
                    minLat = Math.Min(minLat, point.Latitude);
                    maxLat = Math.Max(maxLat, point.Latitude);
                    minLon = Math.Min(minLon, point.Longitude);
                    maxLon = Math.Max(maxLon, point.Longitude);
                }
                for (var x = Cell(minLon); x <= Cell(maxLon); x++)
                    for (var y = Cell(minLat); y <= Cell(maxLat); y++)
                    {
                        if (!_cells.TryGetValue((x, y), out var list)) _cells[(x, y)] = list = new List<uint>();
                        list.Add(e);
                    }
            }
        }

        private static int Cell(double degrees) => (int)Math.Floor(degrees / CellSize);

        /// <summary>
        /// The edges that may lie within the given distance of a location.
        /// </summary>
        public IEnumerable<uint> Near(float latitude, float longitude, float meters)
        {
            if (!(meters < 200000))
            {
                for (uint e = 0; e < _edgeCount; e++) yield return e;
                yield break;
            }
            var (dLat, dLon) = EdgeGeometry.Degrees(meters, latitude);
            long xCells = Cell(longitude + dLon) - Cell(longitude - dLon) + 1;
            long yCells = Cell(latitude + dLat) - Cell(latitude - dLat) + 1;
            if (xCells * yCells > _cells.Count)
            {
                for (uint e = 0; e < _edgeCount; e++) yield return e;
                yield break;
            }
            var seen = new HashSet<uint>();
            for (var x = Cell(longitude - dLon); x <= Cell(longitude + dLon); x++)
                for (var y = Cell(latitude - dLat); y <= Cell(latitude + dLat); y++)
                    if (_cells.TryGetValue((x, y), out var list))
                        foreach (var e in list)
                            if (seen.Add(e)) yield return e;
        }
    }
}
