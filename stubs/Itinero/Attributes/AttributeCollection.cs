// Stand-in for Itinero's Itinero.Attributes: the tag sets of the network's edges (a way's tags)
// and the index that stores each distinct set once (RouterDb.EdgeMeta).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Itinero.Attributes
{
    public interface IAttributeCollection : IEnumerable<KeyValuePair<string, string>>
    {
        int Count { get; }
        bool TryGetValue(string key, out string value);
    }

    public class AttributeCollection : IAttributeCollection
    {
        private readonly SortedDictionary<string, string> _tags = new SortedDictionary<string, string>(System.StringComparer.Ordinal);

        public AttributeCollection()
        {
        }

        public AttributeCollection(IEnumerable<KeyValuePair<string, string>> tags)
        {
            foreach (var tag in tags) _tags[tag.Key] = tag.Value;
        }

        public int Count => _tags.Count;

        public void AddOrReplace(string key, string value) => _tags[key] = value;

        public bool TryGetValue(string key, out string value) => _tags.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _tags.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// A text that is equal for equal tag sets (keys are sorted).
        /// </summary>
        internal string Signature => string.Join("\u0001", _tags.Select(t => t.Key + "\u0002" + t.Value));
    }

    /// <summary>
    /// Stores distinct tag sets; an id is the position of a set.
    /// </summary>
    public class AttributesIndex
    {
        private readonly List<AttributeCollection> _collections = new List<AttributeCollection>();
        private readonly Dictionary<string, uint> _ids = new Dictionary<string, uint>();

        public uint Count => (uint)_collections.Count;

        public uint Add(IAttributeCollection attributes)
        {
            var collection = attributes as AttributeCollection ?? new AttributeCollection(attributes);
            var signature = collection.Signature;
            if (_ids.TryGetValue(signature, out var id)) return id;
            id = (uint)_collections.Count;
            _collections.Add(collection);
            _ids[signature] = id;
            return id;
        }

        public IAttributeCollection Get(uint id) => _collections[(int)id];
    }
}
