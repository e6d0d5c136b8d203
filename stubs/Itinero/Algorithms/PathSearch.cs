// Part of the Itinero stand-in: Dijkstra's shortest-path search over a profile's edge weights,
// starting from a router point (a location inside an edge), and the paths and routes it finds.
using System;
using System.Collections.Generic;
using System.Linq;
using Itinero.Attributes;
using Itinero.Data.Network;
using Itinero.LocalGeo;
using Itinero.Profiles;

namespace Itinero.Algorithms
{
    /// <summary>
    /// A stretch of one edge, between two fractions of its length, in travel order.
    /// </summary>
    internal struct Leg
    {
        public Leg(uint edge, double from, double to)
        {
            Edge = edge;
            From = from;
            To = to;
        }

        public uint Edge { get; }
        public double From { get; }
        public double To { get; }
    }

    internal sealed class PathSearch
    {
        private readonly RoutingNetwork _network;
        private readonly EdgeCosts _costs;
        private readonly RouterPoint _source;
        private readonly float _maxWeight;
        private readonly float[] _weights;
        private readonly int[] _previousEdge;
        private readonly bool[] _settled;

        public PathSearch(RouterDb db, Profile profile, RouterPoint source, float maxWeight)
        {
            _network = db.Network;
            _costs = db.CostsFor(profile);
            _source = source;
            _maxWeight = maxWeight;
            _weights = new float[_network.VertexCount];
            _previousEdge = new int[_network.VertexCount];
            _settled = new bool[_network.VertexCount];
            for (var v = 0; v < _weights.Length; v++)
            {
                _weights[v] = float.PositiveInfinity;
                _previousEdge[v] = -1;
            }
        }

        /// <summary>
        /// Searches until the ends of the targets' edges are settled, or nothing within the
        /// maximum weight is left.
        /// </summary>
        public PathSearch Run(IEnumerable<RouterPoint> targets)
        {
            var pending = new HashSet<uint>();
            foreach (var target in targets)
            {
                if (target == null) continue;
                var edge = _network.GetEdge(target.EdgeId);
                pending.Add(edge.From);
                pending.Add(edge.To);
            }

            var heap = new MinHeap();
            var sourceEdge = _network.GetEdge(_source.EdgeId);
            var sourceWeight = _costs.Weights[sourceEdge.Id];
            if (!float.IsInfinity(sourceWeight))
            {
                var f = _source.Fraction;
                Label(sourceEdge.From, (float)(f * sourceWeight), -1, heap);
                Label(sourceEdge.To, (float)((1 - f) * sourceWeight), -1, heap);
            }

            while (pending.Count > 0 && heap.TryPop(out var weight, out var vertex))
            {
                if (_settled[vertex] || weight > _weights[vertex]) continue;
                _settled[vertex] = true;
                pending.Remove(vertex);
                // Each edge is crossed either way at the same weight here, unlike Itinero, whose
                // profiles can give an edge a direction so that it is travelled only one way.
                foreach (var e in _network.EdgesOf(vertex))
                {
                    var edgeWeight = _costs.Weights[e];
                    if (float.IsInfinity(edgeWeight)) continue;
                    var other = _network.GetEdge(e).OtherVertex(vertex);
                    if (!_settled[other]) Label(other, weight + edgeWeight, (int)e, heap);
                }
            }
            return this;
        }

        private void Label(uint vertex, float weight, int edge, MinHeap heap)
        {
            if (weight > _maxWeight || weight >= _weights[vertex]) return;
            _weights[vertex] = weight;
            _previousEdge[vertex] = edge;
            heap.Push(weight, vertex);
        }

        /// <summary>
        /// The least weight to a target, or float.MaxValue when it can't be reached within the
        /// maximum weight.
        /// </summary>
        public float WeightTo(RouterPoint target) => Best(target).weight;

        private (float weight, int via) Best(RouterPoint target)
        {
            var edge = _network.GetEdge(target.EdgeId);
            var edgeWeight = _costs.Weights[edge.Id];
            if (float.IsInfinity(edgeWeight)) return (float.MaxValue, -2);
            var f = target.Fraction;
            var best = float.PositiveInfinity;
            var via = -2;
            var viaFrom = _weights[edge.From] + (float)(f * edgeWeight);
            if (viaFrom < best) { best = viaFrom; via = 0; }
            var viaTo = _weights[edge.To] + (float)((1 - f) * edgeWeight);
            if (viaTo < best) { best = viaTo; via = 1; }
            if (edge.Id == _source.EdgeId)
            {
                var direct = (float)(Math.Abs(f - _source.Fraction) * edgeWeight);
                if (direct <= best) { best = direct; via = -1; }
            }
            if (float.IsInfinity(best) || best > _maxWeight) return (float.MaxValue, -2);
            return (best, via);
        }

