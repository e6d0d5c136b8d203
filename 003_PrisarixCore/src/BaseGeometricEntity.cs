/*
 * Base for entities built around a Rhino geometry. Metadata is either read from the geometry's
 * user dictionary or passed in. A hash of the geometry becomes GeoId, and Id and Name fall back to
 * that hash when the metadata lacks them. Equality and GetHashCode both rest on GeoId alone, so
 * two entities over geometry with the same hash compare equal even when they are different
 * objects.
 */
using Rhino.Geometry;
using System.Xml.Serialization;

namespace Prisarix.Core
{
    public abstract class BaseGeometricEntity : EntityWithMetadata, GeometricEntity
    {
        public string Name { get; protected set; }
        public int Id { get; protected set; }
        public int GeoId { get; private set; }

        public GeometryBase Geometry { get; private set; }

        [XmlIgnore]
        public Metadata Metadata { get; private set; }

        protected BaseGeometricEntity() { }

        protected BaseGeometricEntity(GeometryBase geometry)
        {
            Geometry = geometry;

            // Without a metadata entry an empty Metadata is created, so Metadata is never null
            // after this constructor.
            if (geometry.UserDictionary.TryGetDictionary(Key.METADATA, out var dictionary))
            {
                Metadata = new Metadata(dictionary);
            }
            else
            {
                Metadata = new Metadata();
            }

            GeoId = Hash.GetHashCode(geometry);
            // A stored id is truncated to int. Without one, Id equals GeoId and Name becomes its
            // decimal text.
            Id = (int)Metadata.GetNumber(Key.ID, GeoId);
            Name = Metadata.GetString(Key.NAME, Id.ToString());
        }

        public BaseGeometricEntity(GeometryBase geometry, Metadata metadata)
        {
            Geometry = geometry;
            Metadata = metadata;
            GeoId = Hash.GetHashCode(geometry);

            Id = (int)Metadata.GetNumber(Key.ID, GeoId);
            Name = Metadata.GetString(Key.NAME, Id.ToString());
        }

        public override int GetHashCode()
        {
            return GeoId;
        }

        public override bool Equals(object obj)
        {
            if (obj is GeometricEntity entity)
            {
                // fast comparisson by hash
                return GeoId == entity.GeoId;
            } else
            {
                if (obj is GeometryBase g)
                {
                    return GeoId == Hash.GetHashCode(g);
                } else
                {
                    // slow comparrison with reference
                    return base.Equals(obj);
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
