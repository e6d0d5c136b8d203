using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using ProjNet.CoordinateSystems; 
using ProjNet.CoordinateSystems.Transformations;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

public static class TiffExtensions
{
	#region Class for internally handling image reader errors without exceptioins
	public class SilentWarningHandler : TiffErrorHandler
	{
		public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
		{
			// Suppress warnings
		}

		public override void WarningHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
		{
			// Suppress extended warnings
		}

		public override void ErrorHandler(Tiff tif, string method, string format, params object[] args)
		{
			base.ErrorHandler(tif, method, format, args);
		}

		public override void ErrorHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
		{
			base.ErrorHandlerExt(tif, clientData, method, format, args);
		}
	}
	#endregion
	#region Tiff Reading Functions
	public static class ReadTiffFile
	{
		#region Helper functions
		public static IRasterDemSource CreateDemSourceFromTiff(string path)
		{
			return new ManagedTiffDemSource(path);
		}
		/// <summary>
		/// Derives (start, end, xcount, ycount, utm) for rasterization from an PrisarixProject.
		/// Start/End are UTM (x=easting, y=northing, z=0), padded by padMeters. Counts default to 100 (10,000 cells).
		/// </summary>
		public static (Point3f start, Point3f end, int xcount, int ycount, string? utm)
		ComputeUtmSamplingFromProject(
			PrisarixProjectSetting project,
			(double WestLong, double EastLong, double SouthLat, double NorthLat) bounds,
			int xcount = 100,
			int ycount = 100,
			double padMeters = 200.0)
		{
			if (project == null) throw new ArgumentNullException(nameof(project));

			var wo = project.CoordinateReference!;
			string? utm = wo.Utm;

			if (double.IsNaN(bounds.WestLong) || double.IsNaN(bounds.EastLong) || double.IsNaN(bounds.SouthLat) || double.IsNaN(bounds.NorthLat))
				throw new InvalidOperationException("Project boundary is invalid.");

			// The south-west corner maps to the minimum easting and northing and the north-east
			// corner to the maximum, so both corners are projected into the project's UTM zone.
			var (minE, minN) = GeoProjector.LatLongToUTM(bounds.SouthLat, bounds.WestLong, utm);
			var (maxE, maxN) = GeoProjector.LatLongToUTM(bounds.NorthLat, bounds.EastLong, utm);

			var start = new Point3f((float)(minE - padMeters), (float)(minN - padMeters), 0f);
			var end = new Point3f((float)(maxE + padMeters), (float)(maxN + padMeters), 0f);

			// Counts pass through unchanged, so the grid spacing is the padded width divided by
			// xcount: a 1,000 m wide area with 200 m padding on each side and 100 cells gives 14 m
			// per cell.
			return (start, end, xcount, ycount, utm);
		}
		private static int GetUtmZoneNumber(double lon)
		{
			// Zones are 6 degrees wide starting at -180; longitude -75 gives floor(105/6)+1 = 18.
			return (int)Math.Floor((lon + 180.0) / 6.0) + 1;
		}
		private static void BuildGeoTransform(Tiff t, double[] gt)
		{
			Array.Clear(gt, 0, gt.Length);

			// ModelPixelScaleTag: [ScaleX, ScaleY, ScaleZ]
			var scale = t.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG)?[1].ToDoubleArray();
			// ModelTiepointTag: (raster i, raster j, 0, geo x, geo y, geo z) — use the first entry.
			var tie = t.GetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG)?[1].ToDoubleArray();

