/*
 * Holds a route as a UTM polyline with a tag dictionary and a list of stop points. A stop is
 * snapped in by finding the nearest spot with ClosestPoint and then passing it to InsertStop,
 * which adds the point both as a polyline vertex and to the stop list. ToOsmGeos turns the
 * finished way back into OSM nodes in latitude/longitude, followed by one way that lists their ids
 * in polyline order.
 */
using Point = NetTopologySuite.Geometries.Point;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    public partial class PrisarixWay
    {
        private Polyline _polyline;
        public Polyline Polyline { get { return _polyline; } }
        public Dictionary<string, string> Meta { get; set; }
        public List<Point3f> Stops { get { return _stops; } }
        /// <summary>
        /// Starts empty. A non-null constructor list replaces it by reference, and Stops returns
        /// that same list.
        /// </summary>
        private List<Point3f> _stops = new List<Point3f>();
        public PrisarixWay(Polyline polyline, Dictionary<string, string> meta = null, List<Point3f> stops = null)
        {
            this._polyline = polyline;
            this.Meta = meta;
            if (stops != null) this._stops = stops;
        }

        /// <summary>
        /// Callers pass the out index straight to InsertStop as the insert position for the
        /// returned point.
        /// </summary>
        public Point3f ClosestPoint(Point3f stop, out int minLocationIndex, out float minDistanceSq)
        {
            return this._polyline.ClosestPoint(stop, out minLocationIndex, out minDistanceSq);
        }

        public void InsertStop(int insertIndex, Point3f newStop)
        {
            // The stop becomes a polyline vertex so the way passes through it. The stop list is
            // only appended to, so it is not kept in polyline order.
            this._polyline.Insert(insertIndex, newStop);
            this._stops.Add(newStop);
        }

        /// <summary>
        /// Node and way ids come from PrisarixOsmStreamSource's static lookups. Every point and the
        /// polyline must already be registered there, or the dictionary access throws.
        /// </summary>
        public IEnumerable<OsmSharp.OsmGeo> ToOsmGeos(string utmZone, bool regenerateOsmWayId = true)
        {
            // As an iterator, this body runs only when the result is enumerated, so a missing
            // lookup key throws at that point. All nodes are yielded before the way that
            // references them.
            var nodeIds = new List<long>(this.Polyline.Count);
            for (int i = 0; i < this.Polyline.Points.Count; i++)
            {
                var point = this.Polyline.Points[i];
                var latLong = GeoProjector.UTMToLatLong((double)point.X, (double)point.Y, utmZone);

                var nodeId = PrisarixOsmStreamSource.ptDict[point];

                var node = new OsmSharp.Node
                {
                    Id = nodeId,
                    Latitude = latLong.Item1,
                    Longitude = latLong.Item2,
                    UserName = "prisarix"
                };

                nodeIds.Add(nodeId);

                yield return node;
            }

            // Every way starts tagged highway=primary. Meta entries are applied on top of it and
            // can replace it.
            var tagsCollection = new OsmSharp.Tags.TagsCollection(new OsmSharp.Tags.Tag[] { new OsmSharp.Tags.Tag() { Key = "highway", Value = "primary" } });
            if (this.Meta != null)
            {
                foreach (var kv in this.Meta)
                {
                    tagsCollection.AddOrReplace(kv.Key, kv.Value.ToString());
                }
            }

            long wayId;
            // With regeneration off, the id is read from the Key.OSM_WAY_ID tag, which
            // ExtractStreetPrisarixWays stores in Meta.
            if (!regenerateOsmWayId)
                wayId = Convert.ToInt64(tagsCollection[Key.OSM_WAY_ID]);
            else
                wayId = PrisarixOsmStreamSource.polyDict[this.Polyline];

            var way = new OsmSharp.Way()
            {
                Id = wayId, 
                Nodes = nodeIds.ToArray(), 
                Tags = tagsCollection,
            };
            yield return way;
        }
    }
}
