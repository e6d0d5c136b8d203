using Rhino.Geometry;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Point3f = Prisarix.Core.Data.Point3f;
using Polyline = Rhino.Geometry.Polyline;
using Geometry = NetTopologySuite.Geometries.Geometry;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using LineString = NetTopologySuite.Geometries.LineString;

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

    /// <summary>
    /// The point as a GeoJSON geometry, X and Y as they are (longitude and latitude for a block).
    /// </summary>
    public static Geometry ToGeometry(this Point3f pt) => pt.ToPoint();

    /// <summary>
    /// The curve's vertices as a GeoJSON line string, coordinates as they are.
    /// </summary>
    public static Geometry ToGeometry(this PolylineCurve curve)
    {
        var pts = curve.ToPolyline();
        return new LineString(pts.Select(p => new Coordinate(p.X, p.Y)).ToArray());
    }

    /// <summary>
    /// A GeoJSON geometry's vertices as a polyline.
    /// </summary>
    public static Polyline ToPolyline(this Geometry geometry) => new Polyline(geometry.Coordinates.Select(c => new Point3d(c.X, c.Y, 0)));

    /// <summary>
    /// A longitude/latitude polyline back in model space: the UTM zone's metres moved by M.
    /// </summary>
    public static PolylineCurve ReverseOrientation(this Polyline lonLat, string utm, Transform M) =>
        new PolylineCurve(lonLat.Select(p => { var (x, y) = GeoProjector.LatLongToUTM(p.Y, p.X, utm); var pt = new Point3d(x, y, 0); pt.Transform(M); return pt; }));

    /// <summary>
    /// A block's features as metadata, under the keys Import Blocks writes.
    /// </summary>
    public static Metadata ToMeta(this UrbanFeatures uf)
    {
        var metadata = new Metadata();
        metadata[Key.BLOCK_RESIDENTIAL_POPULATION] = uf.TotalPopulation;
        metadata[Key.BLOCK_TOURIST_POPULATION] = uf.TouristPopulation;
        metadata[Key.BLOCK_AREALANDSQM] = uf.AreaLandSqm;
        metadata[Key.BLOCK_AREAPARKSQM] = uf.AreaLeisureParkSqm;
        metadata[Key.BLOCK_TOTAL_JOBS] = uf.TotalJobCount;
        metadata[Key.BLOCK_POI_SHOP] = uf.PoiCount_Shop;
        metadata[Key.BLOCK_POI_LEISURE] = uf.PoiCount_Leisure;
        metadata[Key.BLOCK_POI_FOOD] = uf.PoiCount_Food;
        metadata[Key.BLOCK_POI_SCHOOL] = uf.PoiCount_School;
        metadata[Key.BLOCK_POI_HOTEL] = uf.PoiCount_Hotel;
        metadata[Key.BLOCK_POI_PARKING] = uf.PoiCount_Parking;
        return metadata;
    }
}
