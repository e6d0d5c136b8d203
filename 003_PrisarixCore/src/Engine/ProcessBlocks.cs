/*
 * Fills in block attributes before simulation. CompleteBlockMeta groups blocks by state FIPS. For
 * each state it downloads the LODES job file and splits job counts onto blocks, and assigns OSM
 * POIs to the nearest block. It also downloads the PUMA shapefile if needed and maps PUMA codes to
 * the blocks they cover. Finally it copies EPW weather for each season and time-of-day slot onto
 * the blocks. ProcessJobCounts and ProcessPOIs write into UrbanFeatures, and BlocksHaveJobOrPoi
 * reads those results back.
 */
using CsvHelper;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using System.Globalization;
using System.Text;
using Prisarix.Core.DB;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Location = Prisarix.Core.Data.Location;

namespace Prisarix.Core.Engine
{
    public static class ProcessBlocks
    {
        public static void CompleteBlockMeta(List<Location> allblocks, string directory, string osmFilePath, string onnxModelPath, string weatherDataEpwPath, string granularity, string utm)
        {
            // Block IDs are reduced to their state FIPS, so each group holds one state's blocks.
            // The closest-match output is ignored.
            var groups = allblocks.GroupBy(x => USGeoCoder.GetFips(x.ID, Key.BLOCK_GRANULARITY_STATE, out var closetMatch));

            foreach (var group in groups)
            {
                var stateFips = new US_State(group.Key);
                var blocks = group.ToList();

                var fips = stateFips.Fips;
                var shortName = stateFips.ShortName;

                // The LODES URL is built from the lower-case state short name. ProcessJobCounts
                // deletes the saved .csv.gz after reading it.
                var lodesUrl = DownloadExtension.GenLodesUrl(shortName.ToLower());
                var fileName = $"{shortName}.csv.gz";
                var lodesFilePath = Path.Combine(directory, fileName);

                var downloader = new PrisarixDownload(lodesUrl);
                downloader.StartDownloadToFile(lodesFilePath);

                ProcessJobCounts(blocks, lodesFilePath, granularity);
                ProcessPOIs(blocks, utm, osmFilePath);

                var pumaToBlocks = new Dictionary<string, List<Location>>();
                var pumaToPoly = new Dictionary<string, double[]>();


                var pumaFilePath = Path.Combine(directory, $"tl_2024_{fips}_puma20.zip");
                var pumaExtractFilePath = Path.Combine(directory, $"tl_2024_{fips}_puma20");
                var pumaShapeFile = Path.Combine(pumaExtractFilePath, $"tl_2024_{fips}_puma20.shp");

                // An already extracted shapefile is reused. The zip is fetched only when the .shp
                // is missing.
                if (!File.Exists(pumaShapeFile))
                {
                    var downlaodPumaUrl = DownloadExtension.GenCensusPumaUrl(fips);
                    var pumaDownloader = new PrisarixDownload(downlaodPumaUrl);
                    pumaDownloader.StartDownloadToFile(pumaFilePath);
                    // If the first URL fails, it retries with Key.DATA_URL_PUMA plus the file name
                    // taken from the last URL segment.
                    if (pumaDownloader.DownloadError)
                    {
                        downlaodPumaUrl = Key.DATA_URL_PUMA + downlaodPumaUrl.Split("/").Last();

                        pumaDownloader = new PrisarixDownload(downlaodPumaUrl);
                        pumaDownloader.StartDownloadToFile(pumaFilePath);

                    }

                    // The zip is deleted after extraction, and later runs find the .shp file
                    // instead.
                    System.IO.Compression.ZipFile.ExtractToDirectory(pumaFilePath, pumaExtractFilePath);
                    File.Delete(pumaFilePath);//Clear the zip file 
                }

                var pumaShapFile = new Shapefile(pumaShapeFile);
                var dbColumnNames = new List<string>() { "PUMACE20" };
                // Only the PUMACE20 attribute is read, and it becomes the key of pumaToBlocks.
                var pumaFeatures = pumaShapFile.Read(dbColumnNames);

                var pumaGeos = new List<Geometry>();
                var pumaNames = new List<string>();

                foreach (var item in pumaFeatures)
                {
                    pumaGeos.Add(item.Geometry);
                    pumaNames.Add(item.Attributes["PUMACE20"].ToString());
                }

                // Block points are projected once, in blocks order, and reused for every PUMA
                // polygon.
                var blockPtsUTM = blocks.Select(x => GeoProjector.LatLongToUTM(x.Pt, utm)).ToList();

                for (var i = 0; i < pumaGeos.Count; i++)
                {
                    var geo = pumaGeos[i];
                    var number = pumaNames[i];

                    // Only the first polygon of each geometry and its exterior ring are used, so
                    // holes and further parts are ignored.
                    var polygon = (Polygon)geo.GetGeometryN(0);
                    var lineString = polygon.ExteriorRing;

                    var linestringpts = lineString.Coordinates.ToList();

                    // The set drops repeated coordinates, including the ring's closing point.
                    var hashSet = new HashSet<(double x, double y)>();
                    foreach (var pt in linestringpts)
                        hashSet.Add(new(pt.X, pt.Y));

                    var list = hashSet.ToList();
                    // Re-adding the first point closes the ring, as LinearRing requires.
                    list.Add(list[0]);

                    // The ring is projected into the same UTM zone as the block points, so Covers
                    // compares like with like.
                    var utmPoints = list.Select(x => GeoProjector.LatLongToUTM(new Point3f((float)x.x, (float)x.y, 0), utm));
                    Polygon pumaPolyUTM = new Polygon(new LinearRing(utmPoints.Select(x=>new Coordinate((double)x.X, (double)x.Y)).ToArray()));
                    // The lambda's index is the block position that matches blockPtsUTM. Covers
                    // also accepts points on the boundary, so a block on a shared edge can fall in
                    // two PUMAs.
                    var res3= blocks.Where((x, i) => pumaPolyUTM.Covers(new Point(blockPtsUTM[i].X, (double)blockPtsUTM[i].Y)));

                    // Only PUMAs that contain blocks get an entry, and a repeated code overwrites
                    // the earlier one.
                    if (res3.Count() > 0)
                    {
                        pumaToBlocks[number] = new List<Location>();
                        pumaToBlocks[number].AddRange(res3);
                    }
                }

                foreach (var season in Key.SeasonOptions.Take(Key.COUNT_OF_SEASON))
                {
                    foreach (var timeRange in Key.TimeOfDayOptions.Take(Key.COUNT_OF_TIME_PERIOD))
                    {
                        var seasonIndex = Key.ParseSeasonOptionIndex(season);
                        var timOfDayIndex = Key.ParseTimeOfDayOptionIndex(timeRange);

                        // Each season and time-of-day slot reads its values from the same EPW
                        // file.
                        WeatherExtension.LoadSelectedVariablesFromEpw(weatherDataEpwPath, seasonIndex, timOfDayIndex, out var epwTemperature, out var epwRH, out var speed, out var ghi, out var dhi, out var dni);
                       var seasonTimeIndex = Key.ParseWeatherDataIndex(season, timeRange);

                        // All blocks in allblocks, not just this state's group, receive the same
                        // values in the slot given by seasonTimeIndex.
                        foreach (var block in allblocks)
                        {
                            block.Temperature[seasonTimeIndex] = epwTemperature;
                            block.RelativeHumidity[seasonTimeIndex] = epwRH;
                            block.WindSpeed[seasonTimeIndex] = speed;
                            block.GHI[seasonTimeIndex] = ghi;
                            block.DHI[seasonTimeIndex] = dhi;
                            block.DNI[seasonTimeIndex] = dni;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// True if any block has at least one job or POI. Empty input gives false.
        /// </summary>
        public static bool BlocksHaveJobOrPoi(IEnumerable<Location> blocks)
        {
            return blocks.Where(x => BlockHasJobOrPoi(x)).Count() > 0;
        }

        private static bool BlockHasJobOrPoi(Location block)
        {
            if (block.UrbanFeatures.TotalJobCount > 0 || block.UrbanFeatures.TotalPoiCount > 0)
                return true;
            else
                return false;
        }

        public static void ProcessJobCounts(List<Location> blocks, string lodesFilePath, string granularity)
        {
            // This query is lazy, so IDs are re-parsed for every tile. An ID that is not numeric
            // throws at the first tile instead of here.
            var fips = blocks.Select(x => Convert.ToInt64(x.ID));
            var tiles = new List<Tile>();

            using (var fileStream = System.IO.File.OpenRead(lodesFilePath))
            {
                using (var gzipStream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Decompress, leaveOpen: true))
                {
                    using (var reader = new StreamReader(gzipStream))
                    {
                        // The whole decompressed text is held in memory and re-encoded as ASCII,
                        // then parsed with LodesCsvMap.
                        var content = reader.ReadToEnd();
                        var byteArray = Encoding.ASCII.GetBytes(content);

                        var stream = new MemoryStream(byteArray);
                        using (var streamReader = new StreamReader(stream))
                        {
                            using (var csv = new CsvReader(streamReader, CultureInfo.InvariantCulture, false))
                            {
                                csv.Context.RegisterClassMap<LodesCsvMap>();
                                tiles = csv.GetRecords<Tile>().ToList();
                            }
                        }
                    }
                }
            }

            // The gz file is removed once parsed, so every call needs a fresh download.
            File.Delete(lodesFilePath);

            foreach (var tile in tiles)
            {
                var tileFips = 0L;

                // Tile FIPS are block level, and integer division truncates them to the block
                // granularity. For example, 60014001001007 becomes 60014001001 at /1000. Any other
                // granularity leaves 0, which matches no normal ID.
                if (granularity == Key.BLOCK_GRANULARITY_BLOCK)
                    tileFips = tile.Fips;
                else if (granularity == Key.BLOCK_GRANULARITY_BLOCKGROUP)
                    tileFips = tile.Fips / 1000;
                else if (granularity == Key.BLOCK_GRANULARITY_TRACT)
                    tileFips = tile.Fips / 10000;


                // Finds every block whose ID equals the tile's truncated FIPS by scanning the
                // whole list for each tile.
                var indices = fips.Select((value, index) => new { value, index })
                   .Where(x => x.value == tileFips)
                   .Select(x => x.index).ToList();

                if (indices.Count > 0)
                {
                    // The tile's jobs are split evenly across the matching blocks. For example, 9
                    // jobs over 3 blocks gives 3 each.
                    var jobCounts = tile.JobCounts.Select(x => x / indices.Count).ToArray();
                    foreach (var index in indices)
                    {
                        // The first match takes a copy of the split array. Later matches add into
                        // it, so each block that shares an ID keeps its own array.
                        if (blocks[index].UrbanFeatures.TotalJobCount == 0)
                            blocks[index].UrbanFeatures.JobCounts = jobCounts.ToArray();
                        else
                        {
                            // Adds each of the COUNT_OF_JOB_TYPE job types separately.
                            for (int i = 0; i < Key.COUNT_OF_JOB_TYPE; i++)
                            {
                                blocks[index].UrbanFeatures.JobCounts[i] += jobCounts[i];
                            }
                        }
                    }
                }
            }
        }

        public static void ProcessPOIs(List<Location> blocks, string utm, string osmfinalPath)
        {
            // Each POI goes to the block with the nearest centroid in UTM, with no distance limit.
            var blockPoints = new PointCloud(blocks.Select(x => GeoProjector.LatLongToUTM(x.Pt, utm)));

            using (FileStream fs = new FileInfo(osmfinalPath).OpenRead())
            {
                OsmSharp.Streams.OsmStreamSource source = null;
                // The stream format is chosen by file extension, and any other extension leaves
                // source null.
                if (osmfinalPath.EndsWith(".osm.pbf"))
                    source = new OsmSharp.Streams.PBFOsmStreamSource(fs);
                else if (osmfinalPath.EndsWith(".osm"))
                    source = new OsmSharp.Streams.XmlOsmStreamSource(fs);

                // poiLots is the tagged set reused by the category filters below. Every POI found
                // here adds one to TotalPoiCount.
                var poiLots = OsmExtension.ExtractPoi(source, ["amenity=*", "leisure=*", "tourism=*", "food=*", "shop=*"], null, null);
                var poiLatLonLongs = OsmExtension.PoiToLonLatPoint(poiLots);
                var poiPts = poiLatLonLongs.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                foreach (var point in poiPts)
                {
                    var index = blockPoints.ClosestPoint(point);
                    blocks[index].UrbanFeatures.TotalPoiCount += 1;
                }
                ////---------------
                OsmExtension.ExtractPoi(poiLots, ["shop=*"], out var shopPois);
                var shopPois_PTS = shopPois.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                foreach (var item in shopPois_PTS)
                {
                    var index = blockPoints.ClosestPoint(item);

                    blocks[index].UrbanFeatures.PoiCount_Shop += 1;
                }
                ////---------------
                OsmExtension.ExtractPoi(poiLots, ["leisure=*", "tourism=*"], out var leisurePois,["tourism=hotel", "leisure=park"]);
                var leisurePois_PTS = leisurePois.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                foreach (var item in leisurePois_PTS)
                {
                    var index = blockPoints.ClosestPoint(item);

                    blocks[index].UrbanFeatures.PoiCount_Leisure += 1;
                }

                ////---------------
                OsmExtension.ExtractLeisurePark(poiLots, out var leisureParks, out var areas);
                var leisureParks_PTS = leisureParks.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                // leisure = park (area totalled), 
                for (int i = 0; i < leisureParks_PTS.Count; i++)
                {
                    var item = leisureParks_PTS[i];
                    var index = blockPoints.ClosestPoint(item);

                    // Park area is summed in square metres, with each park rounded up first. For
                    // example, 120.2 becomes 121.
                    blocks[index].UrbanFeatures.AreaLeisureParkSqm += (int)Math.Ceiling(areas[i]);
                }

                ////---------------
                OsmExtension.ExtractPoi(poiLots, ["amenity=restaurant", "amenity=fast_food", "amenity=cafe", "food=*"], out var foodPois);
                var foodPois_PTS = foodPois.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                // food pois = restaurant, fast_food, cafe, and more

                foreach (var item in foodPois_PTS)
                {
                    var index = blockPoints.ClosestPoint(item);

                    blocks[index].UrbanFeatures.PoiCount_Food += 1;
                }
                ////---------------
                OsmExtension.ExtractPoi(poiLots, ["tourism=hotel"], out var hotelPois);
                var hotelPois_PTS = hotelPois.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                // hotel = tourism=hotel
                foreach (var item in hotelPois_PTS)
                {
                    var index = blockPoints.ClosestPoint(item);

                    blocks[index].UrbanFeatures.PoiCount_Hotel += 1;
                }

                ////---------------
                OsmExtension.ExtractPoi(source, ["(parking)"], out var parkings);
                var parkings_PTS = parkings.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                foreach (var item in parkings_PTS)
                {
                    var index = blockPoints.ClosestPoint(item);

                    blocks[index].UrbanFeatures.PoiCount_Parking += 1;
                }

                ////---------------
                OsmExtension.ExtractPoi(source, ["amenity=school", "building=school", "school=*", "amenity=university", "building=university", "university=*"], out var schools);
                var schools_PTS = schools.Select(x => GeoProjector.LatLongToUTM(x, utm)).ToList();

                // school = "amenity=school", "building=school", "school", "amenity=university", "building=university", "university",
                foreach (var item in schools_PTS)
                {
                    var index = blockPoints.ClosestPoint(item);

                    blocks[index].UrbanFeatures.PoiCount_School += 1;
                }
            }
        }
    }
}
