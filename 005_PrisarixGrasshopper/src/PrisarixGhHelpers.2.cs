using Rhino.Geometry;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Point3f = Prisarix.Core.Data.Point3f;

namespace Prisarix.Grasshopper;

/// <summary>
/// Helpers the components call on geometry carrying metadata and on block outlines.
/// </summary>
public static partial class PrisarixGhHelpers
{
    /// <summary>
    /// The metadata stored on the geometry under METADATA_GH (see EnsureMetadata).
    /// </summary>
    public static Metadata GetMetadata(this GeometryBase geo) => EnsureMetadata(geo);

    public static bool TryGetString(this GeometryBase geo, string key, out string value) => EnsureMetadata(geo).TryGetString(key, out value);

    /// <summary>
    /// The text under key in the geometry's metadata, or null.
    /// </summary>
    public static string GetString(this GeometryBase geo, string key) => geo.TryGetString(key, out var value) ? value : null;

    /// <summary>
    /// A longitude/latitude point in model space: projected to the UTM zone, then moved by M.
    /// </summary>
    public static Point3d GetTransformPoint(this Point3f lonLat, Transform M, string zone)
    {
        var pt = GeoProjector.LatLongToUTM(lonLat, zone).ToPoint3d();
        pt.Transform(M);
        return pt;
    }

    /// <summary>
    /// A flat mesh filling a closed block outline; an open outline gives an empty mesh.
    /// </summary>
    public static Mesh ToRhinoBlockMesh(PolylineCurve outline)
    {
        var mesh = new Mesh();
        foreach (var brep in Brep.CreatePlanarBreps(outline, 0.01))
            mesh.Append(Mesh.CreateFromBrep(brep, MeshingParameters.QualityRenderMesh));
        return mesh;
    }
}
