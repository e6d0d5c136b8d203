// Stands in for the SRTM library's SRTMData: answers elevations from the 1- or 3-arc-second .hgt
// tiles (plain or zipped) in one folder, asking the missing-cell action for a tile it lacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SRTM
{
    public class SRTMData
    {
        private readonly Func<(string folderPath, string cellName), bool> missingCellAction;
        // A tile that could not be had is kept as null, so its action is asked only once.
        private readonly Dictionary<string, short[,]> cells = new Dictionary<string, short[,]>();

        public SRTMData(string folderPath, Func<(string folderPath, string cellName), bool> missingCellAction = null)
        {
            DataDirectory = folderPath;
            this.missingCellAction = missingCellAction;
        }

        public string DataDirectory { get; }

        /// <summary>The sample nearest to the point, or null where there is no tile or no data.</summary>
        public int? GetElevation(double latitude, double longitude)
        {
            var (cell, y, x) = Locate(latitude, longitude);
            if (cell == null) return null;
            short v = cell[(int)Math.Round(y), (int)Math.Round(x)];
            return v == short.MinValue ? (int?)null : v;
        }

        /// <summary>Bilinear mean of the four samples around the point, or null where one of them is void.</summary>
        public double? GetElevationBilinear(double latitude, double longitude)
        {
            var (cell, y, x) = Locate(latitude, longitude);
            if (cell == null) return null;
            int n = cell.GetLength(0);
            int r0 = Math.Min((int)Math.Floor(y), n - 2), c0 = Math.Min((int)Math.Floor(x), n - 2);
            double fy = y - r0, fx = x - c0;
            short a = cell[r0, c0], b = cell[r0, c0 + 1], c = cell[r0 + 1, c0], d = cell[r0 + 1, c0 + 1];
            if (a == short.MinValue || b == short.MinValue || c == short.MinValue || d == short.MinValue) return null;
            return (a * (1 - fx) + b * fx) * (1 - fy) + (c * (1 - fx) + d * fx) * fy;
        }

        // Row 0 of a tile is its north edge and column 0 its west edge; y and x are fractional
        // sample positions.
        private (short[,] cell, double y, double x) Locate(double latitude, double longitude)
        {
            int lat = (int)Math.Floor(latitude), lon = (int)Math.Floor(longitude);
            string name = string.Format("{0}{1:D2}{2}{3:D3}", lat < 0 ? "S" : "N", Math.Abs(lat),
                lon < 0 ? "W" : "E", Math.Abs(lon));
            var cell = GetCell(name);
            if (cell == null) return (null, 0, 0);
            int n = cell.GetLength(0);
            return (cell, (1 - (latitude - lat)) * (n - 1), (longitude - lon) * (n - 1));
        }

        private short[,] GetCell(string name)
        {
            if (cells.TryGetValue(name, out var cell)) return cell;
            var bytes = ReadTile(name);
            if (bytes == null && missingCellAction != null && missingCellAction((DataDirectory, name)))
                bytes = ReadTile(name);
            cell = bytes == null ? null : Decode(bytes, name);
            cells[name] = cell;
            return cell;
        }

        private byte[] ReadTile(string name)
        {
            string hgt = Path.Combine(DataDirectory, name + ".hgt");
            if (File.Exists(hgt)) return File.ReadAllBytes(hgt);
            string zip = Path.Combine(DataDirectory, name + ".hgt.zip");
            if (!File.Exists(zip)) return null;
            try
            {
                using (var archive = ZipFile.OpenRead(zip))
                {
                    var entry = archive.Entries.FirstOrDefault(e => e.Name.EndsWith(".hgt", StringComparison.OrdinalIgnoreCase));
                    if (entry == null) return null;
                    using (var s = entry.Open())
                    using (var m = new MemoryStream())
                    {
                        s.CopyTo(m);
                        return m.ToArray();
                    }
                }
            }
            catch (InvalidDataException)
            {
                return null; // a broken download holds no data
            }
        }

        // Samples are big-endian 16-bit integers, row by row; -32768 marks a void.
        private static short[,] Decode(byte[] bytes, string name)
        {
            int n = (int)Math.Round(Math.Sqrt(bytes.Length / 2));
            if (n < 2 || n * n * 2 != bytes.Length) throw new InvalidDataException("Not an SRTM tile: " + name);
            var cell = new short[n, n];
            for (int r = 0, i = 0; r < n; r++)
                for (int c = 0; c < n; c++, i += 2)
                    cell[r, c] = (short)((bytes[i] << 8) | bytes[i + 1]);
            return cell;
        }
    }
}
