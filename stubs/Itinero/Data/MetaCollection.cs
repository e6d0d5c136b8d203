// Stand-in for Itinero's Itinero.Data meta collections: named per-edge values kept beside the
// network (RouterDb.EdgeData), such as the OSM way id of each edge.
using System;
using System.Collections.Generic;

namespace Itinero.Data
{
    public abstract class MetaCollection
    {
        public abstract Type ElementType { get; }

        public abstract uint Count { get; }

        /// <summary>
        /// The boxed value stored for the given id.
        /// </summary>
        public abstract object GetRaw(uint id);

        internal abstract void SetRaw(uint id, object value);
    }

    public class MetaCollection<T> : MetaCollection
    {
        private readonly List<T> _values = new List<T>();

        public override Type ElementType => typeof(T);

        public override uint Count => (uint)_values.Count;

        public T this[uint id]
        {
            get => _values[(int)id];
            set
            {
                while (_values.Count <= id) _values.Add(default(T));
                _values[(int)id] = value;
            }
        }

        public override object GetRaw(uint id) => _values[(int)id];

        internal override void SetRaw(uint id, object value) => this[id] = (T)value;
    }

    public class MetaCollectionDb
    {
        private readonly Dictionary<string, MetaCollection> _collections = new Dictionary<string, MetaCollection>();

        public IEnumerable<string> Names => _collections.Keys;

        public MetaCollection<T> AddCollection<T>(string name)
        {
            if (_collections.TryGetValue(name, out var existing)) return (MetaCollection<T>)existing;
            var collection = new MetaCollection<T>();
            _collections[name] = collection;
            return collection;
        }

        internal MetaCollection AddCollection(string name, Type type)
        {
            if (_collections.TryGetValue(name, out var existing)) return existing;
            var collection = (MetaCollection)Activator.CreateInstance(typeof(MetaCollection<>).MakeGenericType(type));
            _collections[name] = collection;
            return collection;
        }

        /// <summary>
        /// The collection with the given name, or null.
        /// </summary>
        public MetaCollection Get(string name)
        {
            _collections.TryGetValue(name, out var collection);
            return collection;
        }
    }
}
