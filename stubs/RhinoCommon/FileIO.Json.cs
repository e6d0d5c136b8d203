// Stands in for RhinoCommon (the host CAD system's SDK): the JSON form of geometry written by
// CommonObject.ToJSON and read by CommonObject.FromJSON. Own format: the geometry's points,
// faces and user dictionary, enough to round-trip what the project stores.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rhino.Collections;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    internal static class GeometryJson
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Write(object obj)
        {
            var sb = new StringBuilder();
            WriteValue(sb, ToTree(obj));
            return sb.ToString();
        }

        public static Rhino.Runtime.CommonObject Read(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            int i = 0;
            var tree = Parse(json, ref i) as Dictionary<string, object>;
            return tree == null ? null : FromTree(tree) as Rhino.Runtime.CommonObject;
        }

        static List<object> Pts(IEnumerable<Point3d> pts) => pts.Select(p => (object)new List<object> { p.X, p.Y, p.Z }).ToList();
        static Point3d Pt(object o) { var l = (List<object>)o; return new Point3d((double)l[0], (double)l[1], (double)l[2]); }

        /// <summary>
        /// Only Mesh, Point, Curve, PointCloud and ArchivableDictionary get a tree here. Any other
        /// object gives null, which Write emits as the JSON literal null. RhinoCommon's ToJSON
        /// instead encodes any CommonObject as a whole archived object.
        /// </summary>
        static object ToTree(object obj)
        {
            var d = new Dictionary<string, object>();
            switch (obj)
            {
                // A mesh keeps just its vertices, its face index lists and its vertex colours, and
                // no other mesh data is written. On read, FromTree rebuilds the normals with
                // ComputeNormals rather than restoring stored ones.
                case Mesh m:
                    d["type"] = "Mesh";
                    d["v"] = Pts(m.Vertices.P);
                    d["f"] = m.Faces.Select(f => (object)f.Indices.Select(x => (object)(double)x).ToList()).ToList();
                    d["c"] = m.VertexColors.Select(c => (object)(double)c.ToArgb()).ToList();
                    break;
                case Point p:
                    d["type"] = "Point"; d["p"] = Pts(new[] { p.Location })[0];
                    break;
                // Curves are written as their point list alone, so a NurbsCurve is rebuilt from
                // those points only. Every curve type other than LineCurve and NurbsCurve reads
                // back as a PolylineCurve. The RhinoCommon format keeps the full curve definition.
                case Curve c:
                    d["type"] = c is LineCurve ? "LineCurve" : c is NurbsCurve ? "NurbsCurve" : "PolylineCurve";
                    d["p"] = Pts(c.Pts);
                    break;
                case PointCloud pc:
                    d["type"] = "PointCloud"; d["p"] = Pts(pc.GetPoints());
                    break;
                case ArchivableDictionary ad:
                    d["type"] = "Dict";
                    d["k"] = ad.Select(kv => (object)new List<object> { kv.Key, ValueTree(kv.Value) }).ToList();
                    return d;
                default:
                    return null;
            }
            if (obj is GeometryBase g && g.UserDictionary.Count > 0) d["u"] = ToTree(g.UserDictionary);
            return d;
        }

        static object ValueTree(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return new Dictionary<string, object> { ["t"] = "s", ["v"] = s };
                case int n: return new Dictionary<string, object> { ["t"] = "i", ["v"] = (double)n };
                case long n: return new Dictionary<string, object> { ["t"] = "l", ["v"] = (double)n };
                case float n: return new Dictionary<string, object> { ["t"] = "f", ["v"] = (double)n };
                case double n: return new Dictionary<string, object> { ["t"] = "d", ["v"] = n };
                case bool b: return new Dictionary<string, object> { ["t"] = "b", ["v"] = b };
                case Guid g: return new Dictionary<string, object> { ["t"] = "g", ["v"] = g.ToString() };
                case Point3d p: return new Dictionary<string, object> { ["t"] = "p", ["v"] = Pts(new[] { p })[0] };
                case string[] sa: return new Dictionary<string, object> { ["t"] = "sa", ["v"] = sa.Cast<object>().ToList() };
                case int[] ia: return new Dictionary<string, object> { ["t"] = "ia", ["v"] = ia.Select(x => (object)(double)x).ToList() };
                case double[] da: return new Dictionary<string, object> { ["t"] = "da", ["v"] = da.Cast<object>().ToList() };
                // Some values are not in the list above and are neither geometry nor a dictionary,
                // such as a Transform stored with Set. Such a value is written as its ToString
                // text under tag s and comes back as a string. RhinoCommon's archive keeps a
                // Transform entry as a transform.
                default:
                    var t = ToTree(v);
                    return t == null ? new Dictionary<string, object> { ["t"] = "s", ["v"] = v.ToString() } : new Dictionary<string, object> { ["t"] = "o", ["v"] = t };
            }
        }

        static object FromValueTree(object o)
        {
            if (!(o is Dictionary<string, object> d)) return null;
            var v = d["v"];
            switch ((string)d["t"])
            {
                case "s": return (string)v;
                case "i": return (int)(double)v;
                case "l": return (long)(double)v;
                case "f": return (float)(double)v;
                case "d": return (double)v;
                case "b": return (bool)v;
                case "g": return Guid.Parse((string)v);
                case "p": return Pt(v);
                case "sa": return ((List<object>)v).Cast<string>().ToArray();
                case "ia": return ((List<object>)v).Select(x => (int)(double)x).ToArray();
                case "da": return ((List<object>)v).Cast<double>().ToArray();
                default: return FromTree((Dictionary<string, object>)v);
            }
        }

        static object FromTree(Dictionary<string, object> d)
        {
            GeometryBase g;
            switch ((string)d["type"])
            {
                case "Dict":
                    var ad = new ArchivableDictionary();
                    foreach (List<object> kv in (List<object>)d["k"]) ad[(string)kv[0]] = FromValueTree(kv[1]);
                    return ad;
                case "Mesh":
                    var m = new Mesh();
                    m.Vertices.AddVertices(((List<object>)d["v"]).Select(Pt));
                    foreach (List<object> f in (List<object>)d["f"])
                    {
                        var ix = f.Select(x => (int)(double)x).ToArray();
                        if (ix.Length == 4) m.Faces.AddFace(ix[0], ix[1], ix[2], ix[3]); else m.Faces.AddFace(ix[0], ix[1], ix[2]);
                    }
                    if (d.TryGetValue("c", out var cs)) foreach (var c in (List<object>)cs) m.VertexColors.Add(System.Drawing.Color.FromArgb((int)(double)c));
                    m.Normals.ComputeNormals();
                    g = m; break;
                case "Point": g = new Point(Pt(d["p"])); break;
                case "PointCloud": g = new PointCloud(((List<object>)d["p"]).Select(Pt)); break;
                case "LineCurve": { var p = ((List<object>)d["p"]).Select(Pt).ToList(); g = new LineCurve(p[0], p[1]); break; }
                case "NurbsCurve": g = new NurbsCurve(((List<object>)d["p"]).Select(Pt)); break;
                default: g = new PolylineCurve(((List<object>)d["p"]).Select(Pt)); break;
            }
            if (d.TryGetValue("u", out var u)) g.UserDictionary.AddContentsFrom((ArchivableDictionary)FromTree((Dictionary<string, object>)u));
            return g;
        }

        static void WriteValue(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case double n: sb.Append(n.ToString("R", Inv)); break;
                case string s:
                    sb.Append('"');
                    foreach (var ch in s)
                    {
                        if (ch == '"' || ch == '\\') sb.Append('\\').Append(ch);
                        else if (ch < 32) sb.Append("\\u").Append(((int)ch).ToString("x4"));
                        else sb.Append(ch);
                    }
                    sb.Append('"'); break;
                case Dictionary<string, object> d:
                    sb.Append('{'); bool first = true;
                    foreach (var kv in d) { if (!first) sb.Append(','); first = false; WriteValue(sb, kv.Key); sb.Append(':'); WriteValue(sb, kv.Value); }
                    sb.Append('}'); break;
                case List<object> l:
                    sb.Append('[');
                    for (int i = 0; i < l.Count; i++) { if (i > 0) sb.Append(','); WriteValue(sb, l[i]); }
                    sb.Append(']'); break;
            }
        }

        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Parse(string s, ref int i)
        {
            Ws(s, ref i);
            var c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>(); i++; Ws(s, ref i);
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    var k = (string)Parse(s, ref i); Ws(s, ref i); i++; // ':'
                    d[k] = Parse(s, ref i); Ws(s, ref i);
                    if (s[i++] == '}') return d;
                }
            }
            if (c == '[')
            {
                var l = new List<object>(); i++; Ws(s, ref i);
                if (s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Parse(s, ref i)); Ws(s, ref i);
                    if (s[i++] == ']') return l;
                }
            }
            if (c == '"')
            {
                var sb = new StringBuilder(); i++;
                while (s[i] != '"')
                {
                    if (s[i] == '\\')
                    {
                        i++;
                        if (s[i] == 'u') { sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 5; continue; }
                        sb.Append(s[i] == 'n' ? '\n' : s[i] == 't' ? '\t' : s[i]); i++; continue;
                    }
                    sb.Append(s[i++]);
                }
                i++; return sb.ToString();
            }
            if (s.Substring(i).StartsWith("true")) { i += 4; return true; }
            if (s.Substring(i).StartsWith("false")) { i += 5; return false; }
            if (s.Substring(i).StartsWith("null")) { i += 4; return null; }
            int st = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            return double.Parse(s.Substring(st, i - st), Inv);
        }
    }
}
