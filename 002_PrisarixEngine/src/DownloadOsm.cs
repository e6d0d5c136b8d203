/*
 * Downloads OpenStreetMap data and writes a copy limited to a bounding box next to a given base
 * path. TryDownloadSmall requests the box directly and saves it to file with the OSM extension.
 * Run and RunAsync download a fixed data set into a stream, crop it to the box, write it with the
 * PBF extension and report progress through the Eto progress bar and step text. The two differ
 * only in that RunAsync awaits the download and passes the token to it. Between stages the token
 * is checked; on cancellation the file at the current target path is deleted and an empty string
 * is returned.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Prisarix.Engine
{
    public static class DownloadOsm
    {
        public static bool TryDownloadSmall(string osmFilePath, double top, double bottom, double right, double left, out string finalPath)
        {
            // The out value is assigned before the download, so the caller gets the path even when
            // false is returned.
            finalPath = osmFilePath + Core.Data.Key.OSM_EXTENSION;
            return Try_DownloadSmall(finalPath, top, bottom, right, left);
        }

        /// <summary>
        /// Run process
        /// </summary>
        public static string Run(CancellationToken ct, string osmFilePath, double top, double bottom, double right, double left, bool overwrite = false)
        {
            var licensechecker = Core.SingletonLic.Instance;
            // An unlicensed call returns the same empty string as a cancelled one, before any
            // progress update or file work.
            if (!licensechecker.IsLicensed) return string.Empty;

            Core.Process.Utility.UpdateEtoProgressBar(0.1);
            Core.Process.Utility.UpdateEtoStepInfo(Core.Data.Key.PROCESS_OSM_UPTODATE);
            Console.WriteLine(Core.Data.Key.PROCESS_OSM_UPTODATE);
            Console.WriteLine(Core.Data.Key.CROPPING_OSM);
            Core.Process.Utility.UpdateEtoProgressBar(0.3);
            Core.Process.Utility.UpdateEtoStepInfo(Core.Data.Key.PROCESS_OSM_UPTODATE_LATEST);

            // The target starts as the OSM-extension path, so the cancellation checks before the
            // write delete that file rather than the PBF output.
            var finalPath = osmFilePath + Core.Data.Key.OSM_EXTENSION;

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            var Url = Core.Process.DownloadExtension.GenOsmUrl(Core.Process.ProductKey.KEY_SMALLOSM);
            // The download folder is a subfolder, named by the product key, of the directory
            // holding osmFilePath.
            var OutputFolder = Path.Combine(Directory.GetParent(osmFilePath).FullName, Core.Process.ProductKey.KEY_OSMFOLDER);
            var urbanDownload = new Core.Process.PrisarixDownload(Url);

            var ms = urbanDownload.DownloadToStream(OutputFolder);

            Core.Process.Utility.UpdateEtoProgressBar(0.7);

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            Console.WriteLine(Core.Data.Key.CROPPING_OSM);

            // CropOsm takes the bounds in the order left, right, top, bottom, which differs from
            // this method's parameter order.
            var osmSource = Core.Data.OsmExtension.CropOsm(ms, left, right, top, bottom);
            Core.Process.Utility.UpdateEtoProgressBar(0.9);

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            // The target switches to the PBF extension here, so the final cancellation check
            // deletes the file just written, and this is the path returned on success.
            finalPath = osmFilePath + Core.Data.Key.OSM_PBF_EXTENSION;
            Core.Data.OsmExtension.WriteToOSM(osmSource, finalPath);
            Core.Process.Utility.UpdateEtoProgressBar(1.00);

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            ms.Dispose();
            return finalPath;
        }

        /// <summary>
        /// Runs the same stages with the same progress values as Run; only the download is awaited
        /// and receives the token.
        /// </summary>
        public static async Task<string> RunAsync(CancellationToken ct, string osmFilePath, double top, double bottom, double right, double left, bool overwrite = false)
        {
            var licensechecker = Core.SingletonLic.Instance;
            if (!licensechecker.IsLicensed) return string.Empty;

            Core.Process.Utility.UpdateEtoProgressBar(0.1);
            Core.Process.Utility.UpdateEtoStepInfo(Core.Data.Key.PROCESS_OSM_UPTODATE);
            Console.WriteLine(Core.Data.Key.PROCESS_OSM_UPTODATE);
            Console.WriteLine(Core.Data.Key.CROPPING_OSM);
            Core.Process.Utility.UpdateEtoProgressBar(0.3);
            Core.Process.Utility.UpdateEtoStepInfo(Core.Data.Key.PROCESS_OSM_UPTODATE_LATEST);

            var finalPath = osmFilePath + Core.Data.Key.OSM_EXTENSION;

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            var Url = Core.Process.DownloadExtension.GenOsmUrl(Core.Process.ProductKey.KEY_SMALLOSM);
            var OutputFolder = Path.Combine(Directory.GetParent(osmFilePath).FullName, Core.Process.ProductKey.KEY_OSMFOLDER);
            var urbanDownload = new Core.Process.PrisarixDownload(Url);

            var ms = await urbanDownload.DownloadToStreamAsync(OutputFolder, ct);

            Core.Process.Utility.UpdateEtoProgressBar(0.7);

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            Console.WriteLine(Core.Data.Key.CROPPING_OSM);

            var osmSource = Core.Data.OsmExtension.CropOsm(ms, left, right, top, bottom);
            Core.Process.Utility.UpdateEtoProgressBar(0.9);

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            // The written file uses the PBF extension, unlike the OSM-extension path that the
            // earlier cancellation checks delete.
            finalPath = osmFilePath + Core.Data.Key.OSM_PBF_EXTENSION;
            Core.Data.OsmExtension.WriteToOSM(osmSource, finalPath);
            Core.Process.Utility.UpdateEtoProgressBar(1.00);

            if (ct.IsCancellationRequested)
            {
                if (File.Exists(finalPath)) File.Delete(finalPath);
                return string.Empty;
            }
            ms.Dispose();
            return finalPath;
        }

        /// <summary>
        /// Method to download and crop a smaller region
        /// </summary>
        private static bool Try_DownloadSmall(string path, double top, double bottom, double right, double left)
        {
            // The bounding box goes into the request URL, so no local cropping follows, and there
            // is no license check or progress bar update on this path.
            var newUrl = Core.Process.DownloadExtension.GetOsmUri_Small(left, right, top, bottom);
            var urbanDownload = new Core.Process.PrisarixDownload(newUrl);

            urbanDownload.StartDownloadToFile(path);

            // Success is read from the DownloadError flag after StartDownloadToFile returns; a
            // console progress line ending in 1 is printed only then.
            if (!urbanDownload.DownloadError)
            {
                Console.WriteLine(Core.Data.Key.PROGRESSBAR_PREFIX + 1.ToString());
                return true;
            }
            return false;


        }
    }


}
