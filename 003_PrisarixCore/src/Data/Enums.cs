/// <summary>
/// Depth categories below the ground surface.
/// </summary>
public enum DepthBelowGround
{
    Half, Two, Four
};

namespace Prisarix.Core.Data
{
    public enum GeometryType
    {
        Point,
        Polyline,
        Unset
    }
    // https://docs.ogc.org/is/18-005r5/18-005r5.html#classification-point-data-record-fields
    public enum LidarClassification
    {
        Never_Classified,
        Unassigned,
        Ground,
        Low_Vegetation,
        Medium_Vegetation,
        High_Vegetation,
        Building,
        Low_Point,
        /// <summary>
        /// Code 8 is skipped, so Water and the members after it take the values 9 onward.
        /// </summary>
        Water = 9,
        Rail,
        Road_Surface
    }

    /// <summary>
    /// Cast to int it is the mode index of Key.ApplyElevationBias: 0 pedestrian, 1 bike.
    /// </summary>
    public enum RoutingAccesibilityType
    {
        Walkability,
        Bikeability
    }
}
