using Itinero.Elevation;
using Itinero.LocalGeo.Elevation;
using Itinero.Profiles;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using SRTM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process
{
    public static class ElevationExtensions
    {

        private static Color LerpColor(Color a, Color b, double t)
        {
            // There is no clamping. A t outside [0,1] gives channel values outside 0..255, which
            // wrap in the byte cast.
            byte r = (byte)(a.R + (b.R - a.R) * t);
            byte g = (byte)(a.G + (b.G - a.G) * t);
            byte bl = (byte)(a.B + (b.B - a.B) * t);
            return Color.FromArgb(r, g, bl);
        }
        private static readonly (double t, Color c)[] DefaultStops =
       {
            (0.00, Color.FromArgb( 32,  60, 180)), // deep blue
            (0.25, Color.FromArgb( 40, 150, 200)), // cyan
            (0.50, Color.FromArgb( 60, 170,  80)), // green
            (0.75, Color.FromArgb(200, 170, 100)), // tan
            (1.00, Color.FromArgb(250, 250, 250)), // near-white
        };

        public static Color SampleDefaultRamp(double t)
        {
            var stops = DefaultStops;
            for (int i = 1; i < stops.Length; i++)
            {
                if (t <= stops[i].t)
                {
                    var (t0, c0) = stops[i - 1];
                    var (t1, c1) = stops[i];
                    // The 1e-9 floor guards against stops with equal t. Values of t below 0
                    // extrapolate past the first stop, and the byte cast can wrap. Values above 1
                    // return the last colour.
                    double u = (t - t0) / Math.Max(1e-9, (t1 - t0));
                    return LerpColor(c0, c1, u);
                }
            }
            return stops[^1].c;
        }

        /// <summary>
        /// Downloads SRTM .hgt data to a local folder as necessary and returns an interaction vector for querying elevation at specific latitude and longitudes.
        /// </summary>
        /// <param name="folder">The folder to download the required data to.</param>
        /// <returns>A vector to query elevation for specific latitude and longitudes.</returns>
        public static SRTMData DownloadSrtmData(
           string folder)
        {
            // Verify/create folder.
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

            var srtmData = new SRTMData(folderPath: folder, missingCellAction: GetMissingCell);

            return srtmData;
        }
         
        //Example: N46E005

        /// <summary>
        /// Gets the SRTM cell name containing the given coordinates.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        private static string GetSrtmCellName( double latitude, double longitude)
        {
            // For negative coordinates the cell name uses the floor toward the south or west. For
            // example, -12.3 becomes -13, so "S13", while exactly -12.0 stays "S12".
            var latitudeInt = (int)Math.Floor(Math.Abs(latitude));
            if (latitude < 0)
            {
                latitudeInt = latitudeInt * -1;
                if (latitudeInt != latitude)
                { // rounding down results in different value, use different cell name.
                    latitudeInt--;
                }
            }
            var longitudeInt = (int)Math.Floor(Math.Abs(longitude));
            if (longitude < 0)
            {
                longitudeInt = longitudeInt * -1;
                if (longitudeInt != longitude)
                {// rounding down results in different value, use different cell name.
                    longitudeInt--;
                }
            }

            // Create file name.
            string cellName = string.Format(
                "{0}{1:D2}{2}{3:D3}",
                latitudeInt < 0 ? "S" : "N",
                Math.Abs(latitudeInt),
                longitudeInt < 0 ? "W" : "E",
                Math.Abs(longitudeInt));
            return cellName;
        }
        private static void PerformDownload(string local, string remote,string folderPat)
        {
            // Any existing local file is deleted before the new download starts. A failed download
            // therefore leaves no file.
            if (File.Exists(local)) File.Delete(local);

            var download = new PrisarixDownload(remote);
            download.StartDownloadToFile(local);
        }
        public static void Download(string cellName, string folderPath, bool overwriteLocal = false)
        {
            var localFilePath = Path.Combine(folderPath, cellName + ".hgt.zip");
            if (File.Exists(localFilePath) && !overwriteLocal)
            {
                // don't overwrite.
                return;
            }

            var latitudeFirstChar = cellName.Substring(0, 1);
            var latitudeDigits = Convert.ToInt32(cellName.Substring(1, 2));
            string remoteFilePath;
            // Determine remote file path from the given numbers.
            if (latitudeFirstChar[0] == 'N' & latitudeDigits < 52)
            {
                remoteFilePath = Key.DATA_URL_SRTM + cellName + ".hgt.zip";
            }
            else {
                remoteFilePath = Key.DATA_URL_SRTM2 + cellName + ".hgt.zip";
            }
          
            PerformDownload( localFilePath, remoteFilePath, folderPath);
        }
        public static void DownloadOne(double latitude, double longitude,
            string folderPath, bool overwriteLocal = false)
        {
            string cellName = GetSrtmCellName(latitude, longitude);
            Download(cellName, folderPath, overwriteLocal);
        }

        public static bool GetMissingCell((string folderPath, string cellName) folderPath_cellName)
        {
            // This is the missingCellAction for SRTMData. It always returns true, whether or not
            // the download produced a file, and it never overwrites an existing zip.
            Download( folderPath_cellName.cellName, folderPath_cellName.folderPath);
            return true;
        }

        public static void AddElevationToRouterDb(this Itinero.RouterDb routerDb, SRTMData srtmData)
        {
            // use all of the DEM data we have.
            ElevationHandler.GetElevation = (float lat, float lon) =>
            {
                var elevation = srtmData.GetElevation(lat, lon);
                return elevation == null ? null : (short)elevation;
            };

            routerDb.AddElevation();
        }

        public static void AddElevationToRouterDb(this Itinero.RouterDb routerDb, Func<(float lat, float lon), short?> latLonToElevation)
        {
            // use all of the DEM data we have.
            ElevationHandler.GetElevation = (float lat, float lon) =>
            {
                return latLonToElevation((lat, lon));
            };

            routerDb.AddElevation();
        }


        /// <summary>
        /// Returns nearest cell center (no smoothing).
        /// </summary>
        public static double SampleGridNearest(
          Prisarix.Core.Data.ElevationGrid g, double x, double y)
        {
            if (g == null || g.Z == null) return double.NaN;
            if (g.NX <= 0 || g.NY <= 0) return double.NaN;
            if (g.DX == 0 || g.DY == 0) return double.NaN;
            if (double.IsNaN(x) || double.IsNaN(y)) return double.NaN;

            // Compute the nearest sample indices (cell centers at X0..X0+(NX-1)*DX, etc.)
            int ix = (int)Math.Round((x - g.X0) / g.DX);
            int iy = (int)Math.Round((y - g.Y0) / g.DY);

            // Clamp to valid array bounds
            ix = Math.Max(0, Math.Min(g.NX - 1, ix));
            iy = Math.Max(0, Math.Min(g.NY - 1, iy));

            double v = g.Z[iy, ix];  // note [row=y][col=x]

            if (!double.IsNaN(v) && !double.IsInfinity(v))
                return v;

            // Optional robustness: if center sample is bad, search 1..3 rings for a good neighbor.
            // (This handles occasional NoData at the SRTM border/void.)
            for (int rr = 1; rr <= 3; rr++)
            {
                for (int dy = -rr; dy <= rr; dy++)
                {
                    for (int dx = -rr; dx <= rr; dx++)
                    {
                        int jx = ix + dx, jy = iy + dy;
                        if (jx < 0 || jx >= g.NX || jy < 0 || jy >= g.NY) continue;
                        double z = g.Z[jy, jx];
                        if (!double.IsNaN(z) && !double.IsInfinity(z)) return z;
                    }
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Optional: bilinear sampling if you want smoother values.
        /// Falls back to center-based if it needs neighbors outside the grid.
        /// </summary>
        public static double SampleGridBilinear(
            Prisarix.Core.Data.ElevationGrid g, double x, double y)
        {
            if (g == null) return double.NaN;
            if (g.DX == 0 || g.DY == 0) return double.NaN;

            double gx = (x - g.X0) / g.DX;
            double gy = (y - g.Y0) / g.DY;
            if (double.IsNaN(gx) || double.IsNaN(gy)) return double.NaN;

            int x0i = (int)Math.Floor(gx), y0i = (int)Math.Floor(gy);
            // The point needs a full cell on both sides, so points on the last row or column
            // return NaN here rather than falling back to nearest.
            if (x0i < 0 || y0i < 0 || x0i >= g.NX - 1 || y0i >= g.NY - 1)
                return double.NaN;
            double tx = gx - x0i, ty = gy - y0i;

            double z00 = g.Z[y0i, x0i];
            double z10 = g.Z[y0i, x0i + 1];
            double z01 = g.Z[y0i + 1, x0i];
            double z11 = g.Z[y0i + 1, x0i + 1];

            // Only NaN triggers the fallback. Infinite corners propagate into the result.
            if (double.IsNaN(z00) || double.IsNaN(z10) || double.IsNaN(z01) || double.IsNaN(z11))
            {
                // fallback to nearest if any neighbor is missing
                return SampleGridNearest(g, x, y);
            }

            double z0 = (1 - tx) * z00 + tx * z10;
            double z1 = (1 - tx) * z01 + tx * z11;
            return (1 - ty) * z0 + ty * z1;
        }

        // Compute the 50th percentile (middle value) from a list of doubles.
        // Note: this sorts 'values' in-place. Pass a copy if you don't want that.
        public static double Median(List<double> a)
        {
            if (a.Count == 0) return double.NaN;
            a.Sort();
            int n = a.Count;
            return (n % 2 == 1) ? a[n / 2] : 0.5 * (a[(n / 2) - 1] + a[n / 2]);
        }

        // Compute MAD (median absolute deviation).
        public static double MAD(List<double> a, double median)
        {
            var dev = new List<double>(a.Count);
            foreach (var v in a) dev.Add(Math.Abs(v - median));
            return Median(dev);
        }
        public static void FixSpikesOnGrid(Data.ElevationGrid grid,
                                    int xcount, int ycount,
                                    double kGlobal = 6.0,
                                    int localR = 1,
                                    double tLocal = 300.0,
                                    bool use8 = true,
                                    int smoothIter = 1,
                                    bool treatNaNAsBad = true)
        {
            int NX = xcount + 1;
            int NY = ycount + 1;
            if (grid.NX != NX || grid.NY != NY)
                throw new InvalidOperationException(
                    $"Grid size mismatch. grid.NX/NY = {grid.NX}/{grid.NY}, expected {NX}/{NY} from xcount/ycount.");



             // FixSpikesOnGrid only replaces cells that sit inside an outlier blob, and it works
             // on a flat copy. The grid must be (xcount+1) by (ycount+1) samples, so it takes node
             // counts and not cell counts. Only upward spikes are caught; pits are never marked.
             double[]? Z = new double[NX * NY]; // flattened for performance

            // Copy grid into our flattened array (row-major [iy*NX + ix])
            var allVals = new List<double>(NX * NY);
            for (int iy = 0; iy < NY; iy++)
            {
                for (int ix = 0; ix < NX; ix++)
                {
                    int id = iy * NX + ix;
                    double v = grid.Z[iy, ix];
                    Z[id] = v;
                    allVals.Add(v);
                }
            }

            // 1) Global outlier threshold via median + k * MAD
            double median = Median(allVals);
            double mad = MAD(allVals, median);
            // When more than half the samples share one value, MAD is zero and every cell above
            // the median would be an outlier. Forcing it to 1 makes the threshold median + kGlobal
            // metres, for example 6 m over the median with the default k.
            if (mad < 1e-9) mad = 1.0; // avoid zero threshold when data is flat
            double thrGlobal = median + kGlobal * mad;

            // Helper: local robust reference (median of neighborhood values)
            double LocalMedian(int cx, int cy)
            {
                var vals = new List<double>();
                for (int dy = -localR; dy <= localR; dy++)
                    for (int dx = -localR; dx <= localR; dx++)
                    {
                        int x = cx + dx, y = cy + dy;
                        if (x < 0 || x >= NX || y < 0 || y >= NY) continue;
                        vals.Add(Z[y * NX + x]);
                    }
                return Median(vals);
            }

            // Helper: indices of the 8- or 4-connected neighbors inside the grid
            IEnumerable<int> Neighbors(int cx, int cy)
            {
                if (use8)
                {
                    for (int dx = -1; dx <= 1; dx++)
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            if (dx == 0 && dy == 0) continue;
                            int x = cx + dx, y = cy + dy;
                            if (x < 0 || x >= NX || y < 0 || y >= NY) continue;
                            yield return y * NX + x;
                        }
                }
                else
                {
                    if (cx > 0) yield return cy * NX + (cx - 1);
                    if (cx < NX - 1) yield return cy * NX + (cx + 1);
                    if (cy > 0) yield return (cy - 1) * NX + cx;
                    if (cy < NY - 1) yield return (cy + 1) * NX + cx;
                }
            }

            // 2) Mark outliers (global elevation + local upward jump)
            var isOutlier = new bool[NX * NY];
            for (int iy = 0; iy < NY; iy++)
            {
                for (int ix = 0; ix < NX; ix++)
                {
                    int id = iy * NX + ix;
                    double v = Z[id];

                    // absolute bad sample or device-extreme
                    bool bad = treatNaNAsBad && (double.IsNaN(v) || double.IsInfinity(v));

                    // global threshold (far above the robust global level)
                    bool globalOutlier = v > thrGlobal;

                    // upward local jump relative to neighborhood
                    double m = LocalMedian(ix, iy);
                    // The neighbourhood median includes the cell itself. With localR = 1 that is
                    // up to 9 values, so a single spike cannot move the median much. Edge cells
                    // use fewer neighbours.
                    bool localJump = v - m > tLocal;

                    // A cell is an outlier if any one of the three tests holds. Note that a NaN
                    // value fails both comparisons, so it is only caught when treatNaNAsBad is
                    // true.
                    isOutlier[id] = bad || globalOutlier || localJump;
                }
            }

            // 3) Group contiguous outlier cells into blobs (BFS)
            var blobs = new List<List<int>>();
            var visited = new bool[NX * NY];

            for (int iy = 0; iy < NY; iy++)
            {
                for (int ix = 0; ix < NX; ix++)
                {
                    int start = iy * NX + ix;
                    if (!isOutlier[start] || visited[start]) continue;

                    // flood fill
                    var q = new Queue<int>();
                    var blob = new List<int>();
                    q.Enqueue(start); visited[start] = true;

                    while (q.Count > 0)
                    {
                        int cur = q.Dequeue();
                        blob.Add(cur);

                        int cx = cur % NX;
                        int cy = cur / NX;

                        foreach (int nid in Neighbors(cx, cy))
                        {
                            if (!isOutlier[nid] || visited[nid]) continue;
                            visited[nid] = true;
                            q.Enqueue(nid);
                        }
                    }

                    blobs.Add(blob);
                }
            }

            // 4) Replace each outlier blob with the local non-outlier median
            foreach (var blob in blobs)
            {
                // Collect fill values from the ring around the blob
                var ring = new HashSet<int>();
                foreach (int id in blob)
                {
                    int cx = id % NX, cy = id / NX;
                    foreach (int nid in Neighbors(cx, cy))
                        if (!isOutlier[nid]) ring.Add(nid);
                }

                // This happens when every neighbour of the blob is itself an outlier, for example
                // when the whole grid is flagged. Such a blob keeps its original values, NaN
                // included.
                if (ring.Count == 0)
                {
                    // If the blob touches borders/noData everywhere, we can skip or
                    // expand ring radius. Skipping for simplicity.
                    continue;
                }

                var ringVals = new List<double>(ring.Count);
                foreach (int nid in ring) ringVals.Add(Z[nid]);
                // The fill value is the median of the non-outlier cells touching the blob. If two
                // blobs share ring cells, the later blob sees the first blob's filled values only
                // through Z. Its ring still comes from isOutlier, which is never updated.
                double fill = Median(ringVals);

                foreach (int id in blob) Z[id] = fill;

                // Optional: tiny smoothing to blend seams (blob cells only)
                for (int it = 0; it < smoothIter; it++)
                {
                    // Each pass reads from Z and writes to a clone, so every blob cell is averaged
                    // with its pre-pass neighbours and not with values already changed in this
                    // pass. Each pass moves a cell halfway toward its neighbour mean.
                    var Z2 = (double[])Z.Clone();
                    foreach (int id in blob)
                    {
                        int cx = id % NX, cy = id / NX;
                        double sum = 0; int cnt = 0;
                        foreach (int nid in Neighbors(cx, cy))
                        {
                            sum += Z[nid]; cnt++;
                        }
                        if (cnt > 0) Z2[id] = 0.5 * Z[id] + 0.5 * (sum / cnt);
                    }
                    Z = Z2;
                }
            }


            // write back to 2D
            for (int iy = 0; iy < NY; iy++)
            {
                for (int ix = 0; ix < NX; ix++)
                {
                    grid.Z[iy, ix] = Z[iy * NX + ix];
                }
            }
        }
        
        /// <summary>
        /// The bilinear result wins. Nearest is only queried when the bilinear call throws, and NaN
        /// means neither gave a value. Note the coordinate order: the point holds lon in X and lat
        /// in Y, while SRTMData takes (lat, lon).
        /// </summary>
        public static float QueryElevation(this SRTM.SRTMData srtmData, Point3f ptLonLat)
        {
            double? eBil = null;
            int? eNear = null;

            try { eBil = srtmData.GetElevationBilinear(ptLonLat.Y, ptLonLat.X); }
            catch { eNear = srtmData.GetElevation(ptLonLat.Y, ptLonLat.X); }

            float ele = float.NaN;
            if (eBil.HasValue) ele = (float)eBil.Value;
            else if (eNear.HasValue) ele = (float)eNear.Value;

            return ele;
        }


        /// <summary>
        /// Generate a da eleveation grid -Optional
        /// </summary>
        public static ElevationGrid? GenElevationGrid(
            this PrisarixProjectSetting projectSetting,
            (double minLon, double maxLon, double minLat, double maxLat) latLonBounds,
            int xcount = 100, int ycount = 100, double padMeters = 200.0,
            double kGlobal = 6.0, int localR = 1, double tLocal = 300.0, bool use8 = true, int smoothIter = 1)
        {
            if (projectSetting == null) return null;
            if (projectSetting.SrtmData == null) return null;

            var coordinateRef = projectSetting.CoordinateReference;
            var utm = coordinateRef.Utm;
            var (xMinUTM, yMinUTM) = GeoProjector.LatLongToUTM(latLonBounds.minLat, latLonBounds.minLon, utm);
            var (xMaxUTM, yMaxUTM) = GeoProjector.LatLongToUTM(latLonBounds.maxLat, latLonBounds.maxLon, utm);

            Point3f blUtm = new Point3f((float)xMinUTM - (float)padMeters,
                (float)yMinUTM - (float)padMeters, 0);
            Point3f trUtm = new Point3f((float)xMaxUTM + (float)padMeters,
                (float)yMaxUTM + (float)padMeters, 0);


            //Var Dem from USGS SRTM Zip files
            var g = BuildElevationGridFromUtmRect(blUtm, trUtm, xcount, ycount,
                  projectSetting.SrtmData, utm);
            // Spike removal assumes the grid is (xcount+1) by (ycount+1), which
            // BuildElevationGridFromUtmRect guarantees.
            FixSpikesOnGrid(g, xcount, ycount, kGlobal, localR, tLocal, use8, smoothIter);

            return g;
        }

        /// <summary>
        /// Construct a elevation grid from UTM rectangle and USGS Srtm zip files
        /// </summary>
        public static ElevationGrid BuildElevationGridFromUtmRect(
            Point3f blUtm, Point3f trUtm,
            int xcount, int ycount,
            SRTMData srtm,
            string utm)
        {
            // The counts are cells, so there are xcount+1 samples per side and the last sample
            // lands exactly on trUtm. For example, 100 cells over 2400 m gives 101 samples 24 m
            // apart.
            int NX = xcount + 1;  // number of sample columns (boundaries count)
            int NY = ycount + 1;  // number of sample rows (boundaries count)
            double dx = (trUtm.X - blUtm.X) / xcount;
            double dy = (trUtm.Y - blUtm.Y) / ycount;

            // Create grid with bottom-left corner at (X0, Y0) and cell size (DX, DY)
            var g = new ElevationGrid(NX, NY, blUtm.X, blUtm.Y, dx, dy);
             
            for (int iy = 0; iy < NY; iy++)
            {
                for (int ix = 0; ix < NX; ix++)
                {
                    // UTM sample position
                    double utmX = g.X0 + ix * g.DX;
                    double utmY = g.Y0 + iy * g.DY; // rows increase upward in Y

                    // UTM -> Lat/Lon for SRTM query
                    var (latDeg, lonDeg) = GeoProjector.UTMToLatLong(utmX, utmY, utm);
                    var pt = new Point3f((float)lonDeg, (float)latDeg, 0);

                    // Query SRTM (this uses bilinear subsampling if supported,
                    // otherwise falls back to nearest)
                    float ele = QueryElevation(srtm, pt); 
                    g.Z[iy, ix] = float.IsNaN(ele) ? double.NaN : ele;   // store NaN for no-data
                }
            }
            return g;
        }

        /// <summary>
        /// Find the bounds in WGS84 in LatLon ignored the elevation value
        /// </summary>
        public static (double minLon, double maxLon, double minLat, double maxLat)
           ComputeLatLonBoundsFromBlocks(IEnumerable<Prisarix.Core.Data.Location> blocks)
        {
            // If no block has points, the infinities are returned unchanged, and callers get an
            // empty inverted box.
            double minLat = double.PositiveInfinity;
            double maxLat = double.NegativeInfinity;
            double minLon = double.PositiveInfinity;
            double maxLon = double.NegativeInfinity;

            foreach (var b in blocks)
            {
                if (b?.Polygon?.Points == null)
                    continue;

                foreach (var p in b.Polygon.Points)
                {
                    // p.Y = latitude, p.X = longitude (projected Lat/Lon coords)
                    if (p.Y < minLat) minLat = p.Y;
                    if (p.Y > maxLat) maxLat = p.Y;
                    if (p.X < minLon) minLon = p.X;
                    if (p.X > maxLon) maxLon = p.X;
                }
            }

            // NOTE: return in (min, max, min, max) order
            return (minLon, maxLon, minLat, maxLat);
        }



        public static ElevationGrid BuildElevationGridFromTiffbyXYcount(
           (double minLon, double maxLon, double minLat, double maxLat) bounds,
           double padMeters,
           int xcount, int ycount,
           string utm,
           string tiffPath)
        {
            // Number of sample nodes (fence-posts)
            int NX = xcount + 1;
            int NY = ycount + 1;

            // --- Convert lat/lon to UTM -----------------------------------
            var (xMinUTM, yMinUTM) = GeoProjector.LatLongToUTM(bounds.minLat, bounds.minLon, utm);
            var (xMaxUTM, yMaxUTM) = GeoProjector.LatLongToUTM(bounds.maxLat, bounds.maxLon, utm);

            // --- Apply padding (meters) -----------------------------------
            Point3f blUtm = new Point3f((float)(xMinUTM - padMeters),
                                        (float)(yMinUTM - padMeters), 0f);
            Point3f trUtm = new Point3f((float)(xMaxUTM + padMeters),
                                        (float)(yMaxUTM + padMeters), 0f);

            // --- Uniform grid step ----------------------------------------
            double dx = (trUtm.X - blUtm.X) / (xcount );
            double dy = (trUtm.Y - blUtm.Y) / (ycount );

            // Create grid with bottom-left corner at (X0, Y0) and cell size (DX, DY)
            var g = new ElevationGrid(NX, NY, blUtm.X, blUtm.Y, dx, dy);
            // --- Load DEM -------------------------------------------------
            using var dem = TiffExtensions.ReadTiffFile.CreateDemSourceFromTiff(tiffPath);
 
             
            // --- Sample DEM at each UTM node ------------------------------
            for (int iy = 0; iy < NY; iy++)
            {
                for (int ix = 0; ix < NX; ix++)
                {
                    // UTM sample position
                    double utmX = g.X0 + ix * g.DX;
                    double utmY = g.Y0 + iy * g.DY; // rows increase upward in Y

                    // UTM -> Lat/Lon for DEM query
                    var (latDeg, lonDeg) = GeoProjector.UTMToLatLong(utmX, utmY, utm);
                       
                    if (dem.HasCoverage(latDeg, lonDeg) &&
                        dem.TryGetElevation(latDeg, lonDeg, out float z))
                    {
                        g.Z[iy, ix] = z;
                    }
                    else
                    {
                        g.Z[iy, ix] = double.NaN; // no-data
                    }
                }
            }

            return g;
        }

        public sealed class AutoTierOptions
        {
            // Size thresholds (meters)
            public double SmallMaxMeters = 2_000;   // length <= 2 km → Fine
            public double MediumMaxMeters = 10_000;   // 2 km < length <= 10 km → Medium; else Coarse

            // Step ranges (meters) per tier as an explicit range
            public (double minStepX, double maxStepX) FineDx = (5.0, 15.0);
            public (double minStepY, double maxStepY) FineDy = (5.0, 15.0);
            public (double minStepX, double maxStepX) MedDx = (15.0, 50.0);
            public (double minStepY, double maxStepY) MedDy = (15.0, 50.0);
            public (double minStepX, double maxStepX) CoarseDx = (50.0, 200.0);
            public (double minStepY, double maxStepY) CoarseDy = (50.0, 200.0);

            // Count guards (counts refer to CELLS; you may map "cells" to "samples" at call site)
            public int MinCountPerSide = 8;
            public int MaxCountPerSide = 4000;

            // Whether to keep each cell roughly square (can override by adjusting counts)
            public bool PreferSquareCells = true;

            // True → target sample nodes; False → target cells (adjusts by ±1 accordingly)
            public bool SampleAtCenters = false;
        }

  
        public enum GridTier { Fine, Medium, Coarse }

        // Prefer the exact same defaults your GenElevationGrid path uses.
        public static class TerrainDefaults
        {
            public const double PadMeters = 200.0;
            public const int DefaultXCount = 100;
            public const int DefaultYCount = 100;
            public const double MetersPerPixel = 2.0;
            public const int MaxExportSize = 8192;
            public const double DefaultDepthMeters = 50.0;
          

            // Smoothing / spike-filter defaults (match GenElevationGrid params)
            public const double KGlobal = 6.0;
            public const int LocalR = 1;
            public const double TLocal = 300.0;
            public const bool Use8 = true;
            public const int SmoothIter = 1;
        }
         

        // Compute count + an achievable step, given a target step range and count limits
        private static (int finalCount, double finalStep) ChooseCountAndStep(
            double length, double stepMin, double stepMax,
            int minCount, int maxCount)
        {
            // First guess: aim for the middle of the range
            double mid = Math.Sqrt(stepMin * stepMax); // use geometric mid for physical consistency
            int countGuess = (int)Math.Round(length / Math.Max(1e-9, mid));
            countGuess = Math.Clamp(Math.Max(1, countGuess), minCount, maxCount);
            double step = length / countGuess;

            // If step still outside the desired range, try to clamp to bounds
            if (step < stepMin)
            {
                // Need smaller count to enlarge step; min possible is minCount
                countGuess = (int)Math.Floor(length / stepMin);
                countGuess = Math.Clamp(Math.Max(1, countGuess), minCount, maxCount);
                step = length / Math.Max(1, countGuess);
            }
            else if (step > stepMax)
            {
                // Need larger count to shrink step; max possible is maxCount
                countGuess = (int)Math.Ceiling(length / stepMax);
                countGuess = Math.Clamp(Math.Max(1, countGuess), minCount, maxCount);
                step = length / Math.Max(1, countGuess);
            }

            return (countGuess, step);
        }


        public static ElevationGrid BuildElevationGridFromTiff(
            (double minLon, double maxLon, double minLat, double maxLat) bounds,
            double padMeters,
            string utm,
            string tiffPath,
            AutoTierOptions? opt = null)
        {
            opt ??= new AutoTierOptions();

            // 1) Project to UTM and add padding
            var (xMinUTM, yMinUTM) = GeoProjector.LatLongToUTM(bounds.minLat, bounds.minLon, utm);
            var (xMaxUTM, yMaxUTM) = GeoProjector.LatLongToUTM(bounds.maxLat, bounds.maxLon, utm);

            double minX = xMinUTM - padMeters;
            double minY = yMinUTM - padMeters;
            double maxX = xMaxUTM + padMeters;
            double maxY = yMaxUTM + padMeters;

            double lenX = Math.Max(0.0, maxX - minX);
            double lenY = Math.Max(0.0, maxY - minY);
            double lenMax = Math.Max(lenX, lenY);

            // 2) Tier by extent (Small → Fine, Medium → Medium, Large → Coarse)
            var tier = lenMax <= opt.SmallMaxMeters ? GridTier.Fine
                     : lenMax <= opt.MediumMaxMeters ? GridTier.Medium
                     : GridTier.Coarse;

            // Pull tier-specific ranges
            var (minStepX, maxStepX) = tier switch
            {
                GridTier.Fine => opt.FineDx,
                GridTier.Medium => opt.MedDx,
                _ => opt.CoarseDx
            };
            var (minStepY, maxStepY) = tier switch
            {
                GridTier.Fine => opt.FineDy,
                GridTier.Medium => opt.MedDy,
                _ => opt.CoarseDy
            };
             

            // 3) Choose "cell counts" to approximate target step ranges
            //    NOTE: counts refer to CELLS (not samples). Index ranges will be [0..countX], etc.
            var (cellsX, stepX) = ChooseCountAndStep(
                length: lenX, stepMin: minStepX, stepMax: maxStepX,
                minCount: opt.MinCountPerSide, maxCount: opt.MaxCountPerSide);

            var (cellsY, stepY) = ChooseCountAndStep(
                length: lenY, stepMin: minStepY, stepMax: maxStepY,
                minCount: opt.MinCountPerSide, maxCount: opt.MaxCountPerSide);

            // 4) Optional: keep near-square cells by nudging Y count
            if (opt.PreferSquareCells && stepX > 0 && lenY > 0)
            {
                // The Y count is recomputed from stepX, and the change is kept only if the new Y
                // step stays inside the Y range. Otherwise Y keeps its own choice.
                int cellsYBySquare = (int)Math.Round(lenY / stepX);
                cellsYBySquare = Math.Clamp(Math.Max(1, cellsYBySquare),
                                            opt.MinCountPerSide, opt.MaxCountPerSide);

                // Only accept square tweak if it still fits the allowed stepY range
                double tweakedStepY = lenY / cellsYBySquare;
                if (tweakedStepY >= minStepY && tweakedStepY <= maxStepY)
                {
                    cellsY = cellsYBySquare;
                    stepY = tweakedStepY;
                }
            }

            // 5) Convert "cells" to grid bounds
            //    If we treat the counts as CELLS: NX = cellsX + 1, NY = cellsY + 1,
            //    and X0/Y0 point to the CENTER of the first cell [0,0].
            bool centers = opt.SampleAtCenters;
            // With centre sampling, the samples equal the cell count and start half a step in, so
            // the last sample sits half a step before maxX. With node sampling, there is one extra
            // sample and both edges are covered.
            int NX = centers ? cellsX : cellsX + 1;
            int NY = centers ? cellsY : cellsY + 1;

            // Share corner offsets by 0.5*step so that the first cell-center sits at minX/minY
            double x0 = centers ? minX + 0.5 * stepX : minX;
            double y0 = centers ? minY + 0.5 * stepY : minY;

            // ElevationGrid semantics:
            // - X0, Y0 = coordinate of the LL corner of bin [0,0]
            // - DX, DY = separation between adjacent bin corners (UTM meters)
            // - Z[row][col] where rows increase UPWARD in Y (row 0 = bottom)
            var grid = new Data.ElevationGrid(NX, NY, x0, y0, stepX, stepY);

            // 6) Load DEM and sample each UTM coordinate
            using var dem = TiffExtensions.ReadTiffFile.CreateDemSourceFromTiff(tiffPath);

            for (int r = 0; r < NY; r++)
            {
                for (int c = 0; c < NX; c++)
                {
                    // UTM position of this grid point
                    double utmX = grid.X0 + c * grid.DX;
                    double utmY = grid.Y0 + r * grid.DY;

                    // Convert UTM → lat/lon for DEM lookups
                    var (latDeg, lonDeg) = GeoProjector.UTMToLatLong(utmX, utmY, utm);
                     
                    if (dem.HasCoverage(latDeg, lonDeg) &&
                        dem.TryGetElevation(latDeg, lonDeg, out float z))
                        grid.Z[r, c] = z;
                    else
                        grid.Z[r, c] = double.NaN;
                }
            }

            return grid;
        }

            /// <summary>
            /// Check if the grid coordinates are aligned to grid spacing
            /// </summary>
            public static bool IsAligned(ElevationGrid src, double x0, double y0, double tol = 1e-9)
        {
            // This checks that the point sits a whole number of steps from the origin, within tol
            // measured in steps, not metres.
            double ix = (x0 - src.X0) / src.DX;
            double iy = (y0 - src.Y0) / src.DY;
            return Math.Abs(ix - Math.Round(ix)) <= tol &&
                   Math.Abs(iy - Math.Round(iy)) <= tol;
        }
        public static (double xMin, double yMin, double xMax, double yMax) SnapBboxToGrid(ElevationGrid src, double x0, double y0, double x1, double y1)
        {
            if (x1 < x0) (x0, x1) = (x1, x0);
            if (y1 < y0) (y0, y1) = (y1, y0);

            double ixMin = (x0 - src.X0) / src.DX;
            double ixMax = (x1 - src.X0) / src.DX;
            double iyMin = (y0 - src.Y0) / src.DY;
            double iyMax = (y1 - src.Y0) / src.DY;

            // Floor and ceiling expand the box outward to the nearest nodes, so the result always
            // contains the request. For example, with X0=0 and DX=10, the range 13..27 becomes
            // 10..30.
            int i0 = (int)Math.Floor(ixMin), i1 = (int)Math.Ceiling(ixMax);
            int j0 = (int)Math.Floor(iyMin), j1 = (int)Math.Ceiling(iyMax);

            double xMin = src.X0 + i0 * src.DX;
            double xMax = src.X0 + i1 * src.DX;
            double yMin = src.Y0 + j0 * src.DY;
            double yMax = src.Y0 + j1 * src.DY;

            if (xMax < xMin) (xMin, xMax) = (xMax, xMin);
            if (yMax < yMin) (yMin, yMax) = (yMax, yMin);

            return (xMin, yMin, xMax, yMax);
        }
        public static ElevationGrid CropAligned(ElevationGrid src, double x0, double y0, double x1, double y1)
        {
            if (!IsAligned(src, x0, y0) || !IsAligned(src, x1, y1))
                throw new ArgumentException("CropAligned requires aligned bbox.");

            // The indices are not checked against the source size. A box outside the grid makes
            // the copy index out of range, and a reversed box gives a non-positive size.
            int i0 = (int)Math.Round((x0 - src.X0) / src.DX);
            int j0 = (int)Math.Round((y0 - src.Y0) / src.DY);
            int i1 = (int)Math.Round((x1 - src.X0) / src.DX);
            int j1 = (int)Math.Round((y1 - src.Y0) / src.DY);

            int nx = (i1 - i0) + 1;
            int ny = (j1 - j0) + 1;

            var dest = new ElevationGrid(nx, ny, x0, y0, src.DX, src.DY);
            for (int jj = 0; jj < ny; jj++)
            {
                int sj = j0 + jj;
                for (int ii = 0; ii < nx; ii++)
                {
                    int si = i0 + ii;
                    dest.Z[jj, ii] = src.Z[sj, si];
                }
            }
            return dest;
        }
    }
}
