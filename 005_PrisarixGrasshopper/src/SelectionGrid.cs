using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Selection state of a set of items, each with the point it is picked by.
    /// </summary>
    public class SelectionGrid<T>
    {
        public List<T> Items;
        public List<Point3d> Points;
        public Dictionary<T, bool> State;

        public SelectionGrid(List<T> items, List<Point3d> points)
        {
            Items = items;
            Points = points;
            State = items.Distinct().ToDictionary(x => x, x => false);
        }

        public void SelectAll()
        {
            foreach (var item in State.Keys.ToList())
                State[item] = true;
        }

        public void SelectNone(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                if (State.ContainsKey(item)) State[item] = false;
        }

        /// <summary>
        /// Selects every item except the given ones (the reverse of that selection).
        /// </summary>
        public void Reverse(IEnumerable<T> items)
        {
            var given = new HashSet<T>(items);
            foreach (var item in State.Keys.ToList())
                State[item] = !given.Contains(item);
        }

        public IEnumerable<T> GetSelection()
        {
            return Items.Where(x => State.TryGetValue(x, out var selected) && selected);
        }
    }

    /// <summary>
    /// Selection of curves, each picked by its mid point (SelectStreetsComponent).
    /// </summary>
    public class HandleLineCurveMouseSelection<T> : SelectionGrid<T>
    {
        public HandleLineCurveMouseSelection(List<T> edges, List<Point3d> points) : base(edges, points) { }

        public Dictionary<T, bool> selectedEdges { get => State; set => State = value; }

        public IEnumerable<T> GetSelectedEdges() => GetSelection();
    }
}
