// Stands in for RhinoCommon (the host CAD system's SDK): Rhino.Collections. ArchivableDictionary
// is a real keyed store (insertion ordered); Point3dList a real list of points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>
    /// RhinoList derives from List&lt;T&gt; in this stub, so it carries every List&lt;T&gt; member.
    /// The RhinoCommon class implements IList&lt;T&gt; itself and does not inherit List&lt;T&gt;.
    /// </summary>
    public class RhinoList<T> : List<T>
    {
        public RhinoList() { }
        public RhinoList(int capacity) : base(capacity) { }
        public RhinoList(IEnumerable<T> collection) : base(collection) { }
    }

    public class Point3dList : RhinoList<Point3d>
    {
        public Point3dList() { }
        public Point3dList(int capacity) : base(capacity) { }
        public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
        public Point3dList(params Point3d[] initialPoints) : base(initialPoints) { }
        public void Transform(Transform xform) { for (int i = 0; i < Count; i++) this[i] = xform * this[i]; }
    }


    /// <summary>Keyed store of values (strings, numbers, bools, geometry, nested dictionaries),
    /// kept in insertion order.</summary>
    public class ArchivableDictionary : IEnumerable<KeyValuePair<string, object>>, ICloneable
    {
        readonly List<string> m_keys = new List<string>();
        readonly Dictionary<string, object> m_items = new Dictionary<string, object>();

        public ArchivableDictionary() { }
        public ArchivableDictionary(int version) { Version = version; }
        public ArchivableDictionary(int version, string name) { Version = version; Name = name; }

        public int Version { get; set; }
        public string Name { get; set; }
        public int Count => m_keys.Count;
        public string[] Keys => m_keys.ToArray();
        public object[] Values => m_keys.Select(k => m_items[k]).ToArray();
        public bool ContainsKey(string key) => key != null && m_items.ContainsKey(key);

        public object this[string key]
        {
            get => m_items.TryGetValue(key, out var v) ? v : null;
            set => SetValue(key, value);
        }

        protected bool SetValue(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (!m_items.ContainsKey(key)) m_keys.Add(key);
            m_items[key] = value;
            return true;
        }

        public bool Set(string key, int val) => SetValue(key, val);
        public bool Set(string key, double val) => SetValue(key, val);
        public bool Set(string key, string val) => SetValue(key, val);
        public bool Set(string key, Transform val) => SetValue(key, val);
        public bool Set(string key, ArchivableDictionary val) => SetValue(key, val);

        public void Clear() { m_items.Clear(); m_keys.Clear(); }

        /// <summary>Copies every entry of source into this dictionary (nested dictionaries are copied too).</summary>
        public bool AddContentsFrom(ArchivableDictionary source)
        {
            if (source == null) return false;
            foreach (var kv in source) SetValue(kv.Key, kv.Value is ArchivableDictionary d ? d.Clone() : kv.Value);
            return true;
        }
        public ArchivableDictionary Clone() { var d = new ArchivableDictionary(Version, Name); d.AddContentsFrom(this); return d; }
        object ICloneable.Clone() => Clone();

        public bool TryGetValue(string key, out object value) => m_items.TryGetValue(key ?? "", out value);
        bool TryGet<T>(string key, out T value)
        {
            if (key != null && m_items.TryGetValue(key, out var v) && v is T t) { value = t; return true; }
            value = default(T); return false;
        }
        public bool TryGetString(string key, out string value) => TryGet(key, out value);
        public bool TryGetInteger(string key, out int value) => TryGet(key, out value);
        public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
        public bool TryGetFloat(string key, out float value) => TryGet(key, out value);
        public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
        public bool TryGetDictionary(string key, out ArchivableDictionary value) => TryGet(key, out value);

        public string GetString(string key, string defaultValue) => TryGetString(key, out var v) ? v : defaultValue;
        public int GetInteger(string key) => (int)m_items[key];
        public int GetInteger(string key, int defaultValue) => TryGetInteger(key, out var v) ? v : defaultValue;
        public double GetDouble(string key, double defaultValue) => TryGetDouble(key, out var v) ? v : defaultValue;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            foreach (var k in m_keys.ToArray()) yield return new KeyValuePair<string, object>(k, m_items[k]);
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
