/*
 * Metadata dictionary built on Rhino's ArchivableDictionary. Writes made through its own members
 * only store strings, ints and doubles, and numbers are read back whatever form they were saved
 * in. Constructors copy from an existing dictionary, from string tags, or from parallel key and
 * value lists. TryGetNumber and GetNumber let parsers treat numeric text and numeric values alike.
 */
using Rhino;
using Rhino.Collections;
using System;
using System.Text;
using System.Xml.Serialization;

namespace Prisarix.Core
{
    public class Metadata : ArchivableDictionary
    {
        /// <summary>
        /// The new indexer hides the base one, so the type check in SetValue applies only when the
        /// object is used through a Metadata reference.
        /// </summary>
        public new object this[string key] { get => base[key]; set => SetValue(key, value); }

        public Metadata(ArchivableDictionary dict)
        {
            // A null dictionary gives empty metadata.
            if (dict != null) AddContentsFrom(dict);
        }

        public Metadata() { }

        /// <summary>
        /// Text metadata, e.g. the tags of a map feature.
        /// </summary>
        public Metadata(IDictionary<string, string> dict)
        {
            foreach (var kv in dict) SetValue(kv.Key, kv.Value);
        }

        /// <summary>
        /// Keys and values paired by position.
        /// </summary>
        public Metadata((List<string> keys, List<string> values) pairs)
        {
            // Pairs are matched by index over the keys. A shorter values list throws
            // ArgumentOutOfRangeException, and extra values are ignored.
            for (int i = 0; i < pairs.keys.Count; i++) SetValue(pairs.keys[i], pairs.values[i]);
        }

        public override string ToString()
        {
            return string.Format("Metadata (keys={0})", Count);
        }

        public string Print()
        {
            var sb = new StringBuilder();
            foreach (var item in this)
            {
                sb.AppendLine(item.Key + ": " + item.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the value of key in metadata as a double
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool TryGetNumber(string key, out double value)
        {
            // Stored types are tried in the order double, float, integer, then string. Text is
            // parsed with the current culture's number format, and text that fails to parse
            // returns false with value 0.
            if (TryGetDouble(key, out var number))
            {
                value = number;
                return true;
            }
            else if (TryGetFloat(key, out var floatNumber))
            {
                value = floatNumber;
                return true;
            }
            else if (TryGetInteger(key, out var intNumber))
            {
                value = intNumber;
                return true;
            }
            else if (TryGetString(key, out var stringNumber))
            {
                try
                {
                    value = Double.Parse(stringNumber);
                    return true;
                }
                catch (Exception) {}
            }
            
            value = 0;
            return false;
        }

        public double GetNumber(string key, double defaultValue)
        {
            if (TryGetNumber(key, out var value))
            {
                return value;
            } else
            {
                return defaultValue;
            }
        }

        #region private methods

        private void SetValue(string key, object value)
        {
            // A null value is skipped, neither stored nor removing an existing key.
            if (value == null) return;

            if (value is string str)
            {
                Set(key, str);
            } else if (value is int i1)
            {
                Set(key, i1);
            } else if (value is double d)
            {
                Set(key, d);
            }
            else
            {
                throw new ArgumentException("Invalid data type, only serializable types allowed");
            }
        }

        #endregion
    }
}
