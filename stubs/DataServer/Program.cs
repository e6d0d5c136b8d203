// Stand-in for the outside data services the download jobs call (OpenStreetMap, Geofabrik, the
// census geocoder, SRTM tiles, climate.onebuilding.org, USGS 3DEP, the GitHub template repository).
// One loopback HTTP server answers <server>/<original host>/<path>?<query> (the mapping Core's
// DataServer.Map makes when PRISARIX_DATA_SERVER is set). A request whose host and path name a
// service in Services is computed by that service from the data folder; any other request is a
// plain file under data/<host>/<path> (Files.cs).
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;

namespace DataServer
{
    /// <summary>One request: the original host, its path (without the leading slash) and query.</summary>
    public sealed class Request
    {
        public string Method, Host, Path;
        public NameValueCollection Query;
        /// <summary>The server's own base address (ends with /), for answers that link back to it.</summary>
        public string Server;
        /// <summary>The data folder of the request's host: data/&lt;host&gt;.</summary>
        public string HostFolder => System.IO.Path.Combine(Program.DataFolder, Host);
    }

    /// <summary>An answer: status, content type and body (HEAD sends the headers only).</summary>
    public sealed class Answer
    {
        public int Status = 200;
        public string ContentType = "application/octet-stream";
        public byte[] Body = new byte[0];

        public static Answer Text(int status, string text, string contentType = "text/plain") =>
            new Answer { Status = status, ContentType = contentType + "; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        public static Answer Json(string json) => Text(200, json, "application/json");
        public static Answer NotFound() => Text(404, "Not Found");
    }

    public sealed class Program : IDisposable
    {
        /// <summary>Services by "host/path"; every other request is a file (Files.Get).</summary>
        public static readonly Dictionary<string, Func<Request, Answer>> Services = new Dictionary<string, Func<Request, Answer>>
        {
            ["api.census.gov/data/2023/acs/acs1/pums"] = Census.Pums,
            ["www.openstreetmap.org/api/0.6/map"] = Osm.Map,
            ["api.openstreetmap.org/api/0.6/map"] = Osm.Map,
            ["geocoding.geo.census.gov/geocoder/geographies/coordinates"] = Geocoder.Coordinates,
            ["elevation.nationalmap.gov/arcgis/rest/services/3DEPElevation/ImageServer/exportImage"] = Elevation.ExportImage,
        };

        /// <summary>Services whose path holds names (owner/repository): the key is matched as a pattern.</summary>
        public static readonly List<(System.Text.RegularExpressions.Regex Pattern, Func<Request, Answer> Serve)> Patterns =
            new List<(System.Text.RegularExpressions.Regex, Func<Request, Answer>)>
        {
            (Census.TigerQuery, Census.Tiger),
            (GitHub.Contents, GitHub.Listing),
        };

        /// <summary>The data folder: data/ beside the program (copied there by the build).</summary>
        public static string DataFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        private readonly Stubs.LoopbackListener _listener;

        /// <summary>The base address to put in PRISARIX_DATA_SERVER, e.g. http://127.0.0.1:5000/.</summary>
        public string Address => _listener.Address;

        /// <summary>Starts listening on the given port, or on a free one when it is 0.</summary>
        public Program(int port = 0) => _listener = new Stubs.LoopbackListener(port, Answer);

        private void Answer(HttpListenerContext ctx)
        {
            try
            {
                var answer = Route(ctx.Request);
                ctx.Response.StatusCode = answer.Status;
                ctx.Response.ContentType = answer.ContentType;
                ctx.Response.ContentLength64 = answer.Body.Length;
                if (ctx.Request.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                ctx.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ctx.Request.RawUrl + ": " + ex);
                try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch { ctx.Response.Abort(); }
            }
        }

        private Answer Route(HttpListenerRequest http)
        {
            // RawUrl keeps the path as sent: /<host>/<path>?<query>
            var raw = http.RawUrl;
            var q = raw.IndexOf('?');
            var path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).TrimStart('/');
            var slash = path.IndexOf('/');
            var request = new Request
            {
                Method = http.HttpMethod,
                Host = slash < 0 ? path : path.Substring(0, slash),
                Path = slash < 0 ? "" : path.Substring(slash + 1),
                Query = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1)),
                Server = Address,
            };
            if (Services.TryGetValue(request.Host + "/" + request.Path.TrimEnd('/'), out var service)) return service(request);
            foreach (var (pattern, serve) in Patterns)
                if (pattern.IsMatch(request.Host + "/" + request.Path)) return serve(request);
            return Files.Get(request);
        }

        public void Dispose() => _listener.Dispose();

        private static void Main(string[] args)
        {
            using (var server = new Program(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("export PRISARIX_DATA_SERVER=" + server.Address);
                Console.WriteLine("Serving " + DataFolder + " until stopped (Ctrl+C).");
                Thread.Sleep(Timeout.Infinite); // stdin is left alone, so it serves in the background too
            }
        }
    }
}
