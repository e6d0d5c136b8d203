/*
 * Small capability interfaces that model entities combine: geometry with a geo id; a name, id and
 * metadata; and a point resolved onto the routing network.
 */
namespace Prisarix.Core
{
    public interface GeometricEntity
    {
        int GeoId { get; }
        Rhino.Geometry.GeometryBase Geometry { get; }
    }

    public interface EntityWithMetadata
    {
        string Name { get; }
        int Id { get; }
        Metadata Metadata { get; }
    }

    public interface RoutableEntity
    {
        Itinero.RouterPoint RouterPoint { get; }
    }
}