        /// <summary>
        /// The stretches of edges of the best path to a target, or null when there is none.
        /// </summary>
        public List<Leg> LegsTo(RouterPoint target)
        {
            var (_, via) = Best(target);
            if (via == -2) return null;
            var f = target.Fraction;
            if (via == -1) return new List<Leg> { new Leg(target.EdgeId, _source.Fraction, f) };

            var targetEdge = _network.GetEdge(target.EdgeId);
            var legs = new List<Leg> { new Leg(target.EdgeId, via, f) };
            var vertex = via == 0 ? targetEdge.From : targetEdge.To;
            while (_previousEdge[vertex] >= 0)
            {
                var edge = _network.GetEdge((uint)_previousEdge[vertex]);
                var previous = edge.OtherVertex(vertex);
                legs.Add(new Leg(edge.Id, FractionOf(edge, previous), FractionOf(edge, vertex)));
                vertex = previous;
            }
            var sourceEdge = _network.GetEdge(_source.EdgeId);
            legs.Add(new Leg(sourceEdge.Id, _source.Fraction, FractionOf(sourceEdge, vertex)));
            legs.Reverse();

            // Stretches of no length at the ends (a point at a vertex) are no part of the path.
            var trimmed = legs.Where(l => l.From != l.To).ToList();
            return trimmed.Count > 0 ? trimmed : legs.Take(1).ToList();
        }

        private static double FractionOf(RoutingEdge edge, uint vertex) => vertex == edge.From ? 0 : 1;

        public EdgePath<float> PathTo(RouterPoint target) => ToEdgePath(_network, _costs, LegsTo(target));

        internal static EdgePath<float> ToEdgePath(RoutingNetwork network, EdgeCosts costs, List<Leg> legs)
        {
            if (legs == null) return null;
            var first = network.GetEdge(legs[0].Edge);
            var path = new EdgePath<float>(VertexAt(first, legs[0].From));
            float weight = 0;
            foreach (var leg in legs)
            {
                var edge = network.GetEdge(leg.Edge);
                weight += (float)(Math.Abs(leg.To - leg.From) * costs.Weights[leg.Edge]);
                path = new EdgePath<float>(VertexAt(edge, leg.To), weight, leg.Edge, path);
            }
            return path;
        }

        private static uint VertexAt(RoutingEdge edge, double fraction)
        {
            if (fraction <= 0) return edge.From;
            if (fraction >= 1) return edge.To;
            return Constants.NO_VERTEX;
        }

        internal static Route ToRoute(RouterDb db, Profile profile, List<Leg> legs)
        {
            var network = db.Network;
            var costs = db.CostsFor(profile);
            var shape = new List<Coordinate>();
            var shapeMeta = new List<Route.Meta>();
            double distance = 0, time = 0;
            foreach (var leg in legs)
            {
                var edge = network.GetEdge(leg.Edge);
                var share = Math.Abs(leg.To - leg.From);
                distance += share * edge.Data.Distance;
                time += share * costs.Times[leg.Edge];
                var piece = EdgeGeometry.Piece(network.GetShape(edge), leg.From, leg.To);
                shape.AddRange(shape.Count == 0 ? piece : piece.Skip(1));
                var attributes = new AttributeCollection(db.EdgeMeta.Get(edge.Data.MetaId));
                attributes.AddOrReplace("edgeId", edge.Id.ToString());
                shapeMeta.Add(new Route.Meta { Shape = shape.Count - 1, Attributes = attributes });
            }
            return new Route(shape.ToArray(), (float)distance, (float)time, profile.FullName, shapeMeta.ToArray());
        }

        /// <summary>
        /// A binary min-heap of (weight, vertex).
        /// </summary>
        private sealed class MinHeap
        {
            private readonly List<(float weight, uint vertex)> _items = new List<(float, uint)>();

            public void Push(float weight, uint vertex)
            {
                _items.Add((weight, vertex));
                var i = _items.Count - 1;
                while (i > 0)
                {
                    var parent = (i - 1) / 2;
                    if (_items[parent].weight <= _items[i].weight) break;
                    (_items[parent], _items[i]) = (_items[i], _items[parent]);
                    i = parent;
                }
            }

            public bool TryPop(out float weight, out uint vertex)
            {
                if (_items.Count == 0)
                {
                    weight = 0;
                    vertex = 0;
                    return false;
                }
                (weight, vertex) = _items[0];
                var last = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                if (_items.Count > 0)
                {
                    _items[0] = last;
                    var i = 0;
                    while (true)
                    {
                        var left = 2 * i + 1;
                        var right = left + 1;
                        var smallest = i;
                        if (left < _items.Count && _items[left].weight < _items[smallest].weight) smallest = left;
                        if (right < _items.Count && _items[right].weight < _items[smallest].weight) smallest = right;
                        if (smallest == i) break;
                        (_items[smallest], _items[i]) = (_items[i], _items[smallest]);
                        i = smallest;
                    }
                }
                return true;
            }
        }
    }
}
