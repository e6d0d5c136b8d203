/*
 * Keeps the source elements that have any of the parsed tags, completes them and converts each one
 * to geometries. It then yields the geometries that still carry a matching tag and, when a type
 * filter is given, whose type is in that filter.
 */
using System.Collections.Generic;
using System.Linq;
using OsmSharp;
using OsmSharp.Streams;
using OsmSharp.Tags;

namespace Prisarix.Core.Data;

public static partial class OsmExtension
{
	public static IEnumerable<OsmGeometry> GetOsmGeometriesFromRows(string tags, IEnumerable<OsmGeo> source,
		IEnumerable<GeometryType> geometryType = null)
	{
		var tagsParsed = OsmTagExtension.ParseTagStrings(tags);
		var geometries = source.Where(osm => osm.Tags != null && osm.Tags.HasAnyTag(tagsParsed)).ToComplete();
		foreach (var element in geometries)
		{
			var ogs = element.ToOsmGeometry();
			if (ogs == null) continue;
			foreach (var osmGeometry in ogs)
			{
				if (osmGeometry == null) continue;

				if (!osmGeometry.Tags.HasAnyTag(tagsParsed)) continue;

				// A null filter passes every geometry, while an empty filter passes none.
				if (geometryType == null)
					yield return osmGeometry;
				else if (geometryType.Contains(osmGeometry.Type)) yield return osmGeometry;
			}
		}
	}
}
