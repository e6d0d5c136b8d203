/*
 * Represents one transit stop: a point, its metadata tags and its index in the network's stop
 * list. Only Pt, Meta and Id are serialized. The four router-point fields are not persisted and
 * are left unset after loading.
 */
#nullable disable warnings
using OsmSharp.Tags;
using ProtoBuf;
using System.Collections.Generic;

using Itinero;

namespace Prisarix.Core.Data
{
    [ProtoContract(SkipConstructor = true)]
    public class TransitStop
    {
        /// <summary>
        /// The point stores longitude in X and latitude in Y.
        /// </summary>
        [ProtoIgnore] public float Latitude => Pt.Y;

        [ProtoIgnore] public float Longitude => Pt.X;

        [ProtoMember(1)] public Point3f Pt;

        [ProtoMember(2)] public Dictionary<string, string> Meta;

        [ProtoMember(3)] public int Id;

        [ProtoIgnore]
        public RouterPoint TransitRouterPoint;
        [ProtoIgnore]
        public RouterPoint StreetRouterPoint;
        [ProtoIgnore]
        public PrisarixRouterPoint _TransitRouterPoint;
        [ProtoIgnore]
        public PrisarixRouterPoint _StreetRouterPoint;

        public TransitStop(Point3f pt, int id, Dictionary<string, string> meta)
        {
            Pt = pt;

            Id = id; //Index of this stop in the stop list

            Meta = meta;
        }



        /// <summary>
        /// Meta is wrapped as an OSM tag collection so the shared subway check in Key can read it.
        /// </summary>
        public bool IsSubwayStop() => Key.IsSubwayStop(new TagsCollection(Meta));
    }
}
