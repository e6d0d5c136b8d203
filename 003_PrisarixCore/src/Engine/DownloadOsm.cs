/*
 * Produces an OpenStreetMap extract covering a bounding box. TryDownloadSmall requests the box
 * directly. Run looks up the regional extract for each box corner and the centre, downloads each
 * region file beside osmFilePath unless it exists, crops each to the box, merges them when there
 * are several and writes the OSM_PBF_EXTENSION path. RunAsync does the same for the centre region
 * only, holding the download in memory. At each cancellation check both delete the current output
 * path and return an empty string.
 */
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine;

public static class DownloadOsm
{
    /// <summary>
    /// finalPath is set before the download, so it names the intended file even when false is
    /// returned.
    /// </summary>
    public static bool TryDownloadSmall(string osmFilePath, double top, double bottom, double right, double left, out string finalPath)
    {
        finalPath = osmFilePath + Key.OSM_EXTENSION;
        return TryDownloadSmallOsm(finalPath, top, bottom, right, left);
    }
    
    /// <summary>
    /// Returns the written path on success, or an empty string on cancellation or a failed region
    /// download. When no region resolves it returns a message text instead, so a non-empty result
    /// is not always a path.
    /// </summary>
    public static string? Run(CancellationToken ct, ProgressBar pb, double progress, string osmFilePath, double top, double bottom, double right, double left, bool overwrite = false)
    {
        var finalPath = osmFilePath + Key.OSM_EXTENSION;
        // Until the output is written, finalPath still holds the OSM_EXTENSION path, so an early
        // cancellation deletes that file.
        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }
        
        List<OsmRegion> regions = new List<OsmRegion>();
        // Tuples are (lat, lon). Regions are not deduplicated, so points sharing a region add it
        // repeatedly. Later entries skip the download because the file exists, but their paths are
        // still cropped and merged again.
        List<(double lat, double lon)> points = new() {
            (top, right),
            (bottom, left),
            (top, left),
            (bottom, right),
            ((top + bottom) / 2, (right + left) / 2)
        };
        foreach (var p in points)
        {
            // A failed lookup for one point is logged and that point is skipped. The run stops
            // only when every point fails.
            try
            {
                var region = GeoCoding.GetGeofabrikSlug(p.lat, p.lon);
                regions.Add(new OsmRegion {RegionName1 = "north-america", RegionName2 = "us", RegionName3 = region});
            }
            catch (Exception ex)
            {
                pb.Log(ex.ToString());
            }
        }
        
