/*
 * Keeps a map from template folders to the Grasshopper definitions found in them, plus a remote
 * entry keyed "GitHub Templates" that is filled from a JSON directory listing fetched over HTTP.
 * The constructor registers local folders with null lists, SyncTemplateFolders scans them
 * recursively, and LoadGitHubTemplatesAsync fills the remote entry from a static cache that all
 * instances share and that is reused for thirty minutes. Template derives a display name from each
 * file path relative to its folder. The file also holds a component that imports transit lines and
 * stops from an OSM file, tags each with its most frequent transit mode and clips them to the
 * project boundary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Eto.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Prisarix.Core.Data;
namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Keys are folder paths or the literal key "GitHub Templates"; a null value means the folder
    /// is registered but has not yet been scanned.
    /// </summary>
    public class TemplateCollection : Dictionary<string, List<Template>>
    {
        private static readonly string TEMPLATES_DIR = PrisarixPath.Root;
        private static readonly string TEMPLATE_DOWNLOADS_DIR = PrisarixPath.DownloadedTemplates;
        /// <summary>
        /// EMPTY is null, so every registered folder starts with a null list until
        /// SyncTemplateFolders replaces it, and readers must expect null values.
        /// </summary>
        private static List<Template> EMPTY = null;

        // Cache Variables
        private static List<Template> _cachedGitHubTemplates = null;
        /// <summary>
        /// Static, so the thirty-minute reuse window is shared by every TemplateCollection in the
        /// process.
        /// </summary>
        private static DateTime _lastCacheTime = DateTime.MinValue;

        public TemplateCollection()
        {
            // Folders are registered only when TryCreateFolderIfAbsent reports success for the
            // root; otherwise the collection stays empty.
            if (PathExtensions.TryCreateFolderIfAbsent(TEMPLATES_DIR))
            {
                if (PathExtensions.TryCreateFolderIfAbsent(TEMPLATE_DOWNLOADS_DIR))
                {
                    this[TEMPLATE_DOWNLOADS_DIR] = EMPTY;
                }

                // Only the root's direct subfolders become keys; files deeper down are reached
                // later by the recursive scan in ListTemplatesIn.
                foreach (var folder in Directory.GetDirectories(TEMPLATES_DIR))
                {
                    this[folder] = EMPTY;
                }
            }
        }

        /// <summary>
        /// Registers a folder without scanning it; if the key already exists, its list is reset to
        /// null.
        /// </summary>
        public void Add(string folder)
        {
            this[folder] = EMPTY;
        }

        public void SyncTemplateFolders()
        {
            // The keys are copied to a list first, so the loop assigns through the indexer without
            // enumerating the live key collection.
            foreach (var folder in Keys.ToList())
            {
                // SKIP: Do not overwrite our live cache with a recursive search
                if (folder == "GitHub Templates") continue;

                // ToList runs the lazy query immediately, so each folder holds a fixed snapshot of
                // its .gh and .ghx files as they were at the time of this call.
                this[folder] = ListTemplatesIn(folder).ToList();
            }

            // Restore the cached list if we have it
            if (_cachedGitHubTemplates != null)
            {
                // This also adds the remote key when it was missing, provided an earlier fetch has
                // already filled the static cache.
                this["GitHub Templates"] = _cachedGitHubTemplates;
            }
        }

        public async Task LoadGitHubTemplatesAsync()
        {
            // Within 0.5 hours of the last successful fetch, the cached list is reused and no
            // request is made; for example, a call 20 minutes after a fetch returns here.
            if (_cachedGitHubTemplates != null && (DateTime.Now - _lastCacheTime).TotalHours < 0.5)
            {
                this["GitHub Templates"] = _cachedGitHubTemplates;
                return;
            }

            // Any failure from the network, the JSON shape or a missing property is swallowed by
            // the empty catch, which leaves the previous cache, timestamp and dictionary entry
            // unchanged.
            try
            {
                // 1. Determine Version Tag
                string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if (version == "0.0.0.0") version = "2.2.0.3";

                // 2. Construct URL with Versioned Ref
                string url = $"https://api.github.com/repos/Prisarix-io/Prisarix2-GH-Templates/contents/?ref={version}";

                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("User-Agent", "Prisarix2-Grasshopper-Plugin");
                    // The URL is passed through DataServer.Map, so the host actually contacted is
                    // whatever that mapping returns.
                    var response = await client.GetAsync(Prisarix.Core.Process.DataServer.Map(url));

                    // On a non-success status nothing changes, and because the timestamp is not
                    // reset, the next call tries again.
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();

                        using (var doc = System.Text.Json.JsonDocument.Parse(json))
                        {
                            List<Template> discoveredTemplates = new List<Template>();

                            // The response is read as a JSON array of entries with name and
                            // download_url fields; only names ending in .gh, compared without
                            // regard to case, become templates.
                            foreach (var element in doc.RootElement.EnumerateArray())
                            {
                                string name = element.GetProperty("name").GetString();

                                if (name.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
                                {
                                    string downloadUrl = element.GetProperty("download_url").GetString();

                                    // Passing the remote key makes the constructor take the file
                                    // name from the download URL; the initializer then overwrites
                                    // Name with the listed name and sets IsRemote.
                                    var template = new Template("GitHub Templates", downloadUrl)
                                    {
                                        Name = name,
                                        IsRemote = true
                                    };

                                    discoveredTemplates.Add(template);
                                }
                            }

                            // Update Cache
                            _cachedGitHubTemplates = discoveredTemplates;
                            // The timestamp is set only after a complete parse, and it starts the
                            // thirty-minute reuse window.
                            _lastCacheTime = DateTime.Now;

                            // Update the active dictionary immediately so the UI has it
                            this["GitHub Templates"] = _cachedGitHubTemplates;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Yields the stored path of every template in every scanned folder and skips folders whose
        /// list is still null; for remote templates, that path is the download URL.
        /// </summary>
        public IEnumerable<string> AllTemplates()
        {
            foreach (var folderTemplates in Values)
            {
                if (folderTemplates == EMPTY || folderTemplates == null) continue;

                foreach (var template in folderTemplates)
                {
                    yield return template.FilePath;
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the folder is missing or when the recursive listing throws,
        /// for example on a subfolder that cannot be read.
        /// </summary>
        private static IEnumerable<Template> ListTemplatesIn(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return new List<Template>();
            }
            try
            {
                // GetFiles runs eagerly inside the try, so its errors are caught here, while Where
                // and Select stay lazy and run only when the caller enumerates the result.
                return Directory
                .GetFiles(folder, "*.gh*", SearchOption.AllDirectories)
                .Where(f =>
                {
                    // The *.gh* pattern also matches other extensions that begin with .gh, so this
                    // test keeps only .gh and .ghx.
                    var ext = Path.GetExtension(f);
                    return ext.Equals(".gh", StringComparison.OrdinalIgnoreCase) || ext.Equals(".ghx", StringComparison.OrdinalIgnoreCase);
                })
                .Select((file) => new Template(folder, file));
            }
            catch
            {
                return new List<Template>();
            }
        }
    }

    /// <summary>
    /// A value type, so each copy is independent; FilePath is a local path or a remote URL, and
    /// Name is the text shown to the user.
    /// </summary>
    public struct Template
    {
        public string FilePath;
        public string Name;
        public bool IsRemote; // Flag for GitHub/Remote items

        public Template(string folder, string filePath)
        {
            FilePath = filePath;
            IsRemote = false;

            if (folder == "GitHub Templates")
            {
                Name = Path.GetFileName(filePath); // Show only filename
            }
            else
            {
                // Normalizing the folder path (remove any trailing slash)
                var normalizedFolder = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // The full directory of the found file
                var fileDirectory = Path.GetDirectoryName(filePath);

                // Calculate the relative path from the folder's root to the file's directory
                var relativePath = string.Empty;
                // The prefix test ignores case; a file whose directory does not start with the
                // folder gets an empty relative path and is named by its file name alone.
                if (fileDirectory.StartsWith(normalizedFolder, StringComparison.OrdinalIgnoreCase))
                {
                    relativePath = fileDirectory.Substring(normalizedFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }

                // For folder root/ and file root/sub/a.gh, the normalized folder is root, the file
                // directory is root/sub, the relative path is sub and Name becomes sub/a with the
                // platform separator; a file directly in root gives just a.
                if (relativePath.Length > 0)
                {
                    // Combine the subfolder structure with the filename
                    Name = Path.Combine(relativePath, Path.GetFileNameWithoutExtension(filePath));
                }
                else
                {
                    // Direct child of root
                    Name = Path.GetFileNameWithoutExtension(filePath);
                }
            }
        }
    }

    /// <summary>
    /// Builds transit line curves and stop points from the OSM file named in the project setting,
    /// with optional terrain elevation, and outputs them clipped to the project boundary.
    /// </summary>
    public class ImportPublicTransitsComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public ImportPublicTransitsComponent() : base(
            "Import Public Transits",
            "Import Public Transits",
            "Import Public Transits",
            PrisarixDefault.Category,
            PrisarixDefault.SubCategoryDownloadImport)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(
                new GH_DropdownParam(
                    list: new string[] { "osm" },
                    name: "Data Source",
                    nickname: "Data Source",
                    description: "Data Source",
                    input: this,
                    value: "osm"
                    ));
            // Solve reads its inputs by these indices: 0 is the project setting, 1 the data source
            // dropdown and 2 the terrain toggle.
            pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain", "Terrain", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Transit Lines", "Transit Lines", "Transit Lines", GH_ParamAccess.list);
            pManager.AddParameter(new PrisarixPointParam(), "Transit Stops", "Transit Stops", "Transit Stops", GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            // Get User Inputs
            PrisarixProjectSetting setting = null;
            bool terrain = false;
            DA.GetData(0, ref setting);
            DA.GetData(2, ref terrain);
            string dataSource = string.Empty;
            DA.GetData(1, ref dataSource);

            // Retrieve .osm.pbf File
            string filePath = setting.OsmFilePath;

            var prisarixTransitGeos = new List<PrisarixTransitGeo>();
            var polylines = new List<Curve>();
            var points = new List<GH_MetaPoint>();

            var geometries = new List<GeometryBase>();
            var filteredGeometries = new List<GeometryBase>();
            var pointGeometries = new List<GeometryBase>();
            var filteredPointGeometries = new List<GeometryBase>();

            var perimeter = 100;
            var step = 100;

            // Fetch Elevation Data Grid
            ElevationGrid grid = null;
            // The elevation grid is deserialized with protobuf only when a path is set; otherwise
            // null is handed to the import helper.
            if (setting.ElevationFilePath != string.Empty)
            {
                using var fs = File.OpenRead(setting.ElevationFilePath);
                grid = ProtoBuf.Serializer.Deserialize<ElevationGrid>(fs);
            }

            using (var fs = new FileInfo(filePath).OpenRead())
            {
                OsmSharp.Streams.OsmStreamSource source = null;
                if (filePath.EndsWith(".osm.pbf"))
                    source = new OsmSharp.Streams.PBFOsmStreamSource(fs);
                else if (filePath.EndsWith(".osm"))
                    source = new OsmSharp.Streams.XmlOsmStreamSource(fs);

                // Polylines
                var filters = Key.OsmTags_Transit.ToList();
                // Lines are imported with the transit tags as filters and the Polyline kind, and
                // the loop casts every result to PolylineCurve.
                geometries = PrisarixGhHelpers.ImportGeometriesFromOsm(setting, terrain, filters, new List<string> { "Polyline" }, grid, perimeter, step);
                foreach (PolylineCurve curve in geometries)
                {
                    Metadata data = (Metadata)curve.UserDictionary[Key.METADATA_GH];
                    var tags = new List<Key.PrisarixTransitMode>();
                    // Each key=value pair in the metadata is tested as a transit mode, and only
                    // modes other than Other are collected; for example, bus, tram, bus gives bus,
                    // and with no match the tag stays Other.
                    var tag = Key.PrisarixTransitMode.Other;
                    foreach (var kv in data)
                    {
                        var pair = string.Format("{0}={1}", kv.Key.ToString(), kv.Value.ToString());
                        if (Key.TryGetTransitMode(pair, out var mode))
                        {
                            if (mode != Key.PrisarixTransitMode.Other)
                                tags.Add(mode.Value);
                        }
                    }
                    if (tags.Count > 0)
                        tag = tags.GroupBy(x => x).OrderByDescending(g => g.Count()).First().Key;
                    prisarixTransitGeos.Add(new PrisarixTransitGeo(curve, tag));
                    data[Key.PRISARIX_METADATA_DATASOURCE] = dataSource;
                    // The user dictionary is emptied and then given the cloned metadata, which now
                    // carries the data source, so the metadata key is the only entry left.
                    curve.UserDictionary.Clear();
                    curve.UserDictionary.Set(Key.METADATA_GH, data.Clone());
                    polylines.Add(curve);
                }
                // Lines are clipped after tagging, whereas stops are clipped before tagging, so
                // only stops inside the boundary are tagged and wrapped as points.
                filteredGeometries = PrisarixGhHelpers.ClipGeometriesToBoundary(setting, polylines, -1);

                // Points
                filters = Key.OsmTags_TransitStops.ToList();
                pointGeometries = PrisarixGhHelpers.ImportGeometriesFromOsm(setting, terrain, filters, new List<string> { "Point" }, grid, perimeter, step);
                filteredPointGeometries = PrisarixGhHelpers.ClipGeometriesToBoundary(setting, pointGeometries, -1);
                foreach (Rhino.Geometry.Point point in filteredPointGeometries)
                {
                    Metadata data = (Metadata)point.UserDictionary[Key.METADATA_GH];
                    var tags = new List<Key.PrisarixTransitMode>();
                    var tag = Key.PrisarixTransitMode.Other;
                    foreach (var kv in data)
                    {
                        var pair = string.Format("{0}={1}", kv.Key.ToString(), kv.Value.ToString());
                        if (Key.TryGetTransitMode(pair, out var mode))
                        {
                            if (mode != Key.PrisarixTransitMode.Other)
                                tags.Add(mode.Value);
                        }
                    }
                    if (tags.Count > 0)
                        tag = tags.GroupBy(x => x).OrderByDescending(g => g.Count()).First().Key;
                    prisarixTransitGeos.Add(new PrisarixTransitGeo(point, tag));
                    data[Key.PRISARIX_METADATA_DATASOURCE] = dataSource;
                    point.UserDictionary.Clear();
                    point.UserDictionary.Set(Key.METADATA_GH, data.Clone());
                    points.Add(new GH_MetaPoint(point));
                }
            }

            // Set Grasshopper out
            DA.SetDataList(0, filteredGeometries);
            // The stops go out as GH_MetaPoint wrappers of the clipped points, carrying the
            // metadata set above.
            DA.SetDataList(1, points);
        }

        protected override Bitmap Icon => Resources.prisarix2_icon_ImportPrisarixTransitComponent;
        public override Guid ComponentGuid => new Guid("d0d7d87c-78ec-455f-bf15-4a04dc4358a8");
    }
}
