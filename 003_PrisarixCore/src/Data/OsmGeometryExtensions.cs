/*
 * Converts one complete OSM feature into zero or more geometries, each tagged with an OsmId entry.
 * A node with both coordinates becomes a single point, a way becomes one polyline built by
 * GetPoints, and a relation yields one geometry per member through ToSingleOsmGeometry. Features
 * without tags yield nothing, and the OsmId tag is written into the feature's own tag collection
 * before the geometry takes that collection.
 */
using System;
using System.Collections.Generic;
using OsmSharp;
using OsmSharp.Complete;
using OsmSharp.Tags;

namespace Prisarix.Core.Data
{
    public static partial class OsmGeometryExtensions
    {
        public static IEnumerable<OsmGeometry> ToOsmGeometry(this ICompleteOsmGeo feature)
        {
            if (feature.Tags == null)
                yield break;

            var converted = new OsmGeometry();
            switch (feature.Type)
            {
                case OsmGeoType.Node:
                    if (feature is Node node)
                    {
                        // A node lacking either coordinate is skipped, so the feature yields
                        // nothing.
                        if (!(node.Longitude is null || node.Latitude is null))
                        {
                            var pt = new Point3f(node);
                            converted.Points.Add(pt);
                            converted.Type = GeometryType.Point;
                            node.Tags.AddOrReplace("OsmId", node.Id.ToString());
                            // A node without an id gets 0.
                            converted.Id = node.Id ?? 0;
                            converted.Tags = node.Tags;
                            yield return converted;
                        }
                    }

                    break;

                case OsmGeoType.Way:
                    if (feature is OsmSharp.Complete.CompleteWay way)
                    {
                        var points = GetPoints(way);
                        way.Tags.AddOrReplace("OsmId", way.Id.ToString());

                        converted.Id = way.Id;
                        converted.Tags = way.Tags;
                        converted.Points = points;
                        converted.Type = GeometryType.Polyline;
                        yield return converted;
                    }

                    break;

                case OsmGeoType.Relation:
                    if (feature is CompleteRelation relation)
                    {
                        if (relation.Members == null)
                            yield break;

                        foreach (var member in relation.Members)
                        {
                            // Members may arrive untagged, so a collection is created before the
                            // relation's id and tags are written onto them.
                            if ((member.Member.Tags == null))
                                member.Member.Tags = new TagsCollection();
                            member.Member.Tags.AddOrReplace("OsmId", relation.Id.ToString());
                            // This runs after OsmId is set, so relation tags overwrite member tags
                            // with the same key, and each member's OsmId holds the relation's id
                            // rather than its own.
                            member.Member.Tags.AddOrReplace(relation.Tags);
                            yield return member.Member.ToSingleOsmGeometry();
                        }
                    }

                    break;
            }
        }
    }
}