        if (regions.Count() == 0)
        {
            pb.Log("OSM download request exceed limit; Only USA use cases are allowed for large-scale OSM downloading");
            return "OSM download request exceed limit; Only USA use cases are allowed for large-scale OSM downloading";
        }
        List<string> osmPaths = new List<string>();
        foreach (var region in regions)
        {
            string osmUrl = DownloadExtension.GenOsmUrl(region.RegionName1, region.RegionName2, region.RegionName3);
            PrisarixDownload osmDownload = new PrisarixDownload(osmUrl);
            // Region files are stored in the parent folder of osmFilePath as <slug>.osm.pbf and
            // reused whenever they exist.
            string stateOsmPath = Path.Combine(Directory.GetParent(osmFilePath).FullName, region.RegionName3+".osm.pbf");
            pb.Update(pb.Progress);
            if (File.Exists(stateOsmPath))
            {
                pb.Log($"--------- Found existing file: {stateOsmPath}");
            }
            else
            {
                osmDownload.StartDownloadToFile(stateOsmPath);
                // On error the partial region file is removed and the run ends with an empty
                // string. Region files already fetched stay on disk.
                if (osmDownload.DownloadError)
                {
                    if (File.Exists(stateOsmPath))
                        File.Delete(stateOsmPath);
                    pb.Log($"--------- Failed downloading large-scale osm data to {stateOsmPath}");
                    return string.Empty;
                }
                pb.Log($"--------- Finish downloading large-scale osm data to {stateOsmPath}");
            }
            osmPaths.Add(stateOsmPath);
        }
        pb.Update(pb.Progress + progress / 3);

        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }

        pb.Log("--------- Start cropping from large-scale osm data (This process may take minutes)");
        pb.Update(pb.Progress + progress / 3);
        // Each crop hands its stream back through the out argument into this variable. The stream
        // held at the end is disposed before returning.
        Stream stateOsmStream = new MemoryStream();
        List<OsmSharp.Streams.OsmStreamSource> osmList = new List<OsmSharp.Streams.OsmStreamSource>();
        foreach (var path in osmPaths)
        {
            var stateOsm = OsmExtension.CropOsm(path, left, right, top, bottom, out stateOsmStream);
            osmList.Add(stateOsm);
        }
        // regions is non-empty here, so First cannot throw, and merging happens only with two or
        // more sources.
        var finalOsm = osmList.First();
        if(osmList.Count > 1) finalOsm = OsmExtension.MergeOsm(osmList);
        pb.Update(pb.Progress + progress / 3 * 2);
        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }
        // From here on finalPath names the written output, so the last cancellation check deletes
        // that file.
        finalPath = osmFilePath + Key.OSM_PBF_EXTENSION;
        OsmExtension.WriteToOSM(finalOsm, finalPath);
        pb.Log("--------- Writing OSM file");
        pb.Update(pb.Progress + progress);
        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }
        stateOsmStream.Dispose();
        return finalPath;
    }
    
    /// <summary>
    /// Fetches the state file of the region at the box's centre.
    /// </summary>
    public static async Task<string?> RunAsync(CancellationToken ct, string osmFilePath, double top, double bottom, double right, double left, bool overwrite = false)
    {
        // Progress goes to the Eto helpers at fixed fractions from 0.1 to 1, not to a ProgressBar.
        Utility.UpdateEtoProgressBar(0.1);
        Utility.UpdateEtoStepInfo("Downloading osm data");
        Console.WriteLine("--- Site is too large. Cannot download directly from osm API");
        Console.WriteLine("--- Start downloading state-wise osm");
        Utility.UpdateEtoProgressBar(0.3);
        Utility.UpdateEtoStepInfo("Downloading large-scale osm data");
        var finalPath = osmFilePath + Key.OSM_EXTENSION;
        
        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }
        
        // Only the centre is looked up, so a box spanning two regions is cropped from one region's
        // data. stateOsmPath always carries the fixed name state.osm.pbf.
        string stateFullName = GeoCoding.GetGeofabrikSlug((top + bottom) / 2, (right + left) / 2);
        string stateOsmPath = Path.Combine(Directory.GetParent(osmFilePath).FullName, "state.osm.pbf");
        
        string osmUrl = DownloadExtension.GenOsmUrl(stateFullName);
        PrisarixDownload osmDownload = new PrisarixDownload(osmUrl);
        MemoryStream stateOsmStream = await osmDownload.DownloadToStreamAsync(stateOsmPath, ct);
        Utility.UpdateEtoProgressBar(0.7);
        
        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }
        
        Console.WriteLine("--- Start cropping state osm");
        var cropped = OsmExtension.CropOsm(stateOsmStream, left, right, top, bottom);
        Utility.UpdateEtoProgressBar(0.9);
        
        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }

        finalPath = osmFilePath + Key.OSM_PBF_EXTENSION;
        
        OsmExtension.WriteToOSM(cropped, finalPath);
        Utility.UpdateEtoProgressBar(1);
        
        if (ct.IsCancellationRequested)
        {
            // 如果已经写入过指定路径的文件，也可选择删除它
            if (File.Exists(finalPath))
                File.Delete(finalPath);
            return string.Empty;
        }
        
        stateOsmStream.Dispose();
        return finalPath;
    }

    private static bool TryDownloadSmallOsm(string filePath, double top, double bottom, double right, double left)
    {
        // Arguments are passed as left, right, top, bottom. The method returns true only when the
        // synchronous download reports no error.
        string requestUri = DownloadExtension.GetOsmUri_Small(left, right,top, bottom);
        PrisarixDownload osmDownload = new PrisarixDownload(requestUri);
        osmDownload.StartDownloadToFile(filePath);
        if (!osmDownload.DownloadError)
        {
            return true;
        }
        return false;
    }
}
