/*
 * Turns OsmSharp complete objects into OsmGeometry records and NetTopologySuite polygons.
 * ToOsmGeometry and ToSingleOsmGeometry turn a node into a one-point Point geometry and a way into
 * a Polyline geometry built by GetPoints. A relation is expanded into one result per member, after
 * the relation's id and tags are merged into that member. Both converters write an "id" tag into
 * the source object's own tag collection, so the input is changed. IsArea decides from tags alone
 * whether a shape is meant as an area, and ExtractPolygons reads a whole stream into polygons.
 */
using OsmSharp.Complete;
using OsmSharp.Tags;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Features;
using NetTopologySuite;
using NetTopologySuite.Operation.Linemerge;
using OsmSharp.Streams.Complete;
using OsmSharp;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Flat record of one OSM feature: Type stays Unset until a converter sets Point or Polyline,
    /// and Points starts as an empty list rather than null.
    /// </summary>
    public class OsmGeometry
    {
        /// <summary>
        /// Converters assign the source object's own tag collection here, not a copy, so later
        /// edits to either side are seen by both.
        /// </summary>
        public TagsCollectionBase Tags;
        public long Id ;
        public List<Point3f> Points = new List<Point3f>();
        public GeometryType Type = GeometryType.Unset;
        public OsmGeometry()
        {

        }
    }

    public static class OsmGeometryExtensions
    {
        /// <summary>
        /// Keeps way order but skips any node lacking longitude or latitude, so the list can be
        /// shorter than way.Nodes or empty.
        /// </summary>
        public static List<Point3f> GetPoints(this CompleteWay way)
        {
            List<Point3f> points = new List<Point3f>();
            foreach (var item in way.Nodes)
            {

                if (item.Longitude.HasValue && item.Latitude.HasValue)
                {
                    Point3f point = new Point3f(item);
                    points.Add(point);
                }

            }
            return points;
        }


        /// <summary>
        /// True when any listed key is present with a value IsFalse does not reject, or type is
        /// multipolygon or boundary; an explicit area tag then overrides both. Example:
        /// building=yes with area=no gives false, and a key not in the list with area=yes gives
        /// true. Null or empty tags give false.
        /// </summary>
        public static bool IsArea(this TagsCollectionBase tags)
        {
            if (tags == null || tags.Count == 0)
                return false;

            // The checks run in order and only the area tag can turn a true result back to false;
            // waterway=river or waterway=stream alone does not count.
            bool isArea = false;

            // Check for building or landuse tags
            if (tags.ContainsKey("building") && !tags.IsFalse("building")
                || tags.ContainsKey("building:part") && !tags.IsFalse("building:part")
                || tags.ContainsKey("building:parts") && !tags.IsFalse("building:parts")
                || tags.ContainsKey("landuse") && !tags.IsFalse("landuse")

                || tags.ContainsKey("amenity") && !tags.IsFalse("amenity")
                || tags.ContainsKey("harbour") && !tags.IsFalse("harbour")
                || tags.ContainsKey("historic") && !tags.IsFalse("historic")
                || tags.ContainsKey("leisure") && !tags.IsFalse("leisure")
                || tags.ContainsKey("man_made") && !tags.IsFalse("man_made")
                || tags.ContainsKey("military") && !tags.IsFalse("military")
                || tags.ContainsKey("natural") && !tags.IsFalse("natural")
                || tags.ContainsKey("office") && !tags.IsFalse("office")
                || tags.ContainsKey("place") && !tags.IsFalse("place")
                || tags.ContainsKey("power") && !tags.IsFalse("power")
                || tags.ContainsKey("public_transport") && !tags.IsFalse("public_transport")
                || tags.ContainsKey("shop") && !tags.IsFalse("shop")
                || tags.ContainsKey("sport") && !tags.IsFalse("sport")
                || tags.ContainsKey("tourism") && !tags.IsFalse("tourism")
                || tags.ContainsKey("waterway") && !tags.IsFalse("waterway") && !(tags.Contains("waterway", "river") || tags.Contains("waterway", "stream"))
                || tags.ContainsKey("wetland") && !tags.IsFalse("wetland")

                || tags.ContainsKey("water") && !tags.IsFalse("water")
                || tags.ContainsKey("aeroway") && !tags.IsFalse("aeroway")
                )
            {
                isArea = true;
            }

            // Check for type=multipolygon or type=boundary
            if (tags.TryGetValue("type", out string type))
            {
                if (type == "multipolygon" || type == "boundary")
                {
                    isArea = true;
                }
            }

            // Check for explicit area tags
            if (tags.IsTrue("area"))
            {
                isArea = true;
            }
            else if (tags.IsFalse("area"))
            {
                isArea = false;
            }

            return isArea;
        }



        /// <summary>
        /// Lazy: nothing runs, and no tag is written, until the sequence is enumerated. Yields
        /// nothing for null Tags or a node without coordinates, one item for a node or way, and one
        /// per member for a relation.
        /// </summary>
        public static IEnumerable<OsmGeometry> ToOsmGeometry(this ICompleteOsmGeo osmGeo)
        {
            if (osmGeo.Tags == null)
                yield break;
            OsmGeometry geometry = new OsmGeometry();

            switch (osmGeo.Type)
            {
                case OsmGeoType.Node:
                    if (osmGeo is Node node)
                    {
                        if (node.Longitude.HasValue && node.Latitude.HasValue)
                        {
                            Point3f point = new Point3f(node);
                            geometry.Points.Add(point);
                            geometry.Type = GeometryType.Point;
                            // The id is written into the node's own tags so it travels with Tags;
                            // an existing id tag is replaced. A missing Node.Id becomes 0 below.
                            node.Tags.AddOrReplace("id", node.Id.ToString());
                            geometry.Id = node.Id ?? 0;
                            geometry.Tags = node.Tags;
                            yield return geometry;
                        }
                    }
                    break;
                case OsmGeoType.Way:
                    if (osmGeo is CompleteWay way)
                    {
                        List<Point3f> points = way.GetPoints();
                        way.Tags.AddOrReplace("id", way.Id.ToString());
                        geometry.Id = way.Id;
                        geometry.Tags = way.Tags;
                        geometry.Points = points;
                        // Every way is reported as Polyline, closed or not, even when GetPoints
                        // returned fewer points or none.
                        geometry.Type = GeometryType.Polyline;
                        yield return geometry;
                    }
                    break;
                case OsmGeoType.Relation:
                    if (osmGeo is CompleteRelation rel)
                    {
                        if (rel.Members == null)
                            break;
                        foreach (var member in rel.Members)
                        {
                            // Giving tagless members an empty collection also keeps
                            // ToSingleOsmGeometry from returning null for them at its Tags check.
                            if(member.Member.Tags==null)
                                member.Member.Tags=new TagsCollection();
                            // rel_id is written first and the relation's tags after, so a relation
                            // tag with the same key replaces the member's value; the member's id
                            // tag is then rewritten by ToSingleOsmGeometry.
                            member.Member.Tags.AddOrReplace("rel_id", rel.Id.ToString());
                            member.Member.Tags.AddOrReplace(rel.Tags);
                            // Nested relations and coordinate-less nodes come back as null and are
                            // yielded as null, so callers must skip null items.
                            yield return member.Member.ToSingleOsmGeometry();
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Eager, one-result form of ToOsmGeometry for nodes and ways; returns null for null tags,
        /// a node without coordinates, or any other type such as a relation.
        /// </summary>
        public static OsmGeometry ToSingleOsmGeometry(this ICompleteOsmGeo osmGeo)
        {
            if (osmGeo.Tags == null)
                return null;
            OsmGeometry geometry = new OsmGeometry();
            switch (osmGeo.Type)
            {

                case OsmGeoType.Node:
                    if (osmGeo is Node node)
                    {
                        if (node.Longitude.HasValue && node.Latitude.HasValue)
                        {
                            Point3f point = new Point3f(node);
                            geometry.Points.Add(point);
                            geometry.Type = GeometryType.Point;
                            node.Tags.AddOrReplace("id", node.Id.ToString());
                            geometry.Id = node.Id ?? 0;
                            geometry.Tags = node.Tags;

                            return geometry;
                        }
                    }
                    break;
                case OsmGeoType.Way:
                    if (osmGeo is CompleteWay way)
                    {
                        List<Point3f> points = way.GetPoints();
                        way.Tags.AddOrReplace("id", way.Id.ToString());
                        geometry.Id = way.Id;
                        geometry.Tags = way.Tags;
                        geometry.Points = points;
                        geometry.Type = GeometryType.Polyline;

                        return geometry;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// One pass over the stream: ways tagged leisure=park are read as rings, and every
        /// relation, whatever its tags, adds the rings formed by merging its member ways. Tags are
        /// not carried over and member roles are not read, so inner rings come out as separate
        /// polygons, not holes.
        /// </summary>
        public static List<Polygon> ExtractPolygons(this OsmCompleteStreamSource completeOsmSource)
        {
            List<Polygon> polygons = new List<Polygon>();
            List<AttributesTable> attributesTables = new List<AttributesTable>();
            GeometryFactory geometryFactory = NtsGeometryServices.Instance.CreateGeometryFactory();


            foreach (var completeOsmGeo in completeOsmSource)
            {
                switch (completeOsmGeo.Type)
                {
                    case OsmGeoType.Way:
                        var way = completeOsmGeo as CompleteWay;
                        if (way.Tags != null && way.Tags.Contains("leisure", "park"))
                        {
                            // X is longitude and Y latitude. Select is lazy, so a node without
                            // coordinates throws inside the try below and the way is skipped.
                            var coordinates = way.Nodes.Select(x => new Coordinate(x.Longitude.Value, x.Latitude.Value));

                            try
                            {
                                // NTS throws unless the coordinates form a closed ring of at least
                                // four points; such a way is dropped and the loop moves to the
                                // next object.
                                polygons.Add(geometryFactory.CreatePolygon(coordinates.ToArray()));
                            }
                            catch
                            {
                                continue;
                            }
                        }

                        break;
                    case OsmGeoType.Relation:
                        var rel = completeOsmGeo as CompleteRelation;

                        var wayMembers = rel.Members;
                        var lineStrings = new List<LineString>();
                        foreach (var member in wayMembers)
                        {
                            var osmGeo = member.Member;

                            switch (osmGeo.Type)
                            {
                                case OsmGeoType.Way:
                                    var coordinates = (osmGeo as CompleteWay).Nodes.Select(x => new Coordinate(x.Longitude.Value, x.Latitude.Value));
                                    try
                                    {
                                        // A member way whose line NTS cannot build is skipped,
                                        // moving on to the next member; node and relation members
                                        // are ignored.
                                        lineStrings.Add(geometryFactory.CreateLineString(coordinates.ToArray()));
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                    break;
                                default:
                                    continue;
                            }

                        }

                        // Member ways are joined end to end, and every closed merged line becomes
                        // a polygon; a line that is not a ring is dropped.
                        var lineMerger = new LineMerger();
                        lineMerger.Add(lineStrings);

                        var mergedLineStrings = lineMerger.GetMergedLineStrings();

                        foreach (var mergedLineString in mergedLineStrings)
                        {
                            try
                            {
                                // Lines are joined only where end coordinates are equal, so any
                                // gap between member ways leaves an open line that fails here.
                                polygons.Add(geometryFactory.CreatePolygon(mergedLineString.Coordinates));

                            }
                            catch
                            {

                                continue;
                            }
                        }

                        break;
                }
            }
            return polygons;
        }




    }


}
