// Stand-in for the plain file hosts (download.geofabrik.de's regional extracts, the SRTM tile
// zips, climate.onebuilding.org's weather zips, raw.githubusercontent.com's template files): the
// file data/<host>/<path>, GET and HEAD; 404 where there is no such file.
namespace DataServer
{
    public static class Files
    {
        public static Answer Get(Request request)
        {
            if (request.Path.Split('/').Contains("..")) return Answer.NotFound();
            var file = Path.Combine(request.HostFolder, request.Path);
            if (request.Path.Length == 0 || !File.Exists(file)) return Answer.NotFound();
            return new Answer { Body = File.ReadAllBytes(file) };
        }
    }
}
