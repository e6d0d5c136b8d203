/*
 * Converts a completed OSM element into OsmGeometry values and yields nothing when the element has
 * no tags. A node with both coordinates becomes one point and a way becomes one polyline. A
 * relation yields one geometry per member through ToSingleOsmGeometry. Each case writes an id into
 * the element's own tags (Ukn.IdTag or Ukn.RelationIdTag), so the input objects are changed.
 */
using System.Collections.Generic;
using OsmSharp;
using OsmSharp.Complete;
using OsmSharp.Streams.Complete;
using OsmSharp.Tags;
using Prisarix.Core.Process;
using Ukn = NetTopologySuite.NTSXtension.Ukn;

namespace Prisarix.Core.Data;

public static partial class OsmGeometryExtensions
{
	public static IEnumerable<OsmGeometry> ToOsmGeometry(this ICompleteOsmGeo element)
	{
		if (element.Tags == null) yield break;


		var tagEntry = new OsmGeometry();
		switch (element.Type)
		{
			case OsmGeoType.Node:
			{
				// A node that lacks either coordinate yields nothing.
				if (element is Node node && node.Longitude != null && node.Latitude != null)
				{
					var p = new Point3f(node);
					tagEntry.Points.Add(p);
					tagEntry.Type = GeometryType.Point;
					node.Tags.AddOrReplace(Ukn.IdTag, node.Id.ToString());
					// A node with a null id gets 0 as its geometry id.
					tagEntry.Id = node.Id.GetValueOrDefault(0);
					tagEntry.Tags = node.Tags;
					yield return tagEntry;
				}

				break;
			}
			case OsmGeoType.Way:
			{
				if (element is CompleteWay way)
				{
					var points = way.GetPoints();
					way.Tags.AddOrReplace(Ukn.IdTag, way.Id.ToString());
					tagEntry.Id = way.Id;
					tagEntry.Tags = way.Tags;
					tagEntry.Points = points;
					tagEntry.Type = GeometryType.Polyline;
					yield return tagEntry;
				}

				break;
			}
			case OsmGeoType.Relation:
			{
				if (element is CompleteRelation relation && relation.Members != null)
				{
					var members = relation.Members;

					for (var i = 0; i < members.Length; i++)
					{
						var member = members[i];

						// A member with no tags gets an empty collection so that the relation id
						// and the relation's tags can be written onto it. Where a key is the same,
						// the relation's value replaces the member's value.
						if (member.Member.Tags == null)
							member.Member.Tags = new TagsCollection();
						member.Member.Tags.AddOrReplace(Ukn.RelationIdTag, relation.Id.ToString());
						member.Member.Tags.AddOrReplace(relation.Tags);

						yield return member.Member.ToSingleOsmGeometry();
					}
				}

				break;
			}
		}
	}
}
