using System.IO;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Xunit;

namespace Prisarix.Tests
{
    public class ElevationTests
    {
        // A 3-arc-second tile whose height rises 1 m per sample eastwards and 10 m per sample
        // southwards from its north-west corner.
        [Fact]
        public void QueryElevation_ReadsTheTileInTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            const int n = 1201;
            var samples = new byte[n * n * 2];
            for (int row = 0; row < n; row++)
                for (int col = 0; col < n; col++)
                {
                    short h = (short)(row % 100 * 10 + col % 100);
                    samples[2 * (row * n + col)] = (byte)(h >> 8);
                    samples[2 * (row * n + col) + 1] = (byte)h;
                }
            File.WriteAllBytes(Path.Combine(folder, "N40W075.hgt"), samples);

            var srtm = ElevationExtensions.DownloadSrtmData(folder);

            // Half-way between rows 1 and 2 and columns 2 and 3: (12 + 13 + 22 + 23) / 4.
            Assert.Equal(17.5f, srtm.QueryElevation(new Point3f(-75 + 2.5f / 1200, 41 - 1.5f / 1200, 0)), 1);
            Directory.Delete(folder, true);
        }
    }
}
