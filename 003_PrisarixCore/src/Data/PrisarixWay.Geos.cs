/*
 * Turns the way's polyline into OSM elements. Each point becomes a node whose latitude and
 * longitude are projected from UTM in the given zone, and a final way lists those node ids in
 * point order.
 */
using System;
using System.Collections.Generic;
using OsmSharp;
using OsmSharp.Tags;
using Prisarix.Core.Process;
using Way = OsmSharp.Way;

namespace Prisarix.Core.Data;

public partial class PrisarixWay
{
	/// <summary>
	/// Written as the user name of the nodes and as the key of the way's type tag by getGeos.
	/// </summary>
	public string universityCode { get; set; }

	public IEnumerable<OsmGeo> getGeos(int utmZone, bool isNew)
	{
		var nodePrisarixEquivs = new List<long>(Polyline.Count);
		foreach (var p2 in Polyline.Points)
		{
			var (lat, lon) = GeoProjector.UTMToLatLong(p2.X, p2.Y, utmZone + "N"); // northern hemisphere band
			// Every point must already be in ptDict, which supplies its node id.
			var id = PrisarixOsmStreamSource.ptDict[p2];
			Node geo = new Node
			{
				Latitude = lat,
				Longitude = lon,
				Id = id,
				UserName = universityCode
			};
			nodePrisarixEquivs.Add(id);
			yield return geo;
		}

		var tags = new TagsCollection(new[]
		{
			new Tag
			{
				Key = universityCode,
				Value = Polyline.GetType().ToString()
			}
		});

		// Meta entries are added after the type tag, so an entry with the universityCode key
		// replaces that tag.
		if (Meta != null)
			foreach (var entry in Meta) tags.AddOrReplace(entry.Key, entry.Value.ToString());

		// When isNew is false, the way id is read from the OSM_WAY_ID entry that was copied from
		// Meta just above.
		var id2 = isNew ? PrisarixOsmStreamSource.polyDict[Polyline] : Convert.ToInt64(tags[Key.OSM_WAY_ID]);

		var geo2 = new Way
		{
			Id = id2,
			Nodes = nodePrisarixEquivs.ToArray(),
			Tags = tags
		};
		yield return geo2;
	}
}
