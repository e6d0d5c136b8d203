// Stand-in for two census query services, computed from the data folder:
// - TIGERweb's ArcGIS layer query (tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/<service>/
//   MapServer/<layer>/query): the layer's features are data/<host>/.../MapServer/<layer>.geojson;
//   the where clause (FIELD='value' terms joined by AND/OR, with parentheses) picks features,
//   outFields (a comma list or *) picks their properties, returnGeometry=false drops geometry,
//   f=geojson answers a GeoJSON FeatureCollection. Errors come back as ArcGIS does: HTTP 200 with
//   an {"error": ...} body.
// - The census data API for ACS PUMS (api.census.gov/data/<year>/acs/acs1/pums): the person table
//   is data/<host>/<path>/persons.csv, whose header names the variables and the geographies
//   ("state", "public use microdata area"). for/in (name:value, value * or a comma list) pick the
//   rows, get (a comma list) the variables; the answer is a JSON array of string arrays, header row
//   first (get, then the in and for geographies); 204 with no body when no row matches, 400 text
//   for an unknown variable or geography.
// (The LODES csv.gz and the PUMA shapefile zip are plain files, served by Files.cs.)
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataServer
{
    public static class Census
    {
        public static readonly Regex TigerQuery = new Regex(@"^tigerweb\.geo\.census\.gov/arcgis/rest/services/TIGERweb/[^/]+/MapServer/\d+/query$");

        static Answer ArcGisError(string message, params string[] details) =>
            Answer.Json(new JObject { ["error"] = new JObject { ["code"] = 400, ["message"] = message, ["details"] = new JArray(details) } }.ToString(Formatting.None));

        public static Answer Tiger(Request request)
        {
            var layer = Path.Combine(request.HostFolder, request.Path.Substring(0, request.Path.Length - "/query".Length) + ".geojson");
            if (!File.Exists(layer)) return ArcGisError("Invalid URL", "Invalid URL");
            if ((request.Query["f"] ?? "html").ToLowerInvariant() != "geojson") return ArcGisError("Unable to complete operation.", "Only f=geojson is served here.");
            var features = (JArray)JObject.Parse(File.ReadAllText(layer))["features"];
            var fields = (request.Query["outFields"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList();
            var known = features.SelectMany(f => ((JObject)f["properties"]).Properties().Select(p => p.Name)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var unknown = fields.FirstOrDefault(f => f != "*" && !known.Contains(f));
            if (unknown != null) return ArcGisError("Unable to complete operation.", $"'Invalid field: {unknown}' parameter is invalid");
            Func<JObject, bool> where;
            try { where = Where.Parse(request.Query["where"] ?? "1=1"); }
            catch (FormatException e) { return ArcGisError("Unable to complete operation.", "'where' parameter is invalid", e.Message); }
            var geometry = !string.Equals(request.Query["returnGeometry"], "false", StringComparison.OrdinalIgnoreCase);
            var result = new JArray();
            foreach (JObject feature in features)
            {
                var props = (JObject)feature["properties"];
                if (!where(props)) continue;
                var kept = new JObject(props.Properties().Where(p => fields.Contains("*") || fields.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).Select(p => new JProperty(p)));
                result.Add(new JObject { ["type"] = "Feature", ["id"] = result.Count + 1, ["geometry"] = geometry ? feature["geometry"] : JValue.CreateNull(), ["properties"] = kept });
            }
            return Answer.Json(new JObject { ["type"] = "FeatureCollection", ["features"] = result }.ToString(Formatting.None));
        }

        /// <summary>The where clause: comparisons FIELD = 'text' or number (1=1 too), AND binding tighter than OR.</summary>
        sealed class Where
        {
            readonly List<string> _tokens;
            int _at;
            Where(string text) => _tokens = Regex.Matches(text, @"'(?:[^']|'')*'|[A-Za-z_][A-Za-z0-9_]*|-?\d+(?:\.\d+)?|[()=]|\S").Cast<Match>().Select(m => m.Value).ToList();

            public static Func<JObject, bool> Parse(string text)
            {
                var w = new Where(text);
                var test = w.Or();
                if (w._at != w._tokens.Count) throw new FormatException("Unexpected " + w._tokens[w._at]);
                return test;
            }

            string Next() => _at < _tokens.Count ? _tokens[_at++] : throw new FormatException("Unexpected end");
            bool Take(string word)
            {
                if (_at < _tokens.Count && string.Equals(_tokens[_at], word, StringComparison.OrdinalIgnoreCase)) { _at++; return true; }
                return false;
            }

            Func<JObject, bool> Or()
            {
                var left = And();
                while (Take("OR")) { var l = left; var r = And(); left = p => l(p) || r(p); }
                return left;
            }

            Func<JObject, bool> And()
            {
                var left = Term();
                while (Take("AND")) { var l = left; var r = Term(); left = p => l(p) && r(p); }
                return left;
            }

            Func<JObject, bool> Term()
            {
                if (Take("(")) { var inner = Or(); if (!Take(")")) throw new FormatException("Missing )"); return inner; }
                string a = Next(), b, op = Next();
                if (op != "=") throw new FormatException("Expected = after " + a);
                b = Next();
                return p => Value(p, a) == Value(p, b);
            }

            static string Value(JObject props, string token)
            {
                if (token.StartsWith("'")) return token.Substring(1, token.Length - 2).Replace("''", "'");
                if (char.IsDigit(token[0]) || token[0] == '-') return token;
                var field = props.Properties().FirstOrDefault(p => string.Equals(p.Name, token, StringComparison.OrdinalIgnoreCase));
                if (field == null) throw new FormatException("Invalid field: " + token);
                return field.Value.ToString();
            }
        }

        public static Answer Pums(Request request)
        {
            var table = Path.Combine(request.HostFolder, request.Path, "persons.csv");
            if (!File.Exists(table)) return Answer.NotFound();
            var lines = File.ReadAllLines(table).Where(l => l.Length > 0).Select(l => l.Split(',')).ToList();
            var header = lines[0].ToList();
            var get = (request.Query["get"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (get.Count == 0) return Answer.Text(400, "error: missing 'get' parameter");
            var unknown = get.FirstOrDefault(v => !header.Contains(v));
            if (unknown != null) return Answer.Text(400, $"error: error: unknown variable '{unknown}'");
            // Geographies: every "in" (repeated or joined by spaces), then "for".
            var geos = (request.Query.GetValues("in") ?? new string[0]).SelectMany(v => v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Concat(new[] { request.Query["for"] }.Where(v => v != null))
                .Select(g => (Name: g.Substring(0, Math.Max(0, g.LastIndexOf(':'))), Values: g.Substring(g.LastIndexOf(':') + 1).Split(','))).ToList();
            if (request.Query["for"] == null || geos.Any(g => !header.Contains(g.Name))) return Answer.Text(400, "error: unknown/unsupported geography hierarchy");
            var columns = get.Concat(geos.Select(g => g.Name)).Select(c => header.IndexOf(c)).ToList();
            var rows = lines.Skip(1).Where(r => geos.All(g => g.Values.Contains("*") || g.Values.Contains(r[header.IndexOf(g.Name)])))
                .Select(r => columns.Select(c => r[c]).ToArray()).ToList();
            if (rows.Count == 0) return new Answer { Status = 204 };
            rows.Insert(0, get.Concat(geos.Select(g => g.Name)).ToArray());
            return Answer.Json(JsonConvert.SerializeObject(rows));
        }
    }
}
