/*
 * Reads OpenStreetMap data through OsmSharp streams and turns selected features into points,
 * counts, park areas or per-way routing metadata. Most extraction paths first keep nodes, ways and
 * any relation carrying a queried tag. They then complete the elements with ToComplete, convert
 * each one to OsmGeometry, and filter by include tags, exclude tags and geometry type. Overloads
 * that return IEnumerable are lazy, so their source stream must stay open until the results are
 * enumerated. File-path overloads instead materialise the results inside a using block. The merge
 * and crop helpers only wrap sources, and the write helpers drain a source into a PBF file.
 */
using OsmSharp.Streams;
using OsmSharp.Streams.Complete;
using OsmSharp.Streams.Filters;
using OsmSharp.Tags;

using SRTM;

using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    public static partial class OsmExtension
    {
        /// <summary>
        /// Selects which OsmSharp reader ToOsmStream wraps around a stream.
        /// </summary>
        public enum OsmFileFormat
        {
            XML,
            PBF
        }

        /// <summary>
        /// The returned source reads from the caller's stream, so the caller keeps ownership and
        /// must not close the stream before the source is consumed.
        /// </summary>
        public static OsmStreamSource ToOsmStream(this Stream stream, OsmFileFormat format)
        {
            switch (format)
            {
                case OsmFileFormat.XML: return new XmlOsmStreamSource(stream);
                case OsmFileFormat.PBF: return new PBFOsmStreamSource(stream);
                // Any value outside the two named members falls back to the PBF reader.
                default: return new PBFOsmStreamSource(stream);
            }
        }


        /// <summary>
        /// Projects an OSM node into the given UTM zone and keeps only easting and northing, with Z
        /// fixed at 0. The doubles are narrowed to float. Latitude.Value and Longitude.Value throw
        /// if the node has no coordinate.
        /// </summary>
        public static Point3f OsmToPrisarixGeo(this OsmSharp.Node osmPoint, string utmZone)
        {
            var point = GeoProjector.LatLongToUTM(osmPoint.Latitude.Value, osmPoint.Longitude.Value, utmZone);
            return new Point3f(Convert.ToSingle(point.Item1), Convert.ToSingle(point.Item2), 0);
        }

        /// <summary>
        /// Builds a left-leaning chain of two-input merge filters. With four sources, for example,
        /// the result is merge(merge(merge(s0, s1), s2), s3). Nothing is read until the returned
        /// source is enumerated.
        /// </summary>
        public static OsmStreamSource MergeOsm(this List<OsmStreamSource> sources)
        {
            // A list with zero or one source throws, so callers with a single source must use it
            // directly.
            if (sources.Count <= 1) throw new Exception("Need more than 2 sources to merge");
            var mergeity = new OsmStreamFilterMerge();
            mergeity.RegisterSource(sources[0]);
            mergeity.RegisterSource(sources[1]);

            for (var i = 2; i < sources.Count; i++)
            {
                var newMergeity = new OsmStreamFilterMerge();
                newMergeity.RegisterSource(mergeity);
                newMergeity.RegisterSource(sources[i]);
                mergeity = newMergeity;
            }
            return mergeity;

        }

        /// <summary>
        /// The opened file stream is handed back through the out parameter because the cropped
        /// source reads from it lazily. The caller must keep it open until the source is consumed,
        /// then dispose it.
        /// </summary>
        public static OsmStreamSource CropOsm(string osmFilePath, double left, double right, double top, double bottom, out Stream stream)
        {
            stream = new FileInfo(osmFilePath).OpenRead();
            var source = new PBFOsmStreamSource(stream);
            // FilterBox takes left, top, right, bottom, so the parameters are reordered here. For
            // example, left=13.3, right=13.5, top=52.6, bottom=52.4 becomes FilterBox(13.3, 52.6,
            // 13.5, 52.4), with each value narrowed to float.
            var croppedSource = source.FilterBox(Convert.ToSingle(left), Convert.ToSingle(top), Convert.ToSingle(right), Convert.ToSingle(bottom));
            return croppedSource;
        }

        /// <summary>
        /// Same crop as the file overload, but the caller supplies a stream that must already hold
        /// PBF data and be positioned at its start.
        /// </summary>
        public static OsmStreamSource CropOsm(MemoryStream stream, double left, double right, double top, double bottom)
        {
            var source = new PBFOsmStreamSource(stream);
            var croppedSource = source.FilterBox(Convert.ToSingle(left), Convert.ToSingle(top), Convert.ToSingle(right), Convert.ToSingle(bottom));
            return croppedSource;
        }

        /// <summary>
        /// Only include queries are passed on, so no tags are excluded and every geometry type is
        /// counted.
        /// </summary>
        public static int CountPoi(OsmStreamSource source, string[] tagQueries)
        {
            return CountFeautreByType(source, tagQueries);
        }

        /// <summary>
        /// Chooses the reader by file suffix, in any case. Any other suffix leaves the source null. ToList
        /// forces the read before the using block closes the file.
        /// </summary>
        private static List<OsmGeometry> ExtractPoi(string osmFilePath, string[] tagQueries, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            using (var fileStream = new FileInfo(osmFilePath).OpenRead())
            {
                OsmStreamSource source = null;
                if (osmFilePath.EndsWith(".osm.pbf", StringComparison.OrdinalIgnoreCase))
                {
                    source = new PBFOsmStreamSource(fileStream);
                }

                else if (osmFilePath.EndsWith(".osm", StringComparison.OrdinalIgnoreCase))
                {
                    source = new XmlOsmStreamSource(fileStream);
                }

                var features = GetFeautreByType(source, tagQueries, excludedTagQueries, allowedGeoTypes).ToList();
                return features;
            }
        }

        /// <summary>
        /// Lazy: nothing is read from the source until the caller enumerates the result.
        /// </summary>
        public static IEnumerable<OsmGeometry> ExtractPoi(OsmStreamSource source, string[] tagQueries, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            var features = GetFeautreByType(source, tagQueries, excludedTagQueries, allowedGeoTypes);
            return features;
        }

        /// <summary>
        /// Filters geometries that have already been built, using the same rules as
        /// GetFeautreByType but without touching a stream.
        /// </summary>
        public static IEnumerable<OsmGeometry> ExtractPoi(IEnumerable<OsmGeometry> OsmGeos, string[] tagQueries, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            var parsedTags = OsmTagExtension.ParseTagStrings(tagQueries);
            var excludedTags = new Dictionary<string, HashSet<string>>();
            if (excludedTagQueries != null)
            {
                excludedTags = OsmTagExtension.ParseTagStrings(excludedTagQueries);
            }
            
            foreach (var feature in OsmGeos)
            {
                // A feature must carry at least one included tag. The exclusion check runs
                // afterwards, so a feature that matches both lists is dropped.
                if (feature == null || !feature.Tags.HasAnyTag(parsedTags)) continue;

                if (excludedTagQueries != null)
                    if (feature.Tags.HasAnyTag(excludedTags)) continue;

                // A null allowedGeoTypes accepts every geometry type. An empty array rejects all
                // of them.
                if (allowedGeoTypes != null && !allowedGeoTypes.Contains(feature.Type))
                    continue;

                yield return feature;
            }
        }

        

        /// <summary>
        /// Reduces each geometry to one representative point in the coordinates it already holds.
        /// </summary>
        public static IEnumerable<Point3f> PoiToLonLatPoint(IEnumerable<OsmGeometry> OsmGeos)
        {
            foreach (var feature in OsmGeos)
            {
                Point3f pt;
                // Polylines and any geometry with more than one point are reduced to their
                // polyline Center. Otherwise Single expects exactly one point and throws when a
                // geometry has none.
                if (feature.Type == GeometryType.Polyline || feature.Points.Count > 1)
                {
                    var polyLatLon = new Polyline(feature.Points);
                    pt = polyLatLon.Center;
                }
                else
                {
                    pt = feature.Points.Single();
                }
                yield return pt;
            }
        }

        /// <summary>
        /// The file overload of ExtractPoi has already listed the features, so this list is
        /// complete when the method returns.
        /// </summary>
        public static void ExtractPoi(string osmFilePath, string[] tagQueries, out List<Point3f> poiLonLatPts, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            var features = ExtractPoi(osmFilePath, tagQueries, excludedTagQueries, allowedGeoTypes);
            poiLonLatPts = PoiToLonLatPoint(features).ToList();
        }

        /// <summary>
        /// Both steps are lazy, so the source's underlying stream must still be open when
        /// poiLonLatPts is enumerated.
        /// </summary>
        public static void ExtractPoi(OsmStreamSource source, string[] tagQueries, out IEnumerable<Point3f> poiLonLatPts, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            var features = ExtractPoi(source, tagQueries, excludedTagQueries, allowedGeoTypes);
            poiLonLatPts = PoiToLonLatPoint(features);
        }

        public static void ExtractPoi(IEnumerable<OsmGeometry> osmGeometries, string[] tagQueries, out IEnumerable<Point3f> poiLonLatPts, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            var features = ExtractPoi(osmGeometries, tagQueries, excludedTagQueries, allowedGeoTypes);
            poiLonLatPts = PoiToLonLatPoint(features);
        }

        /// <summary>
        /// Runs the same pipeline as GetFeautreByType but only counts matches, so no geometries are
        /// kept in memory.
        /// </summary>
        public static int CountFeautreByType(this OsmSharp.Streams.OsmStreamSource osmSource, string[] tags, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            var parsedTags = OsmTagExtension.ParseTagStrings(tags);
            var excludedTags = new Dictionary<string, HashSet<string>>();
            if (excludedTagQueries != null)
            {
                excludedTags = OsmTagExtension.ParseTagStrings(excludedTagQueries);
            }

            // Nodes and ways pass whatever their tags are, because ToComplete needs the member
            // nodes to build complete ways. Relations are dropped early unless they carry an
            // included tag.
            var filtered = osmSource
                .Where(osmGeo =>
                    osmGeo.Type == OsmSharp.OsmGeoType.Node
                    || osmGeo.Type == OsmSharp.OsmGeoType.Way
                    || (osmGeo.Type == OsmSharp.OsmGeoType.Relation && osmGeo.Tags.HasAnyTag(parsedTags))
                );

            var features = filtered.ToComplete();
            var count = 0;
            foreach (var osmGeo in features)
            {
                // A single completed element can yield several geometries. Each one is tested
                // separately, so one element may add more than one to the count.
                var geometries = osmGeo.ToOsmGeometry();
                if (geometries == null) continue;

                foreach (var geometry in geometries)
                {
                    if (geometry == null || !geometry.Tags.HasAnyTag(parsedTags)) continue;

                    if (excludedTagQueries != null)
                        if (geometry.Tags.HasAnyTag(excludedTags)) continue;

                    if (allowedGeoTypes != null && !allowedGeoTypes.Contains(geometry.Type))
                        continue;

                    count++;
                } 
            }
            return count;
        }

        /// <summary>
        /// Lazy iterator: parsing the tag queries and reading the stream both wait until the first
        /// MoveNext.
        /// </summary>
        public static IEnumerable<OsmGeometry> GetFeautreByType(this OsmStreamSource osmSource, string[] tags, string[]? excludedTagQueries = null, GeometryType[]? allowedGeoTypes = null)
        {
            var parsedTags = OsmTagExtension.ParseTagStrings(tags);
            var excludedTags = new Dictionary<string, HashSet<string>>();
            if (excludedTagQueries != null)
            {
                excludedTags = OsmTagExtension.ParseTagStrings(excludedTagQueries);
            }

            var filtered = osmSource
                .Where(osmGeo =>
                    osmGeo.Type == OsmSharp.OsmGeoType.Node
                    || osmGeo.Type == OsmSharp.OsmGeoType.Way
                    || (osmGeo.Type == OsmSharp.OsmGeoType.Relation && osmGeo.Tags.HasAnyTag(parsedTags))
                );

            var features = filtered.ToComplete();
            foreach (var osmGeo in features)
            {
                var geometries = osmGeo.ToOsmGeometry();
                if (geometries == null) continue;


                foreach (var geometry in geometries)
                {
                    if (geometry == null || !geometry.Tags.HasAnyTag(parsedTags)) continue;

                    if (excludedTagQueries != null)
                        if (geometry.Tags.HasAnyTag(excludedTags)) continue;

                    if (allowedGeoTypes != null && !allowedGeoTypes.Contains(geometry.Type))
                        continue;

                    yield return geometry;
                }
            }
        }

        /// <summary>
        /// Collects every feature with any tourism value. Features tagged exactly tourism=hotel go
        /// to hotelLonLatPts, and all other tourism features go to attractionLonLatPts.
        /// </summary>
        public static void ExtractTourismAttractions(string osmFilePath, out List<Point3f> attractionLonLatPts, out List<Point3f> hotelLonLatPts)
        {
            List<OsmGeometry> attractions = null;
            using (var fileStream = new FileInfo(osmFilePath).OpenRead())
            {
                OsmSharp.Streams.OsmStreamSource source = null;
                if (osmFilePath.EndsWith(".osm.pbf", StringComparison.OrdinalIgnoreCase))
                {
                    source = new OsmSharp.Streams.PBFOsmStreamSource(fileStream);
                }
                else if (osmFilePath.EndsWith(".osm", StringComparison.OrdinalIgnoreCase))
                {
                    source = new OsmSharp.Streams.XmlOsmStreamSource(fileStream);
                }
                // ToList must run before the using block closes the file, because GetFeautreByType
                // reads lazily.
                attractions = GetFeautreByType(source, ["tourism=*"]).ToList();
            }

            attractionLonLatPts = new List<Point3f>();
            hotelLonLatPts = new List<Point3f>();

            foreach (var tourismFeature in attractions)
            {
                var featurLatLonPt = default(Point3f);
                // Uses the same point reduction as PoiToLonLatPoint. A tourism feature with no
                // points makes Single throw.
                if (tourismFeature.Type == GeometryType.Polyline || tourismFeature.Points.Count > 1)
                {
                    var polyLatLon = new Polyline(tourismFeature.Points);
                    featurLatLonPt = polyLatLon.Center;
                }
                else
                {
                    featurLatLonPt = tourismFeature.Points.Single();
                }

                if (tourismFeature.Tags.Contains(new Tag("tourism", "hotel")))
                {
                    hotelLonLatPts.Add(featurLatLonPt);
                }
                else attractionLonLatPts.Add(featurLatLonPt);
            }
        }

        /// <summary>
        /// The two output lists stay index-aligned: each park adds exactly one point and one area,
        /// in the same order.
        /// </summary>
        public static void ExtractLeisurePark(IEnumerable<OsmGeometry> osmGeos, out List<Point3f> parkLonLatPts, out List<double> parkAreas)
        {
            var parks = ExtractPoi(osmGeos, new string[] { "leisure=park" });

            parkLonLatPts = new List<Point3f>();
            parkAreas = new List<double>();

            foreach (var nextLeisurePark in parks)
            {

                if (nextLeisurePark.Type == GeometryType.Polyline || nextLeisurePark.Points.Count > 1)
                {
                    var leisureParkPolyLine = new Polyline(nextLeisurePark.Points);
                    parkLonLatPts.Add(leisureParkPolyLine.Center);

                    // The area is measured after projecting each lat/long vertex to UTM, so it is
                    // in projected units, not degrees.
                    var area = new Polyline(leisureParkPolyLine.Select(ptLatLon => GeoProjector.LatLongToUTM(ptLatLon))).Area;
                    // A NaN or non-positive area, for example from a degenerate ring, is replaced
                    // by the default park area, so every entry stays positive.
                    if (double.IsNaN(area) || area <= 0) parkAreas.Add(Key.DEFAULT_OSM_LEISURE_PARK_AREA);
                    else parkAreas.Add(area);
                }
                else
                {
                    // A park mapped as a single node has no measurable area and gets the default.
                    parkLonLatPts.Add(nextLeisurePark.Points.Single());
                    parkAreas.Add(Key.DEFAULT_OSM_LEISURE_PARK_AREA);
                }
            }
        }

        /// <summary>
        /// File-based variant of the previous method. It reads all parks before the file closes and
        /// then applies the same point and area rules.
        /// </summary>
        public static void ExtractLeisurePark(string osmFilePath, out List<Point3f> parkLonLatPts, out List<double> parkAreas)
        {

            List<OsmGeometry> parks = null;
            using (var fileStream = new FileInfo(osmFilePath).OpenRead())
            {
                OsmSharp.Streams.OsmStreamSource source = null;
                if (osmFilePath.EndsWith(".osm.pbf", StringComparison.OrdinalIgnoreCase))
                {
                    source = new OsmSharp.Streams.PBFOsmStreamSource(fileStream);
                }
                else if (osmFilePath.EndsWith(".osm", StringComparison.OrdinalIgnoreCase))
                {
                    source = new OsmSharp.Streams.XmlOsmStreamSource(fileStream);
                }

                parks = GetFeautreByType(source, ["leisure=park"]).ToList();
            }

            parkLonLatPts = new List<Point3f>();
            parkAreas = new List<double>();

            foreach (var nextLeisurePark in parks)
            {

                if (nextLeisurePark.Type == GeometryType.Polyline || nextLeisurePark.Points.Count > 1)
                {
                    var leisureParkPolyLine = new Polyline(nextLeisurePark.Points);
                    parkLonLatPts.Add(leisureParkPolyLine.Center);

                    var area = new Polyline(leisureParkPolyLine.Select(ptLatLon => GeoProjector.LatLongToUTM(ptLatLon))).Area;
                    if (double.IsNaN(area) || area <= 0) parkAreas.Add(Key.DEFAULT_OSM_LEISURE_PARK_AREA);
                    else parkAreas.Add(area);
                }
                else
                {
                    parkLonLatPts.Add(nextLeisurePark.Points.Single());
                    parkAreas.Add(Key.DEFAULT_OSM_LEISURE_PARK_AREA);
                }
            }
        }

        // Write
        public static void WriteToOSM(this OsmSharp.Streams.OsmStreamSource osmGeo, string newOsmFilePath)
        {
            // Write
            using (var fileStream = new FileInfo(newOsmFilePath).Open(FileMode.Create, FileAccess.ReadWrite))
            {
                // FileMode.Create truncates any existing file. Pull drives the whole source
                // through the target, so reading and writing both happen inside this using block.
                var target = new OsmSharp.Streams.PBFOsmStreamTarget(fileStream);
                target.RegisterSource(osmGeo);
                target.Pull();
            }
        }

        /// <summary>
        /// Same write as above. C# overload resolution picks this one when the argument's static
        /// type is PBFOsmStreamSource.
        /// </summary>
        public static void WriteToOSM(this OsmSharp.Streams.PBFOsmStreamSource source, string newOsmFilePath)
        {
            using (var fileStream = new FileInfo(newOsmFilePath).Open(FileMode.Create, FileAccess.ReadWrite))
            {
                var target = new OsmSharp.Streams.PBFOsmStreamTarget(fileStream);
                target.RegisterSource(source);
                target.Pull();
            }
        }


        // Extract Key-Value Pair
        public static Dictionary<long, Dictionary<string, string>> ExtractStreetMetadatas(OsmSharp.Streams.OsmStreamSource source, string utm, SRTMData? srtmData = null)
        {
            // Keyed by way Id. If a way Id appears twice, the later entry replaces the earlier
            // one.
            var results = new Dictionary<long, Dictionary<string, string>>();
            // Nodes are kept only so that ToComplete can resolve the coordinates of each way. They
            // are skipped in the loop below.
            var filtered = source.Where(item => item.Type == OsmSharp.OsmGeoType.Node || item.Type == OsmSharp.OsmGeoType.Way);
            var highways = filtered.ToComplete();
            

            foreach (var item in highways)
            {
                if (item.Type != OsmSharp.OsmGeoType.Way)
                    continue;

                // Metadatas
                var metadatas = new Dictionary<string, string>();
                if (item.Tags != null)
                {
                    foreach (var tag in item.Tags)
                    {
                        // Dictionary.Add throws if a key is already present, so this relies on
                        // each way having unique tag keys.
                        metadatas.Add(tag.Key, tag.Value);
                    }
                }

                if (metadatas.TryGetValue("highway", out var highwayType))
                {
                    if (metadatas.ContainsKey("bridge"))
                    {
                        // Bridge ways whose highway type is in the unwalkable set get a pedestrian
                        // routing factor of 1000. A later Add of the same key would throw.
                        if (Key.UNWALKABLE_BRIDGE_HIGHWAY_TYPES.Contains(highwayType))
                            metadatas.Add(Key.PEDESTRIAN_ROUTING_FACTOR, "1000");
                    }
                }

                // Elevation
                if (srtmData != null)
                {
                    var rawEleList = new List<int>();
                    var nodes = ((OsmSharp.Complete.CompleteWay)item).Nodes;
                    foreach (var node in nodes)
                    {
                        try
                        {
                            // Elevations are truncated to int, so 127.8 becomes 127. Nodes whose
                            // lookup throws or returns null add no value.
                            var ele = srtmData.GetElevationBilinear(node.Latitude.Value, node.Longitude.Value);
                            if (ele != null)
                                rawEleList.Add((int)ele.Value);
                        }
                        catch (Exception e)
                        {
                            continue;
                        }

                    }

                    // The delta is the range of the sampled elevations. For example, [120, 135,
                    // 128] gives 15. With fewer than two samples it stays 0, and no elevation
                    // factors are added.
                    var elevationDelta = 0;
                    if (rawEleList.Count > 1)
                        elevationDelta = rawEleList.Max() - rawEleList.Min();

                    if (elevationDelta > 0)
                    {
                        // Vertices are projected into the caller's UTM zone so that Length is
                        // measured in projected metres rather than degrees.
                        var ptsList = nodes.Select((node) => {
                            var utmPt = GeoProjector.LatLongToUTM(node.Latitude.Value, node.Longitude.Value, utm);
                            return new Point3f(Convert.ToSingle(utmPt.Item1), Convert.ToSingle(utmPt.Item2), 0f);
                        });
                        var polyline = new Polyline(ptsList);
                        var lengthMeter = polyline.Length;

                        // Mode 0 feeds the pedestrian key and mode 1 the bike key. Invariant
                        // culture keeps a '.' decimal separator whatever the machine locale is.
                        metadatas.Add(Key.PEDESTRIAN_ELEVATION_ROUTING_FACTOR, Key.ApplyElevationBias(lengthMeter, elevationDelta, modeIndex: 0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        metadatas.Add(Key.BIKE_ELEVATION_ROUTING_FACTOR, Key.ApplyElevationBias(lengthMeter, elevationDelta, modeIndex: 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    
                }
                // Ways with no tags and no elevation data are still recorded, with an empty
                // dictionary.
                results[item.Id] = metadatas;
            }

            return results;
        }
    }




}
