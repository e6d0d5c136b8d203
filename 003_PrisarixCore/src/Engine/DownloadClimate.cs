/*
 * Picks the weather station nearest the box centre from a CSV station list, downloads its zipped
 * weather archive unless it is already cached, and extracts the first .epw entry. Progress is
 * reported through pb. The extracted path comes back through epwPath, which stays empty when no
 * station qualifies or the archive holds no .epw file.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http;
using System.IO.Compression;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine;

public static class DownloadClimate
    {
        public static void Run(CancellationToken ct, ProgressBar pb, double progress,
            string saveFolder, Stream climateDictionaryStream,
            double top, double bottom, double right, double left, out string epwPath, bool overwrite = true)
        {
            // Set first so that every early return leaves the out value empty.
            epwPath = string.Empty;
            // 计算中心点
            double lon = (left + right) / 2.0;
            // The centre is the box midpoint, for example left -74.1 and right -73.9 give lon
            // -74.0. It is built as (lon, lat, 0) to match the station points below.
            double lat = (top + bottom) / 2.0;
            
            var center = new Data.Point3f((float)lon, (float)lat, 0);
            List<LocationInfo> climateList = new();
            using (var reader = new StreamReader(climateDictionaryStream))
            {
                string? line;
                bool isFirstLine = true;

                while ((line = reader.ReadLine()) != null)
                {
                    // 跳过表头
                    if (isFirstLine)
                    {
                        isFirstLine = false;
                        continue;
                    }

                    // This is a plain comma split, so a quoted field holding a comma shifts the
                    // later columns. Rows with fewer than 10 fields, or with unparsable values in
                    // columns 5 and 6, are skipped.
                    var values = line.Split(',');

                    // 检查列数是否足够（至少包含state、stationName、wmo、filename、climateZone、lat、lon）
                    if (values.Length < 10)
                        continue;

                    // 尝试解析纬度和经度为 double
                    if (double.TryParse(values[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double lati) &&
                        double.TryParse(values[6], NumberStyles.Float, CultureInfo.InvariantCulture, out double longi))
                    {
                        string state = values[0];
                        string stationName = values[1];
                        string stationId = values[2];
                        string climateType = values[3];

                        var location = new LocationInfo(state, stationName, stationId, climateType, lati, longi);
                        climateList.Add(location);
                    }
                }
            }

            LocationInfo? closest = null;

            double minDist = double.PositiveInfinity;

            foreach (var loc in climateList)
            {
                // 构造对应 location 的坐标点（注意：构造函数参数顺序为 longitude, latitude, 0）
                var locPt = new Prisarix.Core.Data.Point3f((float)loc.LONGITUDE, (float)loc.LATITUDE, 0f);

                // The strict comparison keeps the first listed station when two are equally near.
                double dist = center.GetDistanceTo(locPt);
                // 如果找到更近的 location，就更新
                if (dist < minDist)
                {
                    minDist = dist;
                    closest = loc;
                }
            }
            if (closest == null)
            {
                pb.Log($"--------- Error! No proper climate data point found!");
                pb.Update(pb.Progress + progress / 3);
                return;
            }
            string url = DownloadExtension.GenEpwUrl(closest.STATE,closest.STATION,closest.WMO);
            
            // Archives are cached under saveFolder/EPW/zip as STATE_STATION_weather.zip, and an
            // existing file is reused without any request.
            var climateZipPath = Path.Combine(saveFolder, "EPW", @"zip");
            Directory.CreateDirectory(climateZipPath);
            var savePath = Path.Combine(climateZipPath, closest.STATE+"_"+closest.STATION+"_weather.zip");
            
            // 下载
            if(!File.Exists(savePath))
            {
                using var httpClient = new HttpClient();

                // 发送 GET 请求并读取响应（通常一次性发送）

                byte[] data = httpClient .GetByteArrayAsync(DataServer.Map(url)).Result;
            
            File.WriteAllBytes(savePath, data);
                
                pb.Log($"--------- Success: File saved to " + savePath);
                pb.Update(pb.Progress + progress / 3 * 2);
            }
            else
            {
                pb.Log($"--------- Success: Load Weather Data from " + savePath);
                pb.Update(pb.Progress + progress / 3 * 2);
            }

            // 解压路径
            var extractPath = Path.Combine(saveFolder, "EPW");
            
            using (var archive = System.IO.Compression.ZipFile.OpenRead(savePath))
            {
                bool found = false;

                // Only the first entry ending in .epw (case-insensitive) is extracted. It lands
                // flat in the EPW folder under its own file name, replacing any file already
                // there.
                foreach (var entry in archive.Entries)
                {
                    if (entry.FullName.EndsWith(".epw", StringComparison.OrdinalIgnoreCase))
                    {
                        epwPath = Path.Combine(extractPath, entry.Name);
                        entry.ExtractToFile(epwPath, overwrite: true);
                        pb.Log($"--------- Success: EPW file extracted to " + epwPath);
                        pb.Update(pb.Progress + progress);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    pb.Log($"--------- Error: No .epw file found in the zip.");
                    pb.Update(pb.Progress + progress);
                }
            }
            
            
        }        
    }
