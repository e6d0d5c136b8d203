/*
 * Converts a PrisarixWay back into plain OSM elements. Each polyline point is projected from UTM
 * to latitude and longitude and emitted as a node, and one way listing those node ids in point
 * order is emitted last. Node and way ids come from shared lookup tables on
 * PrisarixOsmStreamSource. Way tags combine a fixed marker with every Meta entry.
 */
using OsmSharp;
using OsmSharp.Tags;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Process;
namespace Prisarix.Core.Data
{
    public partial class PrisarixWay
    {
        /// <summary>
        /// UTM zone of the polyline's points, used by ToOsmGeoCollection.
        /// </summary>
        public string UtmZone { get; set; }
        /// <summary>
        /// When true, ToOsmGeoCollection keeps the way id held in Meta under Key.OSM_WAY_ID.
        /// </summary>
        public bool OsmId { get; set; }

        /// <summary>
        /// 迭代返回转换后的标准OSM元素序列
        /// </summary>
        /// <returns>
        /// 生成器，先逐个返回折线各点对应的Node，最后返回Way
        /// </returns>
        public IEnumerable<OsmSharp.OsmGeo> ToOsmGeoCollection()
        {
            var points = new List<long>(Polyline.Count);
            foreach (var p in Polyline.Points)
            {
                (var lat, var lon) = GeoProjector.UTMToLatLong(p.X, p.Y, UtmZone);
                // The id comes from the shared point table, so identical points map to the same
                // node id.
                var id = PrisarixOsmStreamSource.ptDict[p];
                var node = new OsmSharp.Node
                {
                    Latitude = lat,
                    Longitude = lon,
                    Id = id,
                    UserName="osm"
                };
                points.Add(id);
                yield return node;
            }

            var testTag = new TagsCollection(new Tag { Key = "testRoad", Value = "prisarix" });

            if (Meta != null)
            {
                foreach (var s in Meta)
                {
                    // Meta values are stored as their ToString text, and a Meta key equal to
                    // testRoad replaces the marker.
                    testTag.AddOrReplace(s.Key, s.Value.ToString());
                }

            }
            long wayId;
            if (OsmId)
            {
                // Convert.ToInt64 parses the tag text, so this branch needs Meta to have supplied
                // a numeric way id.
                wayId = Convert.ToInt64(testTag[Key.OSM_WAY_ID]);
            }
            else
            {
                wayId = PrisarixOsmStreamSource.polyDict[Polyline];
            }
            var way = new OsmSharp.Way
            {
                Id = wayId,
                Nodes = points.ToArray(),
                Tags = testTag
            };
            yield return way;
        }
    }
}