			if (scale != null && tie != null && tie.Length >= 6)
			{
				double pixelSizeX = scale[0];
				double pixelSizeY = scale.Length > 1 ? scale[1] : scale[0];

				double rasterI = tie[0];
				double rasterJ = tie[1];
				double geoX = tie[3];
				double geoY = tie[4];

				// GDAL-style: X_origin at top-left corner
				gt[0] = geoX - rasterI * pixelSizeX; 
				gt[1] = pixelSizeX;
				gt[2] = 0.0;
				gt[3] = geoY + rasterJ * pixelSizeY; // Y_origin
				gt[4] = 0.0;
				// Rows increase southward, so the Y pixel size is stored negative.
				gt[5] = -pixelSizeY;
			}
			else
			{
				throw new NotSupportedException("ModelPixelScale/Tiepoint missing.");
			}
		}

		private static bool InvGeoTransform(double[] gt, double[] igt)
		{
			// Invert affine: [a b; d e] inverse * [x;y]
			double a = gt[1], b = gt[2], d = gt[4], e = gt[5];
			double det = a * e - b * d;
			// A near-zero determinant means a degenerate pixel size, so the caller rejects the
			// raster rather than dividing by it.
			if (Math.Abs(det) < 1e-20) return false;
			double invDet = 1.0 / det;

			igt[1] = e * invDet;
			igt[2] = -b * invDet;
			igt[4] = -d * invDet;
			igt[5] = a * invDet;
			// Translation terms follow from solving the forward transform for the pixel
			// coordinate, so they must be computed after the linear terms above.
			igt[0] = -(gt[0] * igt[1] + gt[3] * igt[2]);
			igt[3] = -(gt[0] * igt[4] + gt[3] * igt[5]);
			return true;
		}

		private static double? TryReadGdalNoData(Tiff t)
		{
			var noDataField = t.GetField((TiffTag)42113); // GDAL_NODATA
			if (noDataField != null && noDataField.Length > 0)
			{
				// LibTiff.NET gives a tag it doesn't know as its count, then its text.
				var s = noDataField[1].ToString();
				if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
					return v;
			}
			return null;
		}

		private static string? ExtractWktFromGdalMetadata(Tiff t)
		{
			var md = t.GetField((TiffTag)42112); // GDAL_METADATA
			if (md == null || md.Length == 0) return null;

			var xml = md[1].ToString();
			// extremely light parser: find <SRS> ... </SRS>
			int i0 = xml.IndexOf("<SRS>", StringComparison.OrdinalIgnoreCase);
			int i1 = xml.IndexOf("</SRS>", StringComparison.OrdinalIgnoreCase);
			if (i0 >= 0 && i1 > i0)
			{
				// Skips the five characters of the opening tag.
				return xml.Substring(i0 + 5, i1 - (i0 + 5)).Trim();
			}
			return null;
		}
		#endregion
		#region Tiff Reading code
		private sealed class ManagedTiffDemSource : IRasterDemSource
		{
			private readonly Tiff _tif;
			private readonly int _w, _h;
			private readonly short _bitsPerSample;
			private readonly short _samplesPerPixel;
			private readonly SampleFormat _sampleFormat;
			private readonly double? _noData;
			private readonly bool _isTiled;
			private readonly int _tileW, _tileH, _tileSizeBytes;

			// Double-buffer two rows: current and previous (to support bilinear)
			private readonly byte[]? _tileBuf;     // for tiled, 1 tile buffer
			private readonly byte[]? _scanBuf;     // for stripped, 1 scanline buffer
			private readonly float[]? _rowF32_A, _rowF32_B;     // float32/decoded
			private readonly short[]? _rowI16_A, _rowI16_B;     // int16/uint16
			private int _rowY_A = int.MinValue, _rowY_B = int.MinValue;

			// Geo transform: [originX, pixelSizeX, 0, originY, 0, -pixelSizeY]
			private readonly double[] _gt = new double[6];
			private readonly double[] _igt = new double[6]; // inverse

			// Coordinate transform WGS84 -> raster CRS
			private readonly ICoordinateTransformation _wgsToDs;
			private readonly object _lock = new();

			public string Name => "GeoTIFF-Managed";

			public ManagedTiffDemSource(string path)
			{
				_tif = Tiff.Open(path, "r") ?? throw new FileNotFoundException(path);

				// Basic dims
				_w = _tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				_h = _tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
				// Missing sample tags fall back to 32-bit IEEE float, one band.
				_bitsPerSample = (short)(_tif.GetField(TiffTag.BITSPERSAMPLE)?[0].ToInt() ?? 32);
				_samplesPerPixel = (short)(_tif.GetField(TiffTag.SAMPLESPERPIXEL)?[0].ToInt() ?? 1);
				_sampleFormat = (SampleFormat)(_tif.GetField(TiffTag.SAMPLEFORMAT)?[0].ToInt() ?? (int)SampleFormat.IEEEFP);

				if (_samplesPerPixel != 1)
					throw new NotSupportedException("Only single-band DEM is supported.");

				// Geo transform
				BuildGeoTransform(_tif, _gt);
				if (!InvGeoTransform(_gt, _igt))
					throw new NotSupportedException("Failed to invert GeoTransform.");

				// NoData
				_noData = TryReadGdalNoData(_tif);

				// CRS: derive from GDAL SRS when available; fallback: WGS84
				string? srsWkt = ExtractWktFromGdalMetadata(_tif);

				var csFac = new CoordinateSystemFactory();
				var ctFac = new CoordinateTransformationFactory();

				var wgs84 = GeographicCoordinateSystem.WGS84;
				// Without an SRS entry the raster is assumed to be in WGS84 longitude and
				// latitude.
				CoordinateSystem dsCs = string.IsNullOrWhiteSpace(srsWkt)
					? wgs84
					: csFac.CreateFromWkt(srsWkt);

				_wgsToDs = ctFac.CreateFromCoordinateSystems(wgs84, dsCs);

				// Tiled vs stripped
				_isTiled = _tif.IsTiled();
				if (_isTiled)
				{
					_tileW = _tif.GetField(TiffTag.TILEWIDTH)[0].ToInt();
					_tileH = _tif.GetField(TiffTag.TILELENGTH)[0].ToInt();
					_tileSizeBytes = _tif.TileSize();
					_tileBuf = new byte[_tileSizeBytes];
					_scanBuf = null;
				}
				else
				{
					_tileW = _tileH = _tileSizeBytes = 0;
					_tileBuf = null;
					_scanBuf = new byte[_tif.ScanlineSize()];
				}

				// Allocate decoded row buffers
				if (_sampleFormat == SampleFormat.IEEEFP && _bitsPerSample == 32)
				{
					_rowF32_A = new float[_w];
					_rowF32_B = new float[_w];
				}
				else if (_sampleFormat == SampleFormat.INT && _bitsPerSample == 16)
				{
					_rowI16_A = new short[_w];
					_rowI16_B = new short[_w];
				}
				else
				{
					throw new NotSupportedException($"Unsupported sample format {_sampleFormat} with {_bitsPerSample} bits.");
				}
			}

			// IRasterDemSource
			public bool HasCoverage(double lat, double lon)
			{
				// Transform WGS84 -> DS CRS
				var p = _wgsToDs.MathTransform.Transform(new[] { lon, lat, 0.0 });
				double x = p[0], y = p[1];
				// Inside GT bounds?
				double px = _igt[0] + _igt[1] * x + _igt[2] * y;
				double py = _igt[3] + _igt[4] * x + _igt[5] * y;
				// Strict upper bounds leave room for the 2x2 neighbourhood used by
				// TryGetElevation.
				return px >= 0 && py >= 0 && px < (_w - 1) && py < (_h - 1);
			}

			public bool TryGetElevation(double lat, double lon, out float z)
			{
				z = float.NaN;

				// 1) Transform WGS84 -> DS CRS
				var ds = _wgsToDs.MathTransform.Transform(new[] { lon, lat, 0.0 });
				double x = ds[0], y = ds[1];

				// 2) Pixel coords (floating)
				double px = _igt[0] + _igt[1] * x + _igt[2] * y;
				double py = _igt[3] + _igt[4] * x + _igt[5] * y;

				int x0 = (int)Math.Floor(px);
				int y0 = (int)Math.Floor(py);

				// Bilinear needs the right and lower neighbours too, so the last column and row
				// are refused; this matches the strict bounds in HasCoverage.
				if (x0 < 0 || y0 < 0 || x0 + 1 >= _w || y0 + 1 >= _h)
					return false;

				// 3) Bilinear sample using a 2×2 neighborhood
				float v00, v10, v01, v11;

				// The row cache and the shared tile and scanline buffers are mutable state, so all
				// four reads happen under one lock.
				lock (_lock)
				{
					// Ensure rows are cached; we may read y0 and y0+1 (both from cache)
					if (!ReadValue(x0, y0, out v00)) return false;
					if (!ReadValue(x0 + 1, y0, out v10)) return false;
					if (!ReadValue(x0, y0 + 1, out v01)) return false;
					if (!ReadValue(x0 + 1, y0 + 1, out v11)) return false;
				}

				// NoData handling: ignore NoData neighbors during weighting (soft edges).
				double w00 = 1.0, w10 = 1.0, w01 = 1.0, w11 = 1.0;

				if (_noData.HasValue)
				{
					// A neighbour equal to NoData gets zero weight, so the result leans on the
					// valid corners instead of being dragged toward the NoData value.
					if (!float.IsNaN(v00) && Math.Abs(v00 - _noData.Value) < 1e-6) { w00 = 0; v00 = 0; }
					if (!float.IsNaN(v10) && Math.Abs(v10 - _noData.Value) < 1e-6) { w10 = 0; v10 = 0; }
					if (!float.IsNaN(v01) && Math.Abs(v01 - _noData.Value) < 1e-6) { w01 = 0; v01 = 0; }
					if (!float.IsNaN(v11) && Math.Abs(v11 - _noData.Value) < 1e-6) { w11 = 0; v11 = 0; }
				}

				// Float rows store NoData as NaN after LoadRow, so the NaN check is what catches
				// masked cells in the float path.
				if (float.IsNaN(v00)) { w00 = 0; v00 = 0; }
				if (float.IsNaN(v10)) { w10 = 0; v10 = 0; }
				if (float.IsNaN(v01)) { w01 = 0; v01 = 0; }
				if (float.IsNaN(v11)) { w11 = 0; v11 = 0; }

				// Weights from fractional pixel position
				double fx = px - x0; // in [0,1)
				double fy = py - y0;

				double wxL = 1 - fx, wxR = fx;
				double wyB = 1 - fy, wyT = fy;

				// Combine with NoData-aware per-corner weights
				double denom = (w00 * wxL * wyB + w10 * wxR * wyB + w01 * wxL * wyT + w11 * wxR * wyT);
				// Zero only when every corner carrying weight is missing, so no elevation is
				// reported instead of a division by zero.
				if (denom == 0.0) return false;

				double v = (v00 * wxL * wyB + v10 * wxR * wyB + v01 * wxL * wyT + v11 * wxR * wyT);
				z = (float)(v / denom);
				return true;
			}

			// Reads value at (x,y) using both row buffers if present
			private bool ReadValue(int x, int y, out float v)
			{
				// Load y into A if not present; optionally keep y in B as "previous/next"
				EnsureRowInCache(y);

				if (_rowF32_A is not null)
				{
					if (_rowY_A == y) { v = _rowF32_A[x]; return true; }
					if (_rowY_B == y) { v = _rowF32_B![x]; return true; }
				}
				else if (_rowI16_A is not null)
				{
					if (_rowY_A == y) { v = (float)_rowI16_A[x]; return true; }
					if (_rowY_B == y) { v = (float)_rowI16_B![x]; return true; }
				}

				// Shouldn’t happen because EnsureRowInCache guarantees presence of y in A or B
				v = float.NaN;
				return false;
			}

			private void EnsureRowInCache(int y)
			{
				// If either A or B already holds y, we’re set
				if (_rowY_A == y || _rowY_B == y) return;

				// Shift A -> B, load y into A (simple two-slot cache)
				_rowY_B = _rowY_A;
				if (_rowF32_B is not null && _rowF32_A is not null)
					Array.Copy(_rowF32_A, _rowF32_B, _rowF32_A.Length);
				if (_rowI16_B is not null && _rowI16_A is not null)
					Array.Copy(_rowI16_A, _rowI16_B, _rowI16_A.Length);

				LoadRow(y, _rowF32_A, _rowI16_A);
				_rowY_A = y;
			}

			private void LoadRow(int y, float[]? dstF32, short[]? dstI16)
			{
				if (y < 0 || y >= _h) throw new ArgumentOutOfRangeException(nameof(y));

				if (!_isTiled)
				{
					// Stripped (most COGs are tiled, but just in case)
					if (_scanBuf is null) throw new InvalidOperationException();
					if (!_tif.ReadScanline(_scanBuf, y))
						throw new IOException($"Failed to read scanline {y}.");

					if (dstF32 is not null)
						Buffer.BlockCopy(_scanBuf, 0, dstF32, 0, _w * 4);
					else if (dstI16 is not null)
						Buffer.BlockCopy(_scanBuf, 0, dstI16, 0, _w * 2);
					else
						throw new NotSupportedException();
				}
				else
				{
					// Tiled: read the tile row band that contains y
					if (_tileBuf is null) throw new InvalidOperationException();

					int bytesPerSample = _bitsPerSample / 8;
					// Every tile in a tile row shares the same band of rows, so one row of output
					// needs one tile from each tile column.
					int tileRowIndex = y / _tileH;            // which band in tile grid
					int inTileY = y - (tileRowIndex * _tileH);

					int destX = 0;
					// Tiles are visited left to right and destX advances by copyW, so the partial
					// last tile only copies the columns inside the image width.
					for (int tileColX = 0; tileColX < _w; tileColX += _tileW)
					{
						// Compute tile index
						int tileIndex = _tif.ComputeTile(tileColX, tileRowIndex * _tileH, 0, 0);
						int n = _tif.ReadEncodedTile(tileIndex, _tileBuf, 0, _tileSizeBytes);
						if (n <= 0) throw new IOException($"Failed to read tile at ({tileColX},{tileRowIndex * _tileH}).");

						int copyW = Math.Min(_tileW, _w - tileColX);
						// Offset of row inTileY inside a tile; with 256-wide float tiles and
						// inTileY 3 this is 3*256*4 = 3072 bytes.
						int srcOffBytes = (inTileY * _tileW) * bytesPerSample * _samplesPerPixel;

						if (dstF32 is not null)
						{
							Buffer.BlockCopy(_tileBuf, srcOffBytes, dstF32, (destX) * 4, copyW * 4);
							destX += copyW;
						}
						else if (dstI16 is not null)
						{
							Buffer.BlockCopy(_tileBuf, srcOffBytes, dstI16, (destX) * 2, copyW * 2);
							destX += copyW;
						}
						else throw new NotSupportedException();
					}
				}

				// Apply NoData mask to decoded row
				if (_noData.HasValue)
				{
					double nd = _noData.Value;
					if (dstF32 is not null)
					{
						for (int i = 0; i < dstF32.Length; i++)
							if (Math.Abs(dstF32[i] - nd) < 1e-6)
								dstF32[i] = float.NaN;
					}
					// Int rows keep NoData at its own value, so TryGetElevation can match it.
				}
			}

			public void Dispose()
			{
				_tif?.Dispose();
			}
		}
		#endregion
	}
	#endregion
	#region DOWNLOAD TIFF
	public static class DownloadTiffFile
	{
		// USGS 3DEP ImageServer
		private const string USGS_3DEP_EXPORT =
			"https://elevation.nationalmap.gov/arcgis/rest/services/3DEPElevation/ImageServer/exportImage";

		// WGS84 (EPSG:4326) bbox (minx, miny, maxx, maxy) and output size in pixels
		private static string GenUsgsUrl((double minx, double miny, double maxx, double maxy) bbox, int width, int height, string? token = null, bool returnBinary = true)
		{
			var qs = new List<string>
			{
				$"bbox={bbox.minx.ToString(CultureInfo.InvariantCulture)},{bbox.miny.ToString(CultureInfo.InvariantCulture)},{bbox.maxx.ToString(CultureInfo.InvariantCulture)},{bbox.maxy.ToString(CultureInfo.InvariantCulture)}",

				"bboxSR=4326",     // geographic (WGS84)
				"imageSR=4326",
				$"size={width},{height}",
				"format=tiff",
				"pixelType=F32",
				"interpolation=RSP_Bilinear",
				"returnSquarePixels=true",
				"compression=LZ77"
			};
			if (!string.IsNullOrWhiteSpace(token))
				qs.Add("token=" + Uri.EscapeDataString(token));
			qs.Add(returnBinary ? "f=image" : "f=pjson"); // For pjson: "image.href" holds temp URL

			return USGS_3DEP_EXPORT + "?" + string.Join("&", qs);
		}
		// guess appropriate UTM zone and output pixel dimensions
		private static (int width, int height, string utmZone) EstimateSizeAndUtm(
			(double minx, double miny, double maxx, double maxy) bbox,
			double metersPerPixel,
			int minSize = 64,
			int maxSize = 8192)
		{
			// Very light heuristic: center → UTM zone for scaling
			// (The server will project internally; we just size the request.)
			double centerLon = 0.5 * (bbox.minx + bbox.maxx);
			double centerLat = 0.5 * (bbox.miny + bbox.maxy);
			int zone = (int)Math.Floor((centerLon + 180.0) / 6.0) + 1;
			bool north = centerLat >= 0;
			string utm = $"{zone}{(north ? "N" : "S")}";

			// We need UTM to estimate meters, but we don't need to *export* in UTM.
			var csf = new CoordinateSystemFactory();
			var ctf = new CoordinateTransformationFactory();
			var gcs = GeographicCoordinateSystem.WGS84;
			var pcs = ProjectedCoordinateSystem.WGS84_UTM(zone, north);
			var r = ctf.CreateFromCoordinateSystems(gcs, pcs).MathTransform;

			var a = r.Transform(new[] { bbox.minx, bbox.miny, 0.0 });
			var b = r.Transform(new[] { bbox.maxx, bbox.maxy, 0.0 });
			double wMeters = Math.Abs(b[0] - a[0]);
			double hMeters = Math.Abs(b[1] - a[1]);

			// Resolution is floored at 0.01 m so a zero or negative request cannot divide by zero.
			int w = (int)Math.Ceiling(wMeters / Math.Max(0.01, metersPerPixel));
			int h = (int)Math.Ceiling(hMeters / Math.Max(0.01, metersPerPixel));
			// Size is clamped to [minSize, maxSize]; 30 km at 1 m gives 30,000, clamped to 8192.
			w = Math.Max(minSize, Math.Min(maxSize, w));
			h = Math.Max(minSize, Math.Min(maxSize, h));
			return (w, h, utm);
		}
		/// <summary>
		/// Download USGS 3DEP GeoTIFF covering `bounds` (with padding in meters) at a target pixel resolution.
		/// Writes to `outFolder` using an atomic write and returns the final path.
		/// </summary>
		public static string DownloadUsgs3DepTiffForBounds(
			(double WestLong, double EastLong, double SouthLat, double NorthLat) bounds,
			double metersPerPixel,                // e.g., 0.5
			string outFolder,
			double padMeters,                    // extra area around bounds
			string? token = null,                // optional ArcGIS token
			int maxSize = 8192,                  // clamp
			bool forceRedownload = false)
		{
			if (!Directory.Exists(outFolder))
				Directory.CreateDirectory(outFolder);

			// 1) Make an automatic UTM zone from bounds (center)
			double centerLon = 0.5 * (bounds.WestLong + bounds.EastLong);
			double centerLat = 0.5 * (bounds.SouthLat + bounds.NorthLat);
			int zone = (int)Math.Floor((centerLon + 180.0) / 6.0) + 1;
			bool north = centerLat >= 0;

			var csf = new CoordinateSystemFactory();
			var ctf = new CoordinateTransformationFactory();
			var gcs = GeographicCoordinateSystem.WGS84;
			var pcs = ProjectedCoordinateSystem.WGS84_UTM(zone, north);

			var toUtm = ctf.CreateFromCoordinateSystems(gcs, pcs).MathTransform;
			var toWgs = ctf.CreateFromCoordinateSystems(pcs, gcs).MathTransform;

			// 2) Pad bounds in UTM (meters) then project back to WGS84 for the REST bbox
			double[] minU = toUtm.Transform(new[] { bounds.WestLong, bounds.SouthLat, 0.0 });
			double[] maxU = toUtm.Transform(new[] { bounds.EastLong, bounds.NorthLat, 0.0 });
			// Padding is applied in metres along UTM axes, then converted back because the request
			// bbox is in degrees.
			minU[0] -= padMeters; minU[1] -= padMeters;
			maxU[0] += padMeters; maxU[1] += padMeters;

			var minW = toWgs.Transform(minU);
			var maxW = toWgs.Transform(maxU);

			// Min and max are recomputed since projecting back can swap or skew the corners.
			var paddedWgs = (
				minx: Math.Min(minW[0], maxW[0]),
				miny: Math.Min(minW[1], maxW[1]),
				maxx: Math.Max(minW[0], maxW[0]),
				maxy: Math.Max(minW[1], maxW[1])
			);
			var sq = EstimateSizeAndUtm(paddedWgs, metersPerPixel, 64, maxSize);
			// 4) Compute output raster size from UTM dimensions and desired resolution
			int w = sq.width;
			int h = sq.height;

			// 5) Filename
			string file =
				$"usgs3dep_{paddedWgs.minx:F6}_{paddedWgs.miny:F6}_{paddedWgs.maxx:F6}_{paddedWgs.maxy:F6}_{w}x{h}.tif"
				.Replace(' ', '_').Replace('/', '_');

			string finalPath = Path.Combine(outFolder, file);
			string tmpPath = finalPath + ".part";

			// 6) Per-filename global mutex to avoid races across processes
			string mutexName = "Global\\Prisarix_TIFF_" + HashShortId(finalPath);
			// The mutex is named from the final path, so processes downloading the same area wait
			// on each other.
			using var guard = new Mutex(false, mutexName);
			guard.WaitOne();
			try
			{
				// Unless forced, skip redownload if file already exists
				if (!forceRedownload && File.Exists(finalPath))
				{
					var fi0 = new FileInfo(finalPath);
					// An empty file from an earlier interruption is not treated as a cache hit.
					if (fi0.Length > 0) return finalPath;
				}

				// clean up any stale temp
				try { if (File.Exists(tmpPath)) File.Delete(tmpPath); } catch { }

				// 3) Build the USGS export URL
				string url = GenUsgsUrl(paddedWgs, w, h, token, returnBinary: true);

				// 4) Download the TIFF
				using var http = new HttpClient() { Timeout = TimeSpan.FromMinutes(5) };
				using var resp = http.GetAsync(DataServer.Map(url), HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
				if (!resp.IsSuccessStatusCode)
				throw new IOException($"USGS exportImage failed: {(int)resp.StatusCode} {resp.ReasonPhrase}");

				// The download goes to a .part file so readers never see a half-written TIFF under
				// the final name.
				using (var fs = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
				resp.Content.CopyToAsync(fs).GetAwaiter().GetResult();
				fs.Flush(flushToDisk: true);
				}

				// 5) Minimal TIFF verification (little/big endian, 42 or 43)
				using (var fs = new FileStream(tmpPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					Span<byte> head = stackalloc byte[4];
					int n = fs.Read(head);
					if (n != 4) throw new IOException("Downloaded file too short.");
					bool le = head[0] == (byte)'I' && head[1] == (byte)'I';
					bool be = head[0] == (byte)'M' && head[1] == (byte)'M';
					if (!(le || be)) throw new IOException("Not a TIFF (endianness tag missing).");
					// The magic number may appear in either byte order depending on the endianness
					// marker.
					bool is42 = (head[2] == 42 && head[3] == 0) || (head[2] == 0 && head[3] == 42);
					bool is43 = (head[2] == 43 && head[3] == 0) || (head[2] == 0 && head[3] == 43); // BigTIFF
					if (!(is42 || is43)) throw new IOException("Downloaded file is not a TIFF (magic header mismatch).");
				}

				// 6) Atomic move into place (overwrite if present)
				try { if (File.Exists(finalPath)) File.Delete(finalPath); } catch { }
				// File.Move does not overwrite here, so an existing final file is deleted first.
				File.Move(tmpPath, finalPath);

				return finalPath;
			}
			finally
			{
				// best-effort cleanup of temp file if something went wrong
				try { if (File.Exists(tmpPath)) File.Delete(tmpPath); } catch { }
				try { guard.ReleaseMutex(); } catch { }
			}
		}
		internal static string HashShortId(string s)
		{
			// lightweight deterministic short hash for mutex name
			unchecked
			{
				int hash = 23;
				// Overflow wraps inside unchecked, giving the same value for the same path in
				// every process.
				foreach (char c in s) hash = hash * 31 + c;
				return hash.ToString("X8");
			}
		}
	}
	#endregion
	#region IRasterDemSource interface
	public interface IRasterDemSource : IDisposable
	{
		string Name { get; }
		bool HasCoverage(double lat, double lon);
		bool TryGetElevation(double lat, double lon, out float z);
	}
	#endregion
}
