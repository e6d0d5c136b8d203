/*
 * Turns an OSM file into a TransitNetwork. ExtractPublicTransit splits the file into stop nodes
 * and a complete source of nodes, ways and transit relations. ExtractTransitPrisarixWays merges
 * each relation's ways into UTM PrisarixWays. MatchStops or MatchStopsParallel then snaps every
 * stop onto its nearest way, inserting the snapped point as a vertex, and GenerateLinks adds
 * two-point "link" ways between matched stops that lie close together. The extended route list is
 * finally fed through PrisarixOsmStreamSource to build the RouterDb. ExtractStreetPrisarixWays
 * builds ways from plain OSM ways with preprocessed tags instead of relations.
 */
using BitMiracle.LibTiff.Classic;
using Itinero;
using ProtoBuf;
using OsmSharp.Streams;
using SRTM;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prisarix.Core.Process;
using Point = NetTopologySuite.Geometries.Point;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Builds a routable public-transit network from an OSM file in two steps: transit relations
    /// become PrisarixWays, and stop nodes are snapped onto them and linked to each other.
    /// </summary>
    public static class PublicTransitExtension
    {
        /// <summary>
        /// Snaps every stop to its nearest route regardless of distance, links matched stops, and
        /// builds the RouterDb. The routes are changed in place by snapping, so the vertices they
        /// gain are part of the network built below. The tag list passed on holds one entry for
        /// each extracted stop.
        /// </summary>
        public static TransitNetwork ExtractTransitNetworkParallel(string osmFilePath, string utmZone, string saveToRouterDbFile = null, string saveStopLonLatToFile = null)
        {
            Console.WriteLine("Extracting public transit data from OSM ...");
            var (publicTransitCompleteOsmSource, stopOsmgeo) = ExtractPublicTransit(osmFilePath);

            // ************* public transit route extraction ***************
            Console.WriteLine("Extracting transit routes ...");
            var routes = publicTransitCompleteOsmSource.ExtractTransitPrisarixWays(utmZone);
            Console.WriteLine($"Successfully extracted {routes.Count} routes.");

            // ************* public transit stop extraction ***************
            Console.WriteLine("Extracting transit stops ...");
            var nStop = stopOsmgeo.Count();
            // The cast to Node holds because the stop filter only admits nodes. Each stop becomes
            // a UTM point paired with a copy of its tags.
            var stops = stopOsmgeo.Select(x => {
                var pt = (x as OsmSharp.Node).OsmToPrisarixGeo(utmZone);
                var tagDict = new Dictionary<string, string>();
                foreach (var tag in (x as OsmSharp.Node).Tags)
                {
                    tagDict.Add(tag.Key, tag.Value);
                }
                return (pt, tagDict);
                }).ToList();
            Console.WriteLine($"Successfully extracted {stops.Count} stops.");

            // ************* public transit matching ***************
            Console.WriteLine($"Projecting stops onto the routes ...");
            // Each stop is snapped to the way with the smallest squared distance however far away
            // it is. If there are no routes, no stop is matched.
            var routeRawStops = routes.MatchStopsParallel(stops.Select(x => x.Item1).ToList());
            Console.WriteLine($"Successfully projected {routeRawStops.Count} stops");

            // ************* generate links between nearby matched stops ************
            Console.WriteLine($"Generating links between nearby stops ...");
            // The tolerance is in the same projected UTM units as the stop points.
            var links = PublicTransitExtension.GenerateLinksParallel(routeRawStops, routeRawStops, 200f);
            Console.WriteLine($"Generated {links.Count()} links.");
            // Adding the links to the route list makes them ordinary edges of the routable
            // network, so paths can move between routes at nearby stops.
            routes.AddRange(links);

            // These latitude/longitude points, not the UTM ones, are serialized with protobuf-net
            // and handed to TransitNetwork.
            var routeMatchedStopsLonLat = routeRawStops.UTMToLatLong(utmZone).ToList();
            if (saveStopLonLatToFile != null)
            {
                using (var file = File.Create(saveStopLonLatToFile))
                {
                    Serializer.Serialize(file, routeMatchedStopsLonLat);
                }
            }
            // ****************** CALCULATE THE ROUTABLE NETWORK FOR PUBLIC TRANSIT ******************
            Console.WriteLine($"Generating routable network for public transit ...");
            // This empty RouterDb is replaced by the one that LoadRouterDb returns.
            var routerDb = new RouterDb(5000f);
            var routeMetaDict = new Dictionary<long, Dictionary<string, string>>();
            // The routes are read into the source here, so snapping and linking must already be
            // finished. RouteMetaDict is read before the source is disposed.
            using (var _osmSource = new PrisarixOsmStreamSource(routes, utmZone, null, true))
            {
                routerDb = _osmSource.LoadRouterDb(saveToRouterDbFile);
                routeMetaDict = _osmSource.RouteMetaDict;
            }

           
            var transitNetwork = new TransitNetwork(
                routerDb,
                routeMetaDict,
                routeMatchedStopsLonLat,
                stops.Select(x => x.tagDict).ToList()
            );
            return transitNetwork;

        }
        /// <summary>
        /// Serial counterpart that reports progress on the Eto progress bar and accepts custom
        /// transit types and elevation data. Stops are processed only when at least one was found.
        /// Otherwise the network is built from the routes alone, with empty stop and stop-meta
        /// lists.
        /// </summary>
        public static TransitNetwork ExtractTransitNetwork(string osmFilePath, string utmZone, SRTM.SRTMData srtmData = null, string saveToRouterDbFile = null, string saveStopLonLatToFile = null, string[] ptTypeKeys = null)
        {
            Utility.UpdateEtoProgressBar(0.1);
            Console.WriteLine("Extracting public transit data from OSM ...");
            var (publicTransitCompleteOsmSource, stopOsmgeo) = ExtractPublicTransit(osmFilePath, ptTypeKeys);

            Utility.UpdateEtoProgressBar(0.3);
            // ************* public transit route extraction ***************
            Console.WriteLine("Extracting transit routes ...");
            var routes = publicTransitCompleteOsmSource.ExtractTransitPrisarixWays(utmZone);
            Console.WriteLine($"Successfully extracted {routes.Count} routes.");
            Utility.UpdateEtoProgressBar(0.4);
            // ************* public transit stop extraction ***************
            Console.WriteLine("Extracting transit stops ...");
            List<Point3f> routeMatchedStops = new List<Point3f>();
            List<Dictionary<string, string>> stopsMeta = new List<Dictionary<string, string>>();
            // Count() enumerates the lazy stop sequence, which reads the OSM stream, and the
            // Select below reads it again.
            if (stopOsmgeo.Count() > 0)
            {
                var stops = stopOsmgeo.Select(x => {
                    var pt = (x as OsmSharp.Node).OsmToPrisarixGeo(utmZone);
                    var tagDict = new Dictionary<string, string>();
                    foreach (var tag in (x as OsmSharp.Node).Tags)
                    {
                        tagDict.Add(tag.Key, tag.Value);
                    }
                    return (pt, tagDict);
                }).ToList();
                Console.WriteLine($"Successfully extracted {stops.Count} stops.");

                Utility.UpdateEtoProgressBar(0.6);
                // ************* public transit matching ***************
                Console.WriteLine($"Projecting stops onto the routes ...");
                // Unlike the parallel version, stops farther than the maximum match distance are
                // dropped, each with its tags, so routeMatchedStops and stopsMeta line up.
                var routeRawStops = new List<Point3f>();
                foreach (var stop in stops)
                    foreach (var point in MatchStops(routes, new[] { stop.Item1 })) { routeRawStops.Add(point); stopsMeta.Add(stop.tagDict); }
                Console.WriteLine($"Successfully projected {routeRawStops.Count} stops");
                Utility.UpdateEtoProgressBar(0.7);
                // ************* generate links between nearby matched stops ************
                Console.WriteLine($"Generating links between nearby stops ...");
                // The matched list is passed as both origin and destination, so each matched stop
                // is linked to the matched stops within 200 units of it.
                var links = GenerateLinks(routeRawStops, routeRawStops, 200);
                Console.WriteLine($"Generated {links.Count()} links.");
                routes.AddRange(links);
                Utility.UpdateEtoProgressBar(0.9);
                routeMatchedStops = routeRawStops.UTMToLatLong(utmZone).ToList();
                if (saveStopLonLatToFile != null)
                {
                    using (var file = File.Create(saveStopLonLatToFile))
                    {
                        Serializer.Serialize(file, routeMatchedStops);
                    }
                }
                // Progress reaches 1 only inside this branch. When there are no stops, the bar
                // stays at 0.4 while the router is built.
                Utility.UpdateEtoProgressBar(1);
            }
            // ****************** CALCULATE THE ROUTABLE NETWORK FOR PUBLIC TRANSIT ******************
            Console.WriteLine($"Generating routable network for public transit ...");
            var routerDb = new RouterDb(5000f);
            var routeMetaDict = new Dictionary<long, Dictionary<string, string>>();
            using (var _osmSource = new PrisarixOsmStreamSource(routes, utmZone, null, true))
            {
                routerDb = _osmSource.LoadRouterDb(saveToRouterDbFile, srtmData);

                // Without elevation data, a contracted graph is added for the profile that
                // GetProfile(3) returns. With it, srtmData goes to LoadRouterDb and no contraction
                // is added here.
                if (srtmData == null)
                {
                    routerDb.AddContracted(RoutingExtension.GetProfile(3));
                }

                routeMetaDict = _osmSource.RouteMetaDict;
            }


            var transitNetwork = new TransitNetwork(
                routerDb,
                routeMetaDict,
                routeMatchedStops,
                stopsMeta
            );
            return transitNetwork;

        }

        /// <summary>
        /// Returns two lazy filters over one stream source: the stop nodes that Key.IsPtStop
        /// accepts, and a complete source. A null or empty type array falls back to
        /// Key.PublicTransitRouteType.
        /// </summary>
        public static (OsmSharp.Streams.Complete.OsmCompleteStreamSource, IEnumerable<OsmSharp.OsmGeo>) ExtractPublicTransit(
            string osmFilePath,
            string[] ptTypeKeys = null
            )
        {
            if (ptTypeKeys == null || ptTypeKeys.Count() == 0) ptTypeKeys = Key.PublicTransitRouteType;
            var fs = File.OpenRead(osmFilePath);
            OsmSharp.Streams.OsmStreamSource osmStreamSource = null;
            // Only ".osm.pbf" and ".osm", in any case, are recognised. Any other extension leaves
            // the source null, and the Where calls below then throw.
            if (osmFilePath.EndsWith(".osm.pbf", StringComparison.OrdinalIgnoreCase))
                osmStreamSource = new OsmSharp.Streams.PBFOsmStreamSource(fs);
            else if (osmFilePath.EndsWith(".osm", StringComparison.OrdinalIgnoreCase))
                osmStreamSource = new OsmSharp.Streams.XmlOsmStreamSource(fs);

            IEnumerable<OsmSharp.OsmGeo> stopOsmgeo = osmStreamSource.Where(osmGeo => osmGeo.Type == OsmSharp.OsmGeoType.Node
                && osmGeo.Tags != null
                && Key.IsPtStop(osmGeo.Tags, ptTypeKeys));

            // Every node and way is kept so that ToComplete can resolve the members of the kept
            // relations. A relation is kept only if its route or route_master value is one of
            // ptTypeKeys.
            IEnumerable<OsmSharp.OsmGeo> publicTransitOsmGeo = osmStreamSource.Where(osmGeo =>
                (osmGeo.Type == OsmSharp.OsmGeoType.Node || osmGeo.Type == OsmSharp.OsmGeoType.Way)
                || (osmGeo.Type == OsmSharp.OsmGeoType.Relation
                    && (osmGeo.Tags.HasAnyValue("route", ptTypeKeys)
                    || osmGeo.Tags.HasAnyValue("route_master", ptTypeKeys))));

            var publicTransitCompleteOsmSource = publicTransitOsmGeo.ToComplete();
            return (publicTransitCompleteOsmSource, stopOsmgeo);
        }
        /// <summary>
        /// Builds one PrisarixWay per OSM way, copying that way's entry from preprocessedMeta and
        /// adding the way id under Key.OSM_WAY_ID. Every way id must be a key of preprocessedMeta,
        /// or the lookup throws. The way's first and last points become its initial stops.
        /// </summary>
        public static List<PrisarixWay> ExtractStreetPrisarixWays(
            this OsmSharp.Streams.Complete.OsmCompleteStreamSource routesCompleteOsmSource,
            string utmZone,
            Dictionary<long, Dictionary<string, string>> preprocessedMeta)
        {
            var prisarixWays = new List<PrisarixWay>();
            var geoFactory = NetTopologySuite.NtsGeometryServices.Instance.CreateGeometryFactory();
            foreach (var r in routesCompleteOsmSource)
            {
                if (r.Type == OsmSharp.OsmGeoType.Way)
                {
                    var id = r.Id;
                    var meta = new Dictionary<string, string>();
                    foreach (var tagSet in preprocessedMeta[id])
                    {
                        meta[tagSet.Key] = tagSet.Value;
                    }
                    meta[Key.OSM_WAY_ID] = id.ToString();
                    // NTS coordinates take x then y, so longitude comes first.
                    var coords = (r as OsmSharp.Complete.CompleteWay).Nodes.Select(x => new NetTopologySuite.Geometries.Coordinate(x.Longitude.Value, x.Latitude.Value));
                    // A line string needs zero or at least two points, so a one-node way is
                    // skipped before CreateLineString.
                    if (coords.Count() == 1)
                    {
                        continue;
                    }
                    var osmWayLineString = geoFactory.CreateLineString(coords.ToArray());
                    var utmPoints = osmWayLineString.Coordinates.Select(x => GeoProjector.LatLongToUTM(new Point3f(x), utmZone)).ToList();
                    // Also skips a way with no nodes, whose empty line string projects to zero
                    // points.
                    if (utmPoints.Count < 2)
                    {
                        continue;
                    }
                    prisarixWays.Add(
                        new PrisarixWay(
                            new Polyline(utmPoints),
                            meta,
                            new List<Point3f>() { utmPoints[0], utmPoints.Last() }));
                }
            }
            return prisarixWays;
        }
        /// <summary>
        /// Each relation's ways with an empty role are merged into continuous lines. Each merged
        /// line becomes one PrisarixWay that shares the relation's meta dictionary.
        /// </summary>
        public static List<PrisarixWay> ExtractTransitPrisarixWays(
            this OsmSharp.Streams.Complete.OsmCompleteStreamSource routesCompleteOsmSource,
            string utmZone)
        {
            var prisarixWays = new List<PrisarixWay>();
            var geoFactory = NetTopologySuite.NtsGeometryServices.Instance.CreateGeometryFactory();
            foreach (var r in routesCompleteOsmSource)
            {
                if (r.Type == OsmSharp.OsmGeoType.Relation)
                {
                    var id = r.Id;
                    // This is a two-step lookup, because the value of "type" names the tag that
                    // holds the mode. With type=route and route=bus, ptType is "route" and
                    // ptMainType is "bus".
                    var ptType = r.Tags.GetValue("type");
                    var ptMainType = r.Tags.GetValue(ptType);
                    var meta = new Dictionary<string, string>();
                    foreach (var tagSet in r.Tags)
                    {
                        meta[tagSet.Key] = tagSet.Value;
                    }
                    // These keys are written after the tag copy, so they override any tag of the
                    // same name.
                    meta[Key.OSM_ROUTE_ID] = id.ToString();
                    meta[Key.PRISARIX_TRANSIT_TYPE] = ptMainType;
                    meta[Key.TRANSIT_SPEED_FACTOR] = Key.TransitSpeedFactor(ptMainType);
                    var lineStrings = new List<NetTopologySuite.Geometries.LineString>();
                    var members = (r as OsmSharp.Complete.CompleteRelation).Members;
                    foreach (var member in members)
                    {
                        var geo = member.Member;
                        switch (geo.Type)
                        {
                            case OsmSharp.OsmGeoType.Way:

                                // Only members with an empty role form the track. Members with any
                                // non-empty role are left out.
                                if (member.Role == "")
                                {
                                    var coords = (geo as OsmSharp.Complete.CompleteWay).Nodes.Select(x => new NetTopologySuite.Geometries.Coordinate(x.Longitude.Value, x.Latitude.Value));
                                    if (coords.Count() == 1)
                                    {
                                        // This continue moves on to the next member of the
                                        // relation.
                                        continue;
                                    }
                                    var osmWayLineString = geoFactory.CreateLineString(coords.ToArray());
                                    lineStrings.Add(osmWayLineString);
                                }
                                break;
                        }
                    }
                    // When a route's member ways leave gaps or fork, LineMerger returns more than
                    // one line here.
                    var lineMerger = new NetTopologySuite.Operation.Linemerge.LineMerger();
                    lineMerger.Add(lineStrings);
                    var mergedLines = lineMerger.GetMergedLineStrings();
                    foreach (var line in mergedLines)
                    {
                        // Each coordinate is projected from longitude/latitude into the given UTM
                        // zone.
                        var utmPoints = line.Coordinates.Select(x => GeoProjector.LatLongToUTM(new Point3f(x), utmZone)).ToList();
                        // A merged line of two or more points is a route way.
                        if (utmPoints.Count > 1)
                            prisarixWays.Add(
                                new PrisarixWay(
                                    new Polyline(utmPoints),
                                    meta,
                                    new List<Point3f>() { utmPoints[0], utmPoints.Last() }));
                    }
                }
            }
            return prisarixWays;
        }
        /// <summary>
        /// Stops are handled one after another, and only the distance check against the ways runs
        /// in parallel. This is because InsertStop changes a way, and later stops must see its new
        /// vertices. The result lists the snapped points in stop order.
        /// </summary>
        public static List<Point3f> MatchStopsParallel(this List<PrisarixWay> PrisarixWays, List<Point3f> stops)
        {
            var routeRawStops = new List<Point3f>();
            // With no ways there is nothing to snap to, so no stop is matched.
            if (PrisarixWays.Count == 0) return routeRawStops;
            foreach (var stop in stops)
            {

                var stopOnWays = new Point3f[PrisarixWays.Count];
                var locationIndices = new int[PrisarixWays.Count];
                var distanceSquareArray = new float[PrisarixWays.Count];

                // Each iteration writes only slot i of the three arrays, so the threads need no
                // locking.
                Parallel.For(0, PrisarixWays.Count, i =>
                {
                    var stopOnWay = PrisarixWays[i].ClosestPoint(stop, out int locationIndex, out float distanceSq);
                    stopOnWays[i] = stopOnWay;
                    locationIndices[i] = locationIndex;
                    distanceSquareArray[i] = distanceSq;
                });

                // IndexOf returns the first match, so on equal distances the lower-indexed way
                // wins. For example, distances [9, 4, 4] give index 1.
                var minIndex = Array.IndexOf(distanceSquareArray, distanceSquareArray.Min());
                var locationIndex = locationIndices[minIndex];
                var stopOnWayNearest = stopOnWays[minIndex];
                PrisarixWays[minIndex].InsertStop(locationIndex, stopOnWayNearest);
                routeRawStops.Add(stopOnWayNearest);
            }

            return routeRawStops;
        }
        /// <summary>
        /// Scans all ways for each stop, and inserts and returns the stop only if its nearest way
        /// lies within Key.PUBLIC_TRANSIT_MATCH_STOP_TO_URBANOWAY_MAX_DISTANCE, so the result can
        /// be shorter than the input.
        /// </summary>
        public static List<Point3f> MatchStops(this List<PrisarixWay> PrisarixWays, IEnumerable<Point3f> stops)
        {
            var rawStops = new List<Point3f>();
            foreach (var stop in stops)
            {
                var closestWayIndex = -1;
                var locationIndex = -1;
                double closestDistanceSq = double.PositiveInfinity;
                var stopOnWayNearest = new Point3f();
                for (var i = 0; i < PrisarixWays.Count; ++i)
                {
                    var stopOnWay = PrisarixWays[i].ClosestPoint(stop, out int minLocationIndex, out float minDistanceSq);
                    // The strict comparison keeps the earlier way on ties. With no ways, the
                    // distance stays infinite, the check below fails and the stop is dropped, so
                    // the index -1 is never used.
                    if (minDistanceSq < closestDistanceSq)
                    {
                        closestDistanceSq = minDistanceSq;
                        closestWayIndex = i;
                        locationIndex = minLocationIndex;
                        stopOnWayNearest = stopOnWay;
                    }
                }

                // Squared distances are compared with the squared limit, which avoids a square
                // root. A limit of 50 compares against 2500.
                if (closestDistanceSq <= Math.Pow(Key.PUBLIC_TRANSIT_MATCH_STOP_TO_URBANOWAY_MAX_DISTANCE, 2))
                {
                    PrisarixWays[closestWayIndex].InsertStop(locationIndex, stopOnWayNearest);
                    rawStops.Add(stopOnWayNearest);
                }
            }

            return rawStops;
        }
        /// <summary>
        /// Each destination stop that PointCloud.FindNearby returns within tol of an origin stop
        /// becomes a two-point polyline from the origin to it. All links share route id "-1" and
        /// transit type "link", and both of a link's end points are its stops.
        /// </summary>
        public static IEnumerable<PrisarixWay> GenerateLinks(List<Point3f> originStops, List<Point3f> destStops, float tol = 200f)
        {
            var links = new List<Polyline>();
            var ptCloud = new PointCloud(destStops);
            for (int i = 0; i < originStops.Count; i++)
            {
                var pt = originStops[i];
                var mates = ptCloud.FindNearby(pt, tol);
                foreach (var mate in mates)
                {
                    var link = new Polyline(new List<Point3f> { pt, mate });
                    links.Add(link);
                }
            }

            // Select is lazy, so the PrisarixWays are built anew each time the result is
            // enumerated. As a result, the callers' Count() and AddRange create separate
            // instances.
            return links.Select((x, i) => new PrisarixWay(x, new Dictionary<string, string> {
                { Key.OSM_ROUTE_ID, "-1" },
                { Key.PRISARIX_TRANSIT_TYPE, "link" },
                { Key.TRANSIT_SPEED_FACTOR, Key.TransitSpeedFactor("link") }
            }, x.Points));
        }

        /// <summary>
        /// Builds the same links as GenerateLinks using nested parallel loops. ConcurrentBag
        /// accepts adds from many threads but keeps no origin order, so the links come back in no
        /// fixed order.
        /// </summary>
        public static IEnumerable<PrisarixWay> GenerateLinksParallel(List<Point3f> originStops, List<Point3f> destStops, float tol = 200f)
        {
            var links = new ConcurrentBag<Polyline>();
            var ptCloud = new PointCloud(destStops);
            var ptIndexTree = ptCloud.PointIndexTree;
            Parallel.ForEach(originStops, pt => {
                var nearbyPts = ptCloud.FindNearby(pt, tol);
                Parallel.ForEach(nearbyPts, nearbyPt =>
                {
                    var link = new Polyline(new List<Point3f> { pt, nearbyPt });
                    links.Add(link);
                });
            });

            return links.Select((x, i) => new PrisarixWay(x, new Dictionary<string, string> {
                { Key.OSM_ROUTE_ID, "-1" },
                { Key.PRISARIX_TRANSIT_TYPE, "link" },
                { Key.TRANSIT_SPEED_FACTOR, Key.TransitSpeedFactor("link") }
            }, x.Points));
        }
    }
}
