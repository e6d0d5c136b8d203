// Stand-in for GitHub's repository contents listing (api.github.com,
// /repos/<owner>/<repo>/contents/?ref=<ref>): the files of
// data/raw.githubusercontent.com/<owner>/<repo>/<ref>/ as a JSON array of
// {name, path, size, type, download_url}, the download_url on this server (served there as plain
// files); 404 as GitHub's when there is no such ref.
using Newtonsoft.Json.Linq;

namespace DataServer
{
    public static class GitHub
    {
        public static readonly System.Text.RegularExpressions.Regex Contents =
            new System.Text.RegularExpressions.Regex(@"^api\.github\.com/repos/([^/]+)/([^/]+)/contents/?$");

        public static Answer Listing(Request request)
        {
            var m = Contents.Match(request.Host + "/" + request.Path);
            string owner = m.Groups[1].Value, repo = m.Groups[2].Value, gitRef = request.Query["ref"] ?? "main";
            var folder = Path.Combine(Program.DataFolder, "raw.githubusercontent.com", owner, repo, gitRef);
            if (gitRef.Contains("..") || !Directory.Exists(folder))
                return Answer.Text(404, $"{{\"message\":\"No commit found for the ref {gitRef}\",\"status\":\"404\"}}", "application/json");
            var list = new JArray();
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                var name = Path.GetFileName(file);
                list.Add(new JObject
                {
                    ["name"] = name,
                    ["path"] = name,
                    ["size"] = new FileInfo(file).Length,
                    ["type"] = "file",
                    ["download_url"] = request.Server + string.Join("/", new[] { "raw.githubusercontent.com", owner, repo, gitRef, name }.Select(Uri.EscapeDataString)),
                });
            }
            return Answer.Json(list.ToString());
        }
    }
}
