namespace Prisarix.Core
{
    /// <summary>
    /// A building or amenity that trips start from and end at: geometry, metadata and a point on
    /// the routing network.
    /// </summary>
    public interface Place : GeometricEntity, EntityWithMetadata, RoutableEntity
    {
    }

    public static class RoutableEntityExtensions
    {
        /// <summary>
        /// True when the entity has been snapped onto the routing network.
        /// </summary>
        public static bool IsConnected(this RoutableEntity entity) => entity.RouterPoint != null;
    }
}
