/*
 * Reads a box text into static latitude and longitude fields and publishes a coordinate reference,
 * either the one wired in or one built from the box. When Run is on, it either returns an existing
 * .osm or .osm.pbf file from the cache folder or downloads one. The small download is tried first.
 * If it fails, a modal progress dialog calls the static Run, which reads the same static fields.
 * Solve must therefore set them before the dialog opens.
 */
using System;
using System.Linq;
using System.IO;

using Grasshopper.Kernel;

using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Core.Process;
using System.Threading;

namespace Prisarix.Grasshopper
{
    public class DownloadOsmComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// These are static because Run receives only a CancellationToken; every instance of the
        /// component shares them, and each Solve overwrites the four values from the box text.
        /// </summary>
        private static double minLat = double.PositiveInfinity, maxLat = double.NegativeInfinity, maxLon = double.PositiveInfinity, minLon = double.NegativeInfinity;
        /// <summary>
        /// Holds the cache path without an extension; Solve sets it before the dialog calls Run.
        /// </summary>
        private static string _download_file_name = string.Empty;
        /// <summary>
        /// Read straight from the Redownload toggle on each Solve and passed on to DownloadOsm.Run.
        /// </summary>
        private static bool _redownload = false;

        public DownloadOsmComponent()
          : base(DictionaryEn.DownloadOpenStreetMapData, DictionaryEn.DownloadOpenStreetMapData, DictionaryEn.DownloadOpenStreetMapData, PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(DictionaryEn.CacheFolder, DictionaryEn.CacheFolder, DictionaryZh.DownloadingSave, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.Bbox, DictionaryEn.Bbox, DictionaryZh.Bbox, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.FileName, DictionaryEn.FileName, DictionaryZh.FileName, GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
            // File name and coordinate reference are optional; the two toggles after them sit at
            // indexes 4 and 5.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager.AddParameter(new GH_ToggleParam(DictionaryEn.Redownload, DictionaryEn.Redownload, DictionaryEn.Redownload, this, false));
            pManager.AddParameter(new GH_ToggleParam(DictionaryEn.Run, DictionaryEn.Run, DictionaryEn.Run, this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(DictionaryEn.DownloadedWithPath, DictionaryEn.DownloadedWithPath, DictionaryZh.DownloadedWithPath, GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            string filename = string.Empty;
            WorldOrigin wo;
            string bboxPoints = string.Empty;

            string folder = null;
            DA.GetData(1, ref bboxPoints);
            DA.GetData(0, ref folder);
            DA.GetData(2, ref filename);

            var run = false;
            DA.GetData(4, ref _redownload);
            DA.GetData(5, ref run);

            // The box text is four comma-separated numbers read as top, bottom, right, left, as
            // Geographic Boundary writes it; minLat, minLon, maxLon and maxLat hold them in that
            // order. Text that is not a number throws.
            var bboxPointSplit = bboxPoints.Split(',').Select(e => double.Parse(e, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // Fewer than four numbers throw IndexOutOfRangeException here; numbers after the
            // fourth are ignored.
            minLat = bboxPointSplit[0];
            minLon = bboxPointSplit[1];
            maxLon = bboxPointSplit[2];
            maxLat = bboxPointSplit[3];

            // crs
            wo = new WorldOrigin();
            // With no coordinate reference wired in, one is built from the fourth, second and
            // third box numbers in that order.
            if (!DA.GetData(3, ref wo)) {
                wo= new WorldOrigin(maxLat, minLon, maxLon);
            }
            PrisarixGhHelpers.GetUtmVector(wo);
            // The coordinate reference is published before the Run check, so it is available even
            // while Run is off.
            DA.SetData(1, wo);

            // With Run off, only output 1 is set.
            if(run==false) { return; }

            // download and load OSM data
            if (filename == string.Empty)
            {
                // With no file name, the raw box text becomes the file name, so "1,2,3,4" is
                // looked up as "1,2,3,4" plus an extension inside the folder.
                filename = bboxPoints;
            }
            // Path.Combine throws ArgumentNullException if no cache folder was given.
            _download_file_name = Path.Combine(folder, filename);

            bool b1 = File.Exists(_download_file_name + Key.OSM_EXTENSION);
            bool b2 = File.Exists(_download_file_name + Key.OSM_PBF_EXTENSION);
            bool exist = b1 || b2;
            // Without Redownload, an existing file is returned instead of downloading, and .osm is
            // preferred over .osm.pbf when both exist.
            if (!_redownload && exist)
            {
                if (b1) { DA.SetData(0, _download_file_name + Key.OSM_EXTENSION); return; };
                if (b2) { DA.SetData(0, _download_file_name + Key.OSM_PBF_EXTENSION); return; };
                return;
            }
            else if (_redownload && exist) { File.Delete(_download_file_name); }
            
            var filePath = string.Empty;
            // The out path from the small attempt is used only when it succeeds; otherwise it is
            // replaced by the dialog's result.
            if (!DownloadOsm.TryDownloadSmall(_download_file_name, minLat, minLon, maxLon, maxLat, out filePath))
            {
                HandleEto.HandleEtoPlatform();
                // The dialog runs Run on the static fields and exposes its return value through
                // Output after ShowModal returns.
                var diag = new ProgressDialog<string>(Run);
                diag.ShowModal();
                filePath = diag.Output;
            }
            DA.SetData(0, filePath);


        }

        protected override System.Drawing.Bitmap Icon => DownloadImportIcons.DownloadOsm;

        public override Guid ComponentGuid => new Guid(DictionaryEn.DownloadOsmGuid);

        /// <summary>
        /// Its only input is the token, so Solve must fill the static box and path fields first.
        /// </summary>
        public static string Run(CancellationToken ct)
        {
            return DownloadOsm.Run(ct, new Core.ProgressBar(), 1,
                _download_file_name, minLat, minLon, maxLon, maxLat, _redownload);
        }
    }
}
