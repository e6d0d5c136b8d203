/*
 * Holds a street graph as an Itinero RouterDb, together with per-way string metadata keyed by a
 * numeric way id. One constructor builds both from UTM polylines: it copies each way's metadata in
 * parallel, adds elevation-based routing factors and records vertex elevations, then loads the
 * RouterDb through a stream source and an elevation lookup. Serialize and Deserialize round-trip
 * the two parts through temporary files packed into a single zip. ExtractRaw walks the edges back
 * into polylines, and AddBiasedRouingFactorsToMeta snaps elements onto walkable edges and folds
 * them into a per-way factor stored in the metadata.
 */
using Itinero;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    public class StreetNetwork
    {
        /// <summary>
        /// A new value for every instance, including copies made with the copy constructor.
        /// </summary>
        public Guid Guid;
        /// <summary>
        /// Set by Initiate Blocks once the blocks' initial relations are built on this network.
        /// </summary>
        public bool Initiated { get; set; }
        public RouterDb RouterDb { get; set; }
        /// <summary>
        /// Keyed by the value of each input's EDGE_ID entry; later methods reach it through the
        /// RouterDb's OSM_WAY_ID edge column.
        /// </summary>
        public Dictionary<long, Dictionary<string, string>> ExtractedMeta { get; set; }

        public StreetNetwork()
        {
            this.Guid = Guid.NewGuid();
        }
        /// <summary>
        /// Only the references are copied, so the copy and the source share one RouterDb and one
        /// metadata dictionary, and metadata changes made through either show in both.
        /// </summary>
        public StreetNetwork(StreetNetwork streetNetwork)
        {
            this.Guid = Guid.NewGuid();
            RouterDb = streetNetwork.RouterDb;
            ExtractedMeta = streetNetwork.ExtractedMeta;
        }
        public StreetNetwork(RouterDb network, Dictionary<long, Dictionary<string, string>> extractedMeta)
        {
            this.Guid = Guid.NewGuid();
            RouterDb = network;
            ExtractedMeta = extractedMeta;
        }

        public void Serialize(string zipPath)
        {

            // zipPath is expected to end with PT_NET_EXTENSION; the temporary files sit beside it
            // with that ending swapped.
            string basePath = zipPath.Substring(0, zipPath.Length - Key.PT_NET_EXTENSION.Length);
            string routerDbFilePath = basePath + Key.ROUTERDB_FILE_EXTENSION;
            string strNetfilePath = basePath + Key.STRNET_FILE_EXTENSION;


            using (var stream = File.Create(routerDbFilePath))
            {
                RouterDb.Serialize(stream);
            }
            using (var file = File.Create(strNetfilePath))
            {
                ProtoBuf.Serializer.Serialize(file, ExtractedMeta);
            }
            // ZipFile.Open in Create mode throws when the file exists, so an older archive is
            // removed first.
            if (File.Exists(zipPath)) File.Delete(zipPath);
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(routerDbFilePath, Key.ROUTERDB_ZIP_ENTRY_NAME);
                archive.CreateEntryFromFile(strNetfilePath, Key.STRNET_ZIP_ENTRY_NAME);
            }
            File.Delete(routerDbFilePath);
            File.Delete(strNetfilePath);
        }

        public static StreetNetwork Deserialize(string zipPath)
        {
            // The last four characters are cut off, and the temporary files are created beside the
            // archive.
            string path = zipPath.Substring(0, zipPath.Length - 4);
            string routerDbFilepath = path + Key.ROUTERDB_FILE_EXTENSION;
            string strNetFilepath = path + Key.STRNET_FILE_EXTENSION;

            StreetNetwork streetNetwork = new StreetNetwork();

            using (var file = File.OpenRead(zipPath))
            {
                using (var archive = new ZipArchive(file))
                {
                    // Entries with other names are ignored; a missing entry leaves its property
                    // null.
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.Name == Key.ROUTERDB_ZIP_ENTRY_NAME)
                        {

                            entry.ExtractToFile(routerDbFilepath, true);
                            using (var file2 = File.OpenRead(routerDbFilepath))
                            {
                                streetNetwork.RouterDb = RouterDb.Deserialize(file2);
                            }
                        }
                        else if (entry.Name == Key.STRNET_ZIP_ENTRY_NAME)
                        {
                            entry.ExtractToFile(strNetFilepath, true);
                            using (var file2 = File.OpenRead(strNetFilepath))
                            {
                                streetNetwork.ExtractedMeta = ProtoBuf.Serializer.Deserialize<Dictionary<long, Dictionary<string, string>>>(file2);
                            }
                        }
                    }
                }
            }
            // File.Delete does not throw for a path that was never extracted.
            File.Delete(routerDbFilepath);
            File.Delete(strNetFilepath);

            return streetNetwork;
        }

        /// <summary>
        /// Construct Prisarix.StreetNetwork from geospatial and meta files
        /// </summary>
        /// <param name="utmPolylines"></param>
        /// <param name="metas"></param>
        /// <param name="utm"></param>
        public StreetNetwork(List<Polyline> utmPolylines, List<Dictionary<string, string>> metas, string utm)
        {
            // Each way's metadata is copied and extended in parallel, and every vertex's elevation
            // is recorded before the RouterDb is loaded with a lookup over those elevations.
            this.Guid = Guid.NewGuid();
            bool useGeoTools = true;
            PrisarixWay[] prisarixWaysUTM = new PrisarixWay[utmPolylines.Count];
            ConcurrentDictionary<long, Dictionary<string, string>> concurrentMetaDict = new ConcurrentDictionary<long, Dictionary<string, string>>();
            // Keyed by (latitude, longitude) rounded to 5 decimals, with the UTM Z cut to a short;
            // concurrent because the parallel loop writes it from several threads.
            ConcurrentDictionary<(float, float), short?> elevationDict = new ConcurrentDictionary<(float, float), short?>();


            // Each iteration writes only slot i of prisarixWaysUTM, so the ways keep their input
            // order.
            Parallel.For(0, utmPolylines.Count, i =>
            {

                Polyline polyline = utmPolylines[i];
                Dictionary<string, string> meta = metas[i];


                // With no EDGE_ID, id stays null and Convert.ToInt64 turns it into 0, so such ways
                // share key 0 and the last one written wins.
                meta.TryGetValue(Key.EDGE_ID, out string id);

                // Working on a copy keeps the routing factor keys added below out of the caller's
                // dictionaries.
                Dictionary<string, string> newMeta = new Dictionary<string, string>();
                foreach (var item in meta)
                {
                    newMeta[item.Key] = item.Value.ToString();
                }

                List<float> elevations = new List<float>();
                foreach (Point3f point in polyline)
                {

                    Point3f pointWGS84 = GeoProjector.UTMToLatLong(point, utm);
                    // Vertices shared by several ways round to one key, and the value kept depends
                    // on which thread writes last.
                    elevationDict[((float)Math.Round(pointWGS84.Y, 5), (float)Math.Round(pointWGS84.X, 5))] = (short)point.Z;
                    elevations.Add(point.Z);
                }

                // The spread is max minus min over the whole polyline, so a way that climbs and
                // drops by 5 m counts as 5; flat ways get no elevation factor keys.
                float elevationDiff = elevations.Max() - elevations.Min();
                if (elevationDiff > 0)
                {
                    double dist = polyline.Length;
                    newMeta[Key.PEDESTRIAN_ELEVATION_ROUTING_FACTOR] = Key.ApplyElevationBias(dist, elevationDiff, (int)RoutingAccesibilityType.Walkability).ToString(CultureInfo.InvariantCulture);
                    newMeta[Key.BIKE_ELEVATION_ROUTING_FACTOR] = Key.ApplyElevationBias(dist, elevationDiff, (int)RoutingAccesibilityType.Bikeability).ToString(CultureInfo.InvariantCulture);
                }

                concurrentMetaDict[Convert.ToInt64(id)] = newMeta;
                PrisarixWay prisarixWay = new PrisarixWay(polyline, newMeta);
                prisarixWaysUTM[i] = prisarixWay;
            });

            // After the loop no more threads write, so a plain dictionary is enough.
            ExtractedMeta = new Dictionary<long, Dictionary<string, string>>(concurrentMetaDict);

            // fetch elevation per vertex if not available in dictionary using knn nearest neighbor search
            Func<(float y, float x), short?> elevationLookUp = null;
            if (useGeoTools)
            {
                var ptList = elevationDict.Keys.Select(x => new Point3f(x.Item2, x.Item1, 0)).ToList();
                PointCloud ptCloud = new PointCloud(ptList);
                // An exact hit on the rounded key is returned directly; on a miss the nearest
                // recorded vertex in the 2D cloud (x = longitude, y = latitude) is used, and
                // ptList shares its indices with ptCloud because the cloud is built from it.
                elevationLookUp = (x) =>
                {
                    try
                    {
                        return elevationDict[((float)Math.Round(x.y, 5), (float)Math.Round(x.x, 5))];
                    }
                    catch
                    {
                        Point3f pt = ptList[ptCloud.ClosestPoint(new Point3f(x.x, x.y, 0))];
                        return elevationDict[((float)Math.Round(pt.Y, 5), (float)Math.Round(pt.X, 5))];
                    }
                };
            }

            // The source is disposed once LoadRouterDb returns.
            using (var source = new PrisarixOsmStreamSource(prisarixWaysUTM, utm, Key.EDGE_ID))
            {
                RouterDb = RoutingExtension.LoadRouterDb(source, null, null, elevationLookUp);
            }

        }

        /// <summary>
        /// Extract geospatial and meta contents from a Prisarix.StreetNetwork
        /// </summary>
        /// <returns></returns>
        public (List<Polyline> PtRoads, List<Dictionary<string, string>> metas) ExtractRaw(string UTM)
        {
            // Yields one polyline and one metadata dictionary per edge, in edge-id order, as two
            // parallel lists; the metadata passed along is null when the edge's way id has no
            // entry.
            var network = RouterDb.Network;
            List<Polyline> polylines = new List<Polyline>();
            List<Dictionary<string, string>> metas = new List<Dictionary<string, string>>();
            var metaCol = RouterDb.EdgeData.Get(Key.OSM_WAY_ID);
            for (uint e = 0; e < network.EdgeCount; e++)
            {
                var edge = network.GetEdge(e);

                long osmWaId = (long)metaCol.GetRaw(e);
                Dictionary<string, string> newmeta = null;
                if (ExtractedMeta.ContainsKey(osmWaId))
                {
                    newmeta = ExtractedMeta[osmWaId];
                }
                (Polyline PtRoad, Dictionary<string, string> metaDict) multiResult = edge.ToPrisarixPolyline(RouterDb, UTM, newmeta);

                Polyline PtRoad = multiResult.PtRoad;
                Dictionary<string, string> metaDict = multiResult.metaDict;
                polylines.Add(PtRoad);
                metas.Add(metaDict);
            }
            return (polylines, metas);
        }

        /// <summary>
        /// Resolves each element to its nearest walkable edge within 500 and scales that edge's way
        /// factor by (way length + the way's summed EquivalentDistanceChange) / way length. Example:
        /// a 100 m way with changes totalling -30 gives 0.7, and an existing 0.9 becomes 0.63.
        /// </summary>
        public void AddBiasedRouingFactorsToMeta(List<BiasedRoutingElement> elements, int modeIndex, bool overwriteBiasedFactor = false, string elementCountKey = null, bool overwriteElementCount = false)
        {

            // modeIndex chooses which factor key is written.
            var biasFactorKey = Key.BIASED_ROUTING_FACTOR_KEYS[modeIndex];
            var network = RouterDb.Network;
            var metaCol = RouterDb.EdgeData.Get(Key.OSM_WAY_ID);

            // The reset runs once per edge and writes by way id, so every way id on the network
            // must already have an entry in ExtractedMeta.
            if (overwriteElementCount | overwriteBiasedFactor)
            {
                for (uint e = 0; e < network.EdgeCount; e++)
                {

                    long osmWaId = (long)metaCol.GetRaw(e);
                    if (overwriteElementCount)
                    {
                        ExtractedMeta[osmWaId][elementCountKey] = 0.ToString();
                    }
                    if (overwriteBiasedFactor)
                    {
                        ExtractedMeta[osmWaId][biasFactorKey] = 1.ToString();
                    }
                }
            }

            Router router = new Router(RouterDb);
            var profile = RoutingExtension.GetProfile(RoutingAccesibilityType.Walkability, tryUsePTLines: false);
            // Elements are snapped within 500 of their longitude/latitude (Y as latitude, X as
            // longitude) using the walking profile, and points[i] is read below as the edge for
            // elements[i].
            var points = RoutingExtension.Resolve_ParallelResolve(router, new[] { profile }, elements.Select(x => new Itinero.LocalGeo.Coordinate(x.PtLonLat.Y, x.PtLonLat.X, 0)).ToArray(), 500, out List<int> failedIndices, true).ToList();


            Dictionary<uint, int> weights = new Dictionary<uint, int>();
            Dictionary<long, double> elementEquivalencyChanges = new Dictionary<long, double>();
            Dictionary<long, double> wayDistances = new Dictionary<long, double>();
            // Sets each edge count and each way's change total to zero and sums edge distances per
            // way, so a way made of 40 m and 60 m edges totals 100 m.
            for (uint e = 0; e < network.EdgeCount; e++)
            {
                weights[e] = 0;
                long osmWaId = (long)metaCol.GetRaw(e);
                elementEquivalencyChanges[osmWaId] = 0;
                wayDistances.TryGetValue(osmWaId, out double wayDistance);
                wayDistances[osmWaId] = wayDistance + network.GetEdge(e).Data.Distance;
            }


            // Each element adds one to its edge's count and its EquivalentDistanceChange to that
            // edge's way total.
            for (int i = 0; i < elements.Count; i++)
            {
                var result = points[i];
                weights[result.EdgeId] += 1;
                elementEquivalencyChanges[(long)metaCol.GetRaw(result.EdgeId)] += elements[i].EquivalentDistanceChange;
            }

            for (uint e = 0; e < network.EdgeCount; e++)
            {
                // Only edges that received an element update the metadata.
                if (weights[e] == 0) continue;


                long osmWaId = (long)metaCol.GetRaw(e);

                // Counts are added per edge, so a way's count ends up as the sum over all of its
                // edges.
                if (elementCountKey != null)
                {
                    if (ExtractedMeta[osmWaId].ContainsKey(elementCountKey))
                    {
                        int existingCount = Convert.ToInt32(ExtractedMeta[osmWaId][elementCountKey]);
                        existingCount += weights[e];
                        ExtractedMeta[osmWaId][elementCountKey] = existingCount.ToString();
                    }
                    else
                    {
                        ExtractedMeta[osmWaId][elementCountKey] = weights[e].ToString();
                    }
                }
                // One factor per way, written at its first edge with an element.
                if (!wayDistances.TryGetValue(osmWaId, out double distance)) continue;
                wayDistances.Remove(osmWaId);
                var offsetDistance = distance + elementEquivalencyChanges[osmWaId];
                // Changes that would make the length zero or negative are held at 0.01 m, so a 100
                // m way with changes of -150 gets 0.01 / 100 = 0.0001.
                offsetDistance = offsetDistance > 0 ? offsetDistance : 0.01;//metres
                double factor = offsetDistance / distance;

                // Factors are stored per way id and multiply, so repeated calls compound unless
                // overwriteBiasedFactor first resets them to 1. Written invariant for the profiles.
                if (ExtractedMeta[osmWaId].ContainsKey(biasFactorKey))
                {

                    var existingFactor = Convert.ToDouble(ExtractedMeta[osmWaId][biasFactorKey], CultureInfo.InvariantCulture);
                    factor *= existingFactor;
                    ExtractedMeta[osmWaId][biasFactorKey] = factor.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    ExtractedMeta[osmWaId][biasFactorKey] = factor.ToString(CultureInfo.InvariantCulture);
                }

            }
        }
    }
}
