/*
 * Converts geographic data between longitude/latitude, UTM metres and the local Rhino model frame,
 * and builds Grasshopper-ready geometry from it. Most import paths follow one route: OSM or
 * feature data is projected to UTM with GeoProjector, optionally given Z from an elevation grid,
 * and wrapped as PolylineCurve or Point with a Metadata dictionary stored under Key.METADATA_GH.
 * That geometry is then moved into the local frame with the matrix from GetUtmVector. GetUtmVector
 * is the shared hub: its forward matrix maps UTM to local coordinates, and its inverse maps local
 * coordinates back for export to NetTopologySuite geometry, elevation queries and lat/lon
 * polylines. The remaining helpers clip to the project rectangle, split streets, mesh footprints
 * and terrain grids, close meshes into solids, and turn Itinero routing and transit data into
 * curves with parallel metadata lists.
 */
using Eto.Forms;
using Itinero;
using Itinero.Attributes;
using Itinero.Data;
using Itinero.Data.Network;
using Itinero.LocalGeo;
using Microsoft.VisualBasic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;
using Newtonsoft.Json.Linq;
using OsmSharp.Streams;
using OsmSharp.Tags;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using SRTM;
using System.Globalization;
using System.Text.RegularExpressions;
using Eto.Drawing;
using Color = System.Drawing.Color;
using Point = Rhino.Geometry.Point;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Collections;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Intersection = Rhino.Geometry.Intersect.Intersection;
using Polyline = Rhino.Geometry.Polyline;
using Point3f = Prisarix.Core.Data.Point3f;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using PrisarixLocation = Prisarix.Core.Data.Location;
using GH_Types = Grasshopper.Kernel.Types;

namespace Prisarix.Grasshopper;
public static partial class PrisarixGhHelpers
{
    /// <summary>
    /// Sorts the values and yields one only when it is more than tol away from the last value
    /// yielded, so each cluster collapses to its smallest member. With tol 0.001, {1.0, 1.0004,
    /// 1.002} yields 1.0 and 1.002. The comparison is against the last kept value, not the last one
    /// seen, so 0, 0.0008, 0.0016 yields 0 and 0.0016.
    /// </summary>
    static IEnumerable<double> DistinctByTol(this IEnumerable<double> values, double tol)
    {
        var sorted = values.OrderBy(v => v).ToList();
        double? last = null;
        foreach (var v in sorted)
        {
            if (last is null || Math.Abs(v - last.Value) > tol)
            {
                yield return v;
                last = v;
            }
        }
    }
    /// <summary>
    /// Builds the project rectangle in UTM from the settings' lat/lon bounds and moves it into the
    /// local frame. It then keeps points that fall in its bounding box, and polyline-shaped curves
    /// clipped against it. Curves that cannot be read as a polyline, and all other geometry types,
    /// are dropped. A tol of zero or less falls back to the model tolerance, or to 1e-3 when there
    /// is no active document.
    /// </summary>
    public static List<GeometryBase> ClipGeometriesToBoundary(PrisarixProjectSetting projectSetting, IEnumerable<GeometryBase> geometries, double tol = -1)
    {
        // Only the zone string and the forward UTM-to-local matrix are used here.
        var (utm, transformToUTM, transformToOrigin) = PrisarixGhHelpers.GetUtmVector(projectSetting.CoordinateReference);
        var bottomLeft = GeoProjector.LatLongToUTM(projectSetting.Bottom, projectSetting.Left, utm);
        var topRight = GeoProjector.LatLongToUTM(projectSetting.Top, projectSetting.Right, utm);

        // Five corners with the last repeating the first give a closed rectangle that is
        // axis-aligned in UTM.
        var boundary = new PolylineCurve(new[]
        {
            new Point3d(bottomLeft.dx, bottomLeft.dy, 0),
            new Point3d(topRight.dx,   bottomLeft.dy, 0),
            new Point3d(topRight.dx,   topRight.dy,   0),
            new Point3d(bottomLeft.dx, topRight.dy,   0),
            new Point3d(bottomLeft.dx, bottomLeft.dy, 0)
        });
        boundary.MakeClosed(RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-3);
        // After this the rectangle is in the same local frame as the input geometry. The rotation
        // inside the matrix can leave it no longer aligned with world X and Y.
        boundary.Transform(transformToUTM);

        if (boundary is null) throw new ArgumentNullException(nameof(boundary));

        if (tol <= 0) tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-3;

        if (!boundary.IsClosed)
            boundary.MakeClosed(tol);

        if (!boundary.IsPlanar(tol))
            throw new ArgumentException("Boundary must be planar on Z=0.");

        var kept = new List<GeometryBase>();
        var keptCurvesForOverlapTest = new List<PolylineCurve>();

        // Projecting onto world XY lets curves that carry terrain Z be tested against the flat
        // boundary. The unprojected pl keeps its Z and is the curve that gets split and kept.
        var planXY = Transform.PlanarProjection(Plane.WorldXY);
        // The bounding box is used only for the point test below, so points are judged against the
        // box around the boundary rather than the boundary curve itself.
        var bbox = boundary.GetBoundingBox(true);

        foreach (var g in geometries)
        {
            if (g is null || !g.IsValid)
                continue;

            // ---- Points
            if (g is Rhino.Geometry.Point pt)
            {
                // Only X and Y are compared; the point's Z plays no part.
                var p = pt.Location;
                if (p.X >= bbox.Min.X && p.X <= bbox.Max.X &&
                    p.Y >= bbox.Min.Y && p.Y <= bbox.Max.Y)
                {
                    kept.Add(pt);
                }
                continue;
            }

            // ---- Curves (convert to PolylineCurve)
            PolylineCurve pl = null;

            if (g is Curve c)
            {
                if (c is PolylineCurve p0)
                {
                    // A duplicate is split and stored, so the caller's curve is never modified.
                    pl = (PolylineCurve)p0.DuplicateCurve();
                }
                else if (c.TryGetPolyline(out var plMesh))
                {
                    // TryGetPolyline succeeds only for curves whose shape is exactly a polyline.
                    // Arcs and free-form curves leave pl null and are skipped below.
                    pl = new PolylineCurve(plMesh);
                }
            }

            if (pl is null || pl.PointCount < 2)
                continue;

            // The projected copy keeps pl's domain and vertex parameters, so ParameterB values
            // found on it can be used directly to split pl.
            var plCopy = pl.DuplicateCurve();
            plCopy.Transform(planXY);

            var ix = Intersection.CurveCurve(boundary, plCopy, tol, tol);
            var cuts = new List<double>();

            // A crossing contributes one parameter. An overlap contributes both ends of its span,
            // so the shared stretch becomes a segment of its own.
            foreach (IntersectionEvent ev in ix)
            {
                if (ev.IsPoint)
                    cuts.Add(ev.ParameterB);
                else if (ev.IsOverlap)
                {
                    cuts.Add(ev.OverlapB.T0);
                    cuts.Add(ev.OverlapB.T1);
                }
            }

            var dom = pl.Domain;
            // Cuts within tol of either end are discarded because splitting there would leave a
            // near-zero piece, and the rest are de-duplicated. With domain [0,4] and tol 0.001,
            // cuts {0.0005, 1.5, 1.5004, 3} become {1.5, 3}, splitting pl into three pieces.
            var interior = DistinctByTol(
                cuts.Where(t => t > dom.T0 + tol && t < dom.T1 - tol),
                tol
            ).OrderBy(t => t).ToArray();

            // Split returning null is treated like having no cuts, so the whole curve goes through
            // the all-inside test.
            var segments = (interior.Length > 0)
                ? pl.Split(interior)
                : Array.Empty<Curve>();

            // ---- No intersections? Keep if all samples are inside
            if (segments is null || segments.Length == 0)
            {
                // Samples sit at the centres of n equal parameter intervals, with n at least 3 and
                // one more than the span count. For a four-span polyline n is 5, giving samples at
                // 0.1, 0.3, 0.5, 0.7 and 0.9 of the domain. Coincident counts as inside, and every
                // sample must pass or the whole curve is dropped.
                int n = Math.Max(3, plCopy.SpanCount + 1);
                int insideCount = 0;

                for (int i = 0; i < n; i++)
                {
                    double t = plCopy.Domain.ParameterAt((i + 0.5) / n);
                    var p = plCopy.PointAt(t);
                    var cont = boundary.Contains(p, Plane.WorldXY, tol);
                    if (cont == PointContainment.Inside || cont == PointContainment.Coincident)
                        insideCount++;
                }

                if (insideCount == n)
                {
                    keptCurvesForOverlapTest.Add(pl);
                    kept.Add(pl);
                }
                continue;
            }

            // ---- Has intersections: clip by midpoint test
            foreach (var seg in segments)
            {
                // Splitting a PolylineCurve yields PolylineCurve pieces; any other piece type is
                // skipped.
                var plSeg = seg as PolylineCurve;
                if (plSeg is null)
                    continue;

                var segCopy = (PolylineCurve)plSeg.DuplicateCurve();
                segCopy.Transform(planXY);

                // Between two consecutive cuts a piece lies entirely on one side of the boundary,
                // so one test at the middle of its parameter domain decides the whole piece.
                double tm = 0.5 * (segCopy.Domain.T0 + segCopy.Domain.T1);
                var mid = segCopy.PointAt(tm);

                var cont = boundary.Contains(mid, Plane.WorldXY, tol);
                if (cont == PointContainment.Inside || cont == PointContainment.Coincident)
                {
                    keptCurvesForOverlapTest.Add(plSeg);
                    kept.Add(plSeg);
                }
            }
        }

        return kept;
    }
    /// <summary>
    /// Splits each street at every crossing with every other street and pairs each piece with
    /// Metadata built from its source's entry. All pairs are tested, so the cost grows with the
    /// square of the street count. metadata must be index-aligned with rawStreets and at least as
    /// long.
    /// </summary>
    public static IEnumerable<(Curve, Metadata)> CleanStreetCurves(
        List<Curve> rawStreets,
        List<Metadata> metadata,
        double tolerance)
    {
        // First, calculate intersection points for each curve
            var intersectionParams = new List<List<double>>();
            // Each street gets its own parameter list first, so the pair loop below can append to
            // index i or j in any order.
            for (int i = 0; i < rawStreets.Count; i++)
            {
                intersectionParams.Add(new List<double>());
            }

            for (int i = 0; i < rawStreets.Count; i++)
            {
                // Starting j at i + 1 tests each unordered pair once. Each hit is recorded on both
                // curves, using ParameterA for curve i and ParameterB for curve j.
                for (int j = i + 1; j < rawStreets.Count; j++)
                {
                    var intersections = Intersection.CurveCurve(rawStreets[i], rawStreets[j], tolerance, tolerance);

                    // Store the parameter values of intersection points
                    foreach (var intersection in intersections)
                    {
                        intersectionParams[i].Add(intersection.ParameterA);
                        intersectionParams[j].Add(intersection.ParameterB);
                    }
                }
            }

            // Split the curves at intersection points and output the segments
            var result = new List<(Curve, Metadata)>();

            for (int i = 0; i < rawStreets.Count; i++)
            {
                var curve = rawStreets[i];
                var parameters = intersectionParams[i];

                // Split the curve at intersection parameters
                var splitCurves = curve.Split(parameters);

                // Add the split curves to the result
                result.AddRange(splitCurves.Select(c => (c, new Metadata(metadata[i]))));
            }

            return result;
    }

    /// <summary>
    /// Meshes a closed planar outline. If the first attempt fails, short segments are collapsed at
    /// model tolerance and meshing is tried once more; this edits the passed polyline in place and
    /// needs an active document. The method returns null when no valid mesh with faces and vertices
    /// results.
    /// </summary>
    public static Mesh CreateMeshFromClosedPolyline(Polyline polyline)
    {
        Mesh mesh = Mesh.CreateFromClosedPolyline(polyline);
        if (mesh == null)
        {
            polyline.CollapseShortSegments(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            mesh = Mesh.CreateFromClosedPolyline(polyline);
        }
        if (mesh == null || !mesh.IsValid || mesh.Faces.Count == 0 || mesh.Vertices.Count == 0) return null;
        if (mesh.Normals.Count < 1) mesh.Normals.ComputeNormals();

        // Only the first vertex normal is checked. An upward-facing result is flipped so the mesh
        // faces −Z, which assumes a flat footprint whose normals all agree.
        if (mesh.Normals[0].Z > 0)
        {
            mesh.Flip(true, true, true);
        }
        return mesh;
    }

    /// <summary>
    /// Maps each vertex Z linearly onto [0,1], running from the bounding-box minimum plus
    /// depthMeters up to the maximum, clamps it, and colours the vertex through the ramp. With Z
    /// from −100 to 50 and depth 100, zMin is 0: a vertex at 25 gets t = 0.5, and one at −100 is
    /// clamped to 0. On a solid extruded down by the same depth, the colour range therefore spans
    /// only the original surface.
    /// </summary>
    public static void ApplyMeshColor(this Mesh mesh, double depthMeters, Func<double, Color> ramp = null)
    {
        // default ramp
        if (ramp == null) ramp = ElevationExtensions.SampleDefaultRamp;

        var bbox = mesh.GetBoundingBox(true);
        double zMin = bbox.Min.Z + depthMeters;
        double zMax = bbox.Max.Z;

        // guard to avoid divide-by-zero
        if (zMax - zMin < 1e-9)
            zMax = zMin + 1e-9;

        // Clearing first keeps exactly one colour per vertex, added in vertex-index order.
        mesh.VertexColors.Clear();

        for (int i = 0; i < mesh.Vertices.Count; i++)
        {
            double z = mesh.Vertices[i].Z;
            double t = (z - zMin) / (zMax - zMin); // 0 at min, 1 at max
            t = Math.Max(0.0, Math.Min(1.0, t));

            mesh.VertexColors.Add(ramp(t));
        }

        mesh.Normals.ComputeNormals();
        mesh.Compact();
    }

    /// <summary>
    /// Clears every entry in the geometry's user dictionary, not only the metadata key, and then
    /// stores meta under Key.METADATA_GH. A null geometry or null meta leaves the geometry
    /// untouched.
    /// </summary>
    public static void AttachMetadata(GeometryBase geo, Metadata meta)
    {
        if (geo == null || meta == null) return;

        geo.UserDictionary.Clear();
        geo.UserDictionary.Set(Key.METADATA_GH, meta);
    }

    /// <summary>
    /// If src carries no metadata, dst still has its dictionary cleared and receives an empty
    /// Metadata.
    /// </summary>
    public static void CopyMetadata(GeometryBase src, GeometryBase dst)
    {
        if (src == null || dst == null) return;

        var meta = EnsureMetadata(src); // returns existing or empty Metadata
        AttachMetadata(dst, meta);
    }

    /// <summary>
    /// A null geometry, or a stored entry that is an ArchivableDictionary but not a Metadata,
    /// yields a fresh empty Metadata. An entry of some other type makes the cast throw.
    /// </summary>
    public static Metadata EnsureMetadata(GeometryBase geo)
    {
        if (geo == null)
            return new Metadata();

        var existing = (ArchivableDictionary)geo.UserDictionary[Key.METADATA_GH];
        return existing as Metadata ?? new Metadata();
    }

    /// <summary>
    /// Produces one feature per block, with a single ring whose points are read as X = longitude
    /// and Y = latitude, and fills its metadata with population, area, job, POI, cluster and
    /// climate figures. JobCounts must hold at least seven entries, indices 0 to 6. Climate series
    /// are rounded to three decimals and comma-joined, so [12.34567, 13.0] becomes "12,346"-free
    /// text "12.346,13".
    /// </summary>
    public static List<SimpleFeatureLL> BlocksToGeoFeatures(IEnumerable<PrisarixLocation> blocks)
    {
        var res = new List<SimpleFeatureLL>();

        foreach (var block in blocks)
        {
            var feature = new SimpleFeatureLL();

            // Convert block polygon to a ring of (lon, lat) doubles
            var ring = new List<(double lon, double lat)>();
            foreach (var p in block.Polygon.Points)
                ring.Add(((double)p.X, (double)p.Y)); // p.X = lon, p.Y = lat

            feature.Rings.Add(ring);

            // Metadata
            var metadata = new Metadata();
            metadata[Key.BLOCK_ID] = block.ID;
            metadata[Key.BLOCK_RESIDENTIAL_POPULATION] = block.UrbanFeatures.TotalPopulation;
            metadata[Key.BLOCK_TOURIST_POPULATION] = block.UrbanFeatures.TouristPopulation;
            metadata[Key.BLOCK_AREALANDSQM] = block.UrbanFeatures.AreaLandSqm;
            metadata[Key.BLOCK_AREAPARKSQM] = block.UrbanFeatures.AreaLeisureParkSqm;
            metadata[Key.BLOCK_TOTAL_JOBS] = block.UrbanFeatures.TotalJobCount;
            metadata[Key.BLOCK_JOB_SHOP] = block.UrbanFeatures.JobCounts[0];
            metadata[Key.BLOCK_JOB_LEISURE] = block.UrbanFeatures.JobCounts[1];
            metadata[Key.BLOCK_JOB_FOOD] = block.UrbanFeatures.JobCounts[2];
            metadata[Key.BLOCK_JOB_ADMIN] = block.UrbanFeatures.JobCounts[3];
            metadata[Key.BLOCK_JOB_MANUFACTURE] = block.UrbanFeatures.JobCounts[4];
            metadata[Key.BLOCK_JOB_PROFESSIONAL] = block.UrbanFeatures.JobCounts[5];
            metadata[Key.BLOCK_JOB_SCHOOL] = block.UrbanFeatures.JobCounts[6];
            metadata[Key.BLOCK_POI_SHOP] = block.UrbanFeatures.PoiCount_Shop;
            metadata[Key.BLOCK_POI_LEISURE] = block.UrbanFeatures.PoiCount_Leisure;
            metadata[Key.BLOCK_POI_FOOD] = block.UrbanFeatures.PoiCount_Food;
            metadata[Key.BLOCK_POI_SCHOOL] = block.UrbanFeatures.PoiCount_School;
            metadata[Key.BLOCK_POI_HOTEL] = block.UrbanFeatures.PoiCount_Hotel;
            metadata[Key.BLOCK_POI_PARKING] = block.UrbanFeatures.PoiCount_Parking;
            metadata["block_total_poi"] = block.UrbanFeatures.TotalPoiCount;


            // Invariant culture keeps '.' as the decimal point, which leaves ',' free to act as
            // the list separator whatever the machine's locale.
            metadata[Key.BLOCK_CLUSTER_PERCENT] = string.Join(",", block.UrbanFeatures.ClusterDistribution.Select(x => x.ToString(CultureInfo.InvariantCulture)));


            // pack climate curves as comma strings
            metadata[Key.BLOCK_CLIMATE_TEMPERATURE] = string.Join(",", block.Temperature.Select(x => Math.Round(x, 3).ToString(CultureInfo.InvariantCulture)));
            metadata[Key.BLOCK_CLIMATE_HUMIDITY] = string.Join(",", block.RelativeHumidity.Select(x => Math.Round(x, 3).ToString(CultureInfo.InvariantCulture)));
            metadata[Key.BLOCK_CLIMATE_WINDSPEED] = string.Join(",", block.WindSpeed.Select(x => Math.Round(x, 3).ToString(CultureInfo.InvariantCulture)));
            metadata[Key.BLOCK_CLIMATE_GHI] = string.Join(",", block.GHI.Select(x => Math.Round(x, 3).ToString(CultureInfo.InvariantCulture)));
            metadata[Key.BLOCK_CLIMATE_DHI] = string.Join(",", block.DHI.Select(x => Math.Round(x, 3).ToString(CultureInfo.InvariantCulture)));
            metadata[Key.BLOCK_CLIMATE_DNI] = string.Join(",", block.DNI.Select(x => Math.Round(x, 3).ToString(CultureInfo.InvariantCulture)));

            // Keep SimpleFeatureLL.Meta type as <string, string>
            foreach (var kvp in metadata)
                feature.Meta[kvp.Key] = kvp.Value.ToString();

            res.Add(feature);
        }

        return res;
    }

    /// <summary>
    /// Only ring coordinates are scanned; a feature's Points list is ignored. Item1 is longitude
    /// and Item2 is latitude. A null input, or one with no ring coordinates, returns NaN in all
    /// four slots.
    /// </summary>
    public static (double minLat, double maxLat, double minLon, double maxLon)
    ComputeLatLonBoundsFromGeoFeatures(IEnumerable<SimpleFeatureLL> features)
    {
        if (features == null)
            return (double.NaN, double.NaN, double.NaN, double.NaN);

        // All rings (polygons, polylines)
        var lons = features
            .SelectMany(f => f.Rings)
            .SelectMany(r => r.Select(p => p.Item1))
            .ToList();

        var lats = features
            .SelectMany(f => f.Rings)
            .SelectMany(r => r.Select(p => p.Item2))
            .ToList();

        if (lons.Count == 0 || lats.Count == 0)
            return (double.NaN, double.NaN, double.NaN, double.NaN);

        double minLon = lons.Min();
        double maxLon = lons.Max();
        double minLat = lats.Min();
        double maxLat = lats.Max();

        // The order returned is minLat, maxLat, minLon, maxLon, matching the declared
        // tuple names.
        return (minLat, maxLat, minLon, maxLon);
    }
    /// <summary>
    /// Projects every ring vertex and point from (lon, lat) to UTM, optionally takes Z from the
    /// elevation grid, and builds one PolylineCurve per ring and one Point per point. Each result
    /// gets Metadata built from its feature's Meta, and the whole set is moved into the local frame
    /// at the end. The grid is sampled at raw UTM XY, so it must be in UTM coordinates, not local
    /// ones.
    /// </summary>
    public static List<GeometryBase> ImportGeometriesFromFeatures(
    PrisarixProjectSetting projectSetting,
    bool terrain,
    IEnumerable<SimpleFeatureLL> featuresIn,
    ElevationGrid precomputedGrid = null,
    int xcount = 300,
    int ycount = 300,
    double padMeters = 200.0,
    bool ensureClosed = true)
    {
        // ---- null-safe to List<SimpleFeatureLL>
        List<SimpleFeatureLL> features = featuresIn?.ToList() ?? [];
        var results = new List<GeometryBase>();
        if (features.Count == 0) return results;

        // ---- coordinate setup
        var wp = projectSetting.CoordinateReference;
        var (utm, transformToUTM, transformToOrigin) = PrisarixGhHelpers.GetUtmVector(wp);

        // ---- compute lat/lon bbox from rings
        double minLat = double.PositiveInfinity, maxLat = double.NegativeInfinity;
        double minLon = double.PositiveInfinity, maxLon = double.NegativeInfinity;

        foreach (var f in features)
        {
            foreach (var ring in f.Rings)
            {
                foreach (var (lon, lat) in ring)
                {
                    if (lat < minLat) minLat = lat;
                    if (lat > maxLat) maxLat = lat;
                    if (lon < minLon) minLon = lon;
                    if (lon > maxLon) maxLon = lon;
                }
            }

            foreach (var (lon, lat) in f.Points)
            {
                if (lat < minLat) minLat = lat;
                if (lat > maxLat) maxLat = lat;
                if (lon < minLon) minLon = lon;
                if (lon > maxLon) maxLon = lon;
            }
        }

        // ---- DEM grid
        ElevationGrid grid = precomputedGrid;

        // ---- ring closure
        void maybeCloseRing(List<Point3d> pts)
        {
            if (!ensureClosed) return;
            if (pts.Count <= 2) return;
            if (!pts[0].Equals(pts[pts.Count - 1])) pts.Add(pts[0]);
        }

        // =========================
        // Build outputs per feature
        // =========================
        foreach (var f in features)
        {
            // ---- Polygons / lines
            if (f.Rings != null)
            {
                foreach (var ring in f.Rings)
                {
                    // A null ring, or one with fewer than two vertices, cannot form a curve and is
                    // skipped.
                    if (ring == null || ring.Count < 2) continue;

                    var pts = new List<Point3d>(ring.Count + 1);

                    foreach (var (lon, lat) in ring)
                    {
                        // Rings store (lon, lat) but LatLongToUTM takes latitude first, hence the
                        // swapped arguments.
                        var res = GeoProjector.LatLongToUTM(lat, lon, utm);
                        var pt = new Point3d(res.dx, res.dy, 0.0);

                        if (terrain && grid != null)
                        {
                            double z = ElevationExtensions.SampleGridBilinear(grid, pt.X, pt.Y);
                            // A non-finite sample, such as one outside the grid or over missing
                            // data, leaves Z at 0.
                            if (double.IsFinite(z)) pt.Z = z;
                        }

                        pts.Add(pt);
                    }

                    maybeCloseRing(pts);

                    var pl = new PolylineCurve(new Polyline(pts));
                    // Invalid polylines are dropped together with their metadata, without any
                    // error.
                    if (!pl.IsValid)
                    {
                        continue;
                    }

                    pl.UserDictionary.Set(Key.METADATA_GH, new Metadata(f.Meta));
                    results.Add(pl);
                }
            }

            // ---- Points
            foreach (var (lon, lat) in f.Points)
            {
                var res = GeoProjector.LatLongToUTM(lat, lon, utm);
                var pt = new Point3d(res.dx, res.dy, 0.0);

                if (terrain && grid != null)
                {
                    double z = ElevationExtensions.SampleGridBilinear(grid, pt.X, pt.Y);
                    if (double.IsFinite(z)) pt.Z = z;
                }

                var p = new Point(pt);
                p.UserDictionary.Set(Key.METADATA_GH, new Metadata(f.Meta));
                results.Add(p);
            }
        }

        // ---- transform once at end
        foreach (var g in results)
        {
            // The matrix translates in XY and rotates about Z, so the grid-derived Z values pass
            // through unchanged.
            g.Transform(transformToUTM);
        }

        return results;
    }

    public static List<GeometryBase> ImportGeometriesFromOsm(PrisarixProjectSetting projectSetting, bool terrain, List<string> tags, List<string> geoTypes)
    {
        // Convenience overload: no precomputed grid, 100 by 100 counts.
        return ImportGeometriesFromOsm(projectSetting, terrain, tags, geoTypes, null, 100, 100);
    }
    /// <summary>
    /// Opens the OSM file and chooses the PBF or XML reader from the extension, so the path must
    /// end in .osm.pbf or .osm for source to be set. Features matching the tags and geometry types
    /// are read, converted to lon/lat features with their tags as string metadata, and passed on to
    /// ImportGeometriesFromFeatures. The using declaration keeps the stream open until return,
    /// which covers the full read forced by ToList.
    /// </summary>
    public static List<GeometryBase> ImportGeometriesFromOsm(PrisarixProjectSetting projectSetting, bool terrain, List<string> tags, List<string> geoTypes, ElevationGrid precomputedGrid, int xcount = 100, int ycount = 100)
    {
        // Create file input stream
        var osmPath = projectSetting.OsmFilePath;
        using var fileStreamResult = new FileInfo(osmPath).OpenRead();

        // Create source stream
        OsmStreamSource source=null;
        if (osmPath.EndsWith(".osm.pbf"))
            source = new PBFOsmStreamSource(fileStreamResult);
        else if (osmPath.EndsWith(".osm"))
            source = new XmlOsmStreamSource(fileStreamResult);

        // Extract polygon features
        var geoTypesEnum = new List<GeometryType>();
        // geoTypes is matched with exact, case-sensitive strings: "Polyline" and "Point" are
        // recognised, while "polyline" adds nothing.
        if (geoTypes.Contains("Polyline"))
            geoTypesEnum.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Polyline"));
        if (geoTypes.Contains("Point"))
            geoTypesEnum.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Point"));
        var features = source.GetFeautreByType(tags.ToArray(), null, geoTypesEnum.ToArray()).ToList();

        if (features.Count == 0)
            return new List<GeometryBase>();

        // Build SimpleFeatureLL list
        var featureList = new List<SimpleFeatureLL>();
        foreach (var feature in features)
        {
            var dataContext = ToMetadata(feature.Tags);

            // Features with two or more points become one ring and single-point features become
            // points; features with no points are dropped. X is stored as longitude and Y as
            // latitude, the order ImportGeometriesFromFeatures expects.
            if (feature.Points.Count > 1)
            {
                var geo = new SimpleFeatureLL();
                geo.Rings.Add(feature.Points.Select(p => ((double)p.X, (double)p.Y)).ToList());

                foreach (var kv in dataContext)
                    geo.Meta[kv.Key] = kv.Value.ToString();

                featureList.Add(geo);
            }
            else if (feature.Points.Count == 1)
            {
                var geo = new SimpleFeatureLL();
                var p = feature.Points[0];
                geo.Points.Add(((double)p.X, (double)p.Y));

                foreach (var kv in dataContext)
                    geo.Meta[kv.Key] = kv.Value.ToString();

                featureList.Add(geo);
            }
        }

        return PrisarixGhHelpers.ImportGeometriesFromFeatures(
            projectSetting: projectSetting,
            terrain: terrain,
            featuresIn: featureList,
            precomputedGrid: precomputedGrid,
            xcount: xcount,
            ycount: ycount,
            ensureClosed: false // closed OSM ways already end on their first node; lines stay open
        );
    }
    /// <summary>
    /// Reads the footprint's metadata and flattens the footprint to its lowest vertex Z, so on
    /// sloped terrain the slab sits at the lowest ground point under it. It meshes the slab and,
    /// for a positive height, offsets it upward into a solid. Footprint Z values {12.4, 13.1, 12.9}
    /// all become 12.4. A non-polyline curve returns null with plCurve null; if meshing fails,
    /// plCurve still holds the flattened outline.
    /// </summary>
    public static Mesh BuildBuildingMesh(PolylineCurve crv, ElevationGrid gridOrNull, double heightMeters, out ArchivableDictionary updatedMeta, out PolylineCurve plCurve)
    {
        updatedMeta = EnsureMetadata(crv);
        plCurve = null;

        // Footprint vertices (Z already = elevation for terrain mode)
        if (!crv.TryGetPolyline(out var polyline)) return null;

        // Flatten the footprint onto its minimum Z
        double minZ = polyline.Min(pt => pt.Z);
        var poly = new Polyline(polyline.Select(p => new Point3d(p.X, p.Y, minZ)));
        plCurve = new PolylineCurve(poly);
        var mesh = CreateMeshFromClosedPolyline(poly);
        if (mesh == null) return null;

        // Height mode:
        if (heightMeters > 0.0)
            mesh = mesh.Offset(heightMeters, true, Rhino.Geometry.Vector3d.ZAxis);

        // The height is stored as invariant text even when it is 0, so a flat slab records "0".
        // AttachMetadata then replaces the mesh's whole user dictionary.
        updatedMeta[Key.PRISARIX_METADATA_HEIGHT] = heightMeters.ToString(CultureInfo.InvariantCulture);
        AttachMetadata(mesh, (Metadata)updatedMeta);
        return mesh;
    }
    /// <summary>
    /// The first height key whose value parses to a positive finite number wins. Failing that, the
    /// first positive level count is multiplied by perLevelMeters, or by 3.0 when that is null.
    /// With no height key and "building:levels" = "4" the result is 12.0. Key order decides
    /// priority, and 0.0 means nothing usable was found.
    /// </summary>
    public static double ParseBuildingHeightMeters(ArchivableDictionary meta,
        IEnumerable<string> heightKeys,
        IEnumerable<string> levelKeys = null,
        Func<double> perLevelMeters = null)
    {
        // 1) Direct height keys first ("height", "building:height", "height:total")
        if (heightKeys != null)
        {
            foreach (string k in heightKeys)
            {
                if (meta.TryGetString(k, out string raw) && dn(raw) is var v && double.IsFinite(v) && v > 0.0)
                    return v;
            }
        }

        // 2) Levels * Storeyheight
        if (levelKeys != null)
        {
            foreach (string k in levelKeys)
            {
                if (meta.TryGetString(k, out string raw) && dn(raw) is var lv && double.IsFinite(lv) && lv > 0.0)
                {
                    // The per-level function is invoked only once a level key has matched.
                    double per = perLevelMeters?.Invoke() ?? 3.0;
                    return lv * per;
                }
            }
        }

        return 0.0;
    }
    /// <summary>
    /// A closed polyline becomes a NetTopologySuite Polygon with no holes; an open one becomes a
    /// LineString. Only X and Y are carried over. NetTopologySuite requires a LinearRing to end on
    /// its first coordinate and to have at least four coordinates.
    /// </summary>
    public static NetTopologySuite.Geometries.Geometry GetGeometry(Prisarix.Core.Data.Polyline polyline)
    {
        var x = polyline.Points;
        IEnumerable<Coordinate> coordinates;
        coordinates = x.Select(x => new Coordinate(x.X, x.Y));

        if (polyline.IsClosed)
        {
            var ls = new LinearRing(coordinates.ToArray());
            var polygon = new NetTopologySuite.Geometries.Polygon(ls);
            return polygon;
        }
        else
        {
            var ls = new LineString(coordinates.ToArray());
            return ls;
        }
    }

    /// <summary>
    /// Flattens Metadata into a plain dictionary, key by key, through the per-entry overload below.
    /// </summary>
    public static void TransferMetaToDict(Dictionary<string, object> dict, Metadata meta)
    {
        foreach (var kv in meta)
        {
            TransferMetaToDict(dict, kv.Key, kv.Value);
        }
    }

    /// <summary>
    /// A nested Metadata marked as a group becomes a list of dictionaries, converted recursively. A
    /// nested Metadata without the mark, and any other value, is stored as is.
    /// </summary>
    public static void TransferMetaToDict(Dictionary<string, object> dict, string key, object value)
    {
        if (value is Metadata metaValue)
        {
            if (CheckMetaGroup(metaValue, out var metaListResult))
            {
                dict[key] = new List<Dictionary<string, object>>();
                foreach (var m in metaListResult)
                {
                    var d = new Dictionary<string, object>();
                    TransferMetaToDict(d, m);
                    (dict[key] as List<Dictionary<string, object>>).Add(d);
                }
            }
            else
            {
                dict[key] = value;
            }
        }
        else
        {
            dict[key] = value;
        }
    }
    /// <summary>
    /// A group is marked by PRISARIX_META_GROUP holding "yes". Skip(1) assumes the marker is the
    /// first key in enumeration order and that every later value is a Metadata; any other value
    /// makes the cast throw.
    /// </summary>
    static bool CheckMetaGroup(Metadata meta, out List<Metadata> metaListResult)
    {
        if (meta.ContainsKey(Key.PRISARIX_META_GROUP) && "yes".Equals(meta[Key.PRISARIX_META_GROUP]))
        {
            var metaList = new List<Metadata>();
            var keys = meta.Keys.Skip(1); // skip group key
            foreach (var key in keys)
            {
                metaList.Add((Metadata)meta[key]);
            }
            metaListResult = metaList;
            return true;
        }
        else
        {
            metaListResult = new List<Metadata>();
            return false;
        }
    }
    /// <summary>
    /// Returns the first signed number found in the text after commas are turned into dots, or NaN
    /// when there is none. "12,5 m" becomes "12.5 m" and gives 12.5; "3-4" gives 3; "1,234" gives
    /// 1.234.
    /// </summary>
    internal static double dn(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return double.NaN;
        var m = Regex.Match(s.Replace(',', '.'), @"-?\d+(\.\d+)?");
        if (!m.Success) return double.NaN;
        if (double.TryParse(m.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double v)) return v;
        return double.NaN;
    }
    /// <summary>
    /// Exports Grasshopper geometry to NetTopologySuite in geographic coordinates. A
    /// polyline-shaped curve is taken back through fromOrigin into UTM and then to lat/lon,
    /// becoming a Polygon when closed and a LineString otherwise. A point becomes a Point with X =
    /// longitude and Y = latitude. Other curves and other types return null.
    /// </summary>
    public static NetTopologySuite.Geometries.Geometry GetGeometry(GH_Types.IGH_GeometricGoo goo, string utm, Transform fromOrigin)
    {
        var pts = new List<Point3d>();
        if (goo is GH_Types.GH_Curve)
        {
            var curve = (goo as GH_Types.GH_Curve).Value;
            if (!curve.TryGetPolyline(out var rawRhPolyline))
                return null;

            // This resolves to the Rhino-returning UTMToLatLon, which works on copied points and
            // leaves the curve's polyline unchanged.
            var rhPolyline = rawRhPolyline.UTMToLatLon(utm, fromOrigin);
            pts = rhPolyline.ToList();
            var coordinates = pts.Select(x => new Coordinate(x.X, x.Y));

            if (rhPolyline.IsClosed)
            {
                var ls = new LinearRing(coordinates.ToArray());
                var polygon = new NetTopologySuite.Geometries.Polygon(ls);
                return polygon;
            }
            else
            {
                var ls = new LineString(coordinates.ToArray());
                return ls;
            }
        }
        if (goo.CastTo(out Point3d point))
        {
            // Point3d is a struct, so this transform changes only the local copy.
            point.Transform(fromOrigin);
            var (lat, lon) = GeoProjector.UTMToLatLong(point.X, point.Y, utm);
            return new NetTopologySuite.Geometries.Point(lon, lat);
        }
        return null;
    }
    /// <summary>
    /// Accepts either a plain Grasshopper point or a GH_MetaPoint, taking the location of its Point
    /// geometry. Anything else yields Point3d.Unset and false.
    /// </summary>
    public static bool TryGetPoint3dFromWrapper(GH_Types.GH_GeometricGooWrapper wrapper, out Point3d point)
    {
        if (wrapper.InternalGoo is GH_Types.GH_Point gh_point && gh_point.IsValid)
        {
            point = gh_point.Value;
            return true;
        }
        if (wrapper.InternalGoo is GH_MetaPoint mp && mp.IsValid)
        {
            point = mp.Value.Point.Location;
            return true;
        }
        point = Point3d.Unset;
        return false;
    }
    /// <summary>
    /// Only a valid GH_Curve counts; any other wrapped type yields null and false.
    /// </summary>
    public static bool TryGetCurveFromWrapper(GH_Types.GH_GeometricGooWrapper wrapper, out Curve curve)
    {
        if (wrapper.InternalGoo is GH_Types.GH_Curve gh_curve && gh_curve.IsValid)
        {
            curve = gh_curve.Value;
            return true;
        }
        curve = null;
        return false;
    }
    /// <summary>
    /// Only a valid GH_Mesh counts; any other wrapped type yields null and false.
    /// </summary>
    public static bool TryGetMeshFromWrapper(GH_Types.GH_GeometricGooWrapper wrapper, out Mesh mesh)
    {
        if (wrapper.InternalGoo is GH_Types.GH_Mesh gh_mesh && gh_mesh.IsValid)
        {
            mesh = gh_mesh.Value;
            return true;
        }
        mesh = null;
        return false;
    }

    /// <summary>
    /// Creates one vertex per grid node in row-major order, at index iy * NX + ix, so with NX = 3
    /// node (2, 1) is vertex 5. NaN nodes get Z 0 but are flagged, and any quad touching one is
    /// skipped, so a single NaN node removes up to four quads. The grid XY is expected in UTM, and
    /// the finished mesh is moved once by toOrigin.
    /// </summary>
    public static Mesh ToRhinoMesh(ElevationGrid g, Transform toOrigin)
    {
        var mesh = new Mesh();

        // 1) Add vertices and record validity
        // ElevationGrid.Z is [NY, NX].
        bool[,] valid = new bool[g.NY, g.NX];

        for (int iy = 0; iy < g.NY; iy++)
        {
            for (int ix = 0; ix < g.NX; ix++)
            {
                // UTM XY of this grid node
                var (x, y) = g.XY(ix, iy);

                // Terrain height at that UTM XY
                double zHere = g.Z[iy, ix];

                // Use 0.0 as fallback so Rhino doesn't get NaN vertices
                float vz = !double.IsNaN(zHere) ? (float)zHere : 0f;

                valid[iy, ix] = !double.IsNaN(zHere);

                // Push vertex: UTM XY (planar), Z from the grid → terrain in UTM space
                mesh.Vertices.Add((float)x, (float)y, vz);
            }
        }

        // Helper to map (ix,iy) → vertex index in Rhino mesh
        int VIdx(int ix, int iy) => iy * g.NX + ix;

        // 2) Add faces for quads where all 4 corners are valid
        // Mesh.Faces.AddFace(a,b,c,d) defines a quad.
        for (int iy = 0; iy < g.NY - 1; iy++)
        {
            for (int ix = 0; ix < g.NX - 1; ix++)
            {
                bool allValid =
                    valid[iy, ix] &&
                    valid[iy, ix + 1] &&
                    valid[iy + 1, ix] &&
                    valid[iy + 1, ix + 1];

                if (!allValid)
                    continue;

                int i00 = VIdx(ix, iy);
                int i10 = VIdx(ix + 1, iy);
                int i01 = VIdx(ix, iy + 1);
                int i11 = VIdx(ix + 1, iy + 1);

                // This ordering gives a planar quad in XY, curved in Z, with
                // the correct orientation for "top of terrain".
                mesh.Faces.AddFace(i00, i10, i11, i01);
            }
        }

        // 3) Housekeeping so Rhino is happy:
        mesh.Faces.CullDegenerateFaces();  // remove zero-area faces.
        mesh.Normals.ComputeNormals();     // needed for proper lighting.
        // Compact also removes the NaN-node vertices that no face uses.
        mesh.Compact();                    // remove unused verts, etc.
        mesh.Transform(toOrigin);
        return mesh;
    }

  

    /// <summary>
    /// Closes a surface mesh into a solid whose floor lies at absolute Z = 0, whatever the
    /// surface's height. The cleaned top, a flattened and flipped copy as the bottom, and wall
    /// triangles on every naked edge are merged into one mesh. Stitching assumes bottom vertex i
    /// lies directly under top vertex i. An invalid input has its normals rebuilt in place, which
    /// changes the caller's mesh.
    /// </summary>
    public static Mesh ExtrudeMeshToZero(Mesh input)
    {
        if (input == null) throw new ArgumentNullException(nameof(input));

        // Make sure the input has normals before extruding to zero.
        if (input.IsValid == false)
            input.RebuildNormals();

        // Step 0: preprocess surface mesh:
        // - merge vertices so corners actually touch
        // - weld across creases
        // - unify normals
        Mesh clean = input.DuplicateMesh();
        clean.Vertices.UseDoublePrecisionVertices = true; // less drift.
        clean.Vertices.CombineIdentical(true, true);      // merge coincident verts.
        // An angle of π treats every crease as smooth, so all coincident vertices end up sharing
        // one index. The topology walk then sees only true naked edges, not seams left by split
        // vertices.
        clean.Weld(Math.PI);                              // weld (angle threshold).
        clean.UnifyNormals();                             // enforce consistent orientation.
        clean.Compact();                                  // drop unused verts.

        // Step 1: create the bottom copy at Z = 0,
        // BUT now make it a *separate object* with its own vertices,
        // and clean that too so both rings align perfectly.
        Mesh bottom = clean.DuplicateMesh();

        // Move all bottom verts to Z=0.
        for (int i = 0; i < bottom.Vertices.Count; i++)
        {
            // Only Z changes, so bottom keeps the vertex order of clean.
            var pt = bottom.Vertices.Point3dAt(i);
            bottom.Vertices.SetVertex(i, pt.X, pt.Y, 0.0);
        }

        // Flip bottom faces so its outward normals face −Z (downwards).
        bottom.Flip(true, true, true);

        // ALSO clean the bottom the same way, so its boundary ring
        // (after welding/merging) matches the seam ring on the top.
        bottom.Vertices.CombineIdentical(true, true);
        bottom.Weld(Math.PI);
        bottom.UnifyNormals();
        bottom.Compact();

        int topVertexCount = clean.Vertices.Count;
        int bottomVertexCount = bottom.Vertices.Count;

        // If counts differ, fallback to a simpler duplication approach:
        if (topVertexCount != bottomVertexCount)
        {
            // Rebuild bottom by duplicating the cleaned mesh and setting Z = 0 (no independent cleaning)
            bottom = clean.DuplicateMesh();
            for (int i = 0; i < bottom.Vertices.Count; i++)
            {
                var p = bottom.Vertices.Point3dAt(i);
                bottom.Vertices.SetVertex(i, p.X, p.Y, 0.0);
            }
            // Flip so it faces -Z
            bottom.Flip(true, true, true);
            // Proceed to stitch below (this ensures both rings come from the same vertex order).
        }

        // Step 2: merge top and bottom into one mesh.
        var merged = new Mesh();
        merged.Append(clean);
        // Append places bottom's vertices after all of clean's, so bottom vertex i becomes merged
        // vertex i + topVertexCount. Flip changes only winding and normals, not vertex order.
        merged.Append(bottom);

        // Step 3: stitch the side walls by walking boundary edges of the *cleaned* input.
        // The indices of 'bottom' in 'merged' get shifted by topVertexCount.
        var edges = clean.TopologyEdges;
        var verts = clean.TopologyVertices;

        for (int e = 0; e < edges.Count; e++)
        {
            // Count how many faces share this edge:
            int[] faceIndices = edges.GetConnectedFaces(e);
            // One connected face marks a naked edge. Interior edges have two, and edges with three
            // or more are non-manifold; both kinds are skipped.
            if (faceIndices.Length != 1)
                continue; // not a boundary edge

            // Get the endpoints of this boundary edge in topology index space:
            var ends = edges.GetTopologyVertices(e); // I, J
            int ta0 = ends.I;
            int ta1 = ends.J;

            // Map topology vertex index → actual mesh vertex index for the cleaned top:
            int[] topIdx0 = verts.MeshVertexIndices(ta0);
            int[] topIdx1 = verts.MeshVertexIndices(ta1);
            // A topology vertex can map to several mesh vertices. After welding it normally maps
            // to one, and the first is taken.
            int v0_top = topIdx0[0];
            int v1_top = topIdx1[0];

            // Corresponding corners on the bottom in the merged mesh:
            int v0_bottom = v0_top + topVertexCount;
            int v1_bottom = v1_top + topVertexCount;

            // Two triangles to close the wall (quad v0_top→v1_top→v1_bot→v0_bot).
            // Winding is tuned to generally produce outward-facing side faces.
            int a = v0_top, b = v1_top, c = v1_bottom, d = v0_bottom;
            merged.Faces.AddFace(a, b, c);
            merged.Faces.AddFace(a, c, d);
            
        }



        // Step 4: cleanup pass.
        // Now weld the full solid so the seams are actually one manifold:
        merged.Weld(Math.PI); // re-merge the top↔side↔bottom seam as a single edge chain.
        merged.UnifyNormals(); // enforce consistent outward normals everywhere.
        merged.Normals.ComputeNormals(); // recompute smooth shading.
        merged.Compact();

        return merged;
    }
    /// <summary>
    /// Like ExtrudeMeshToZero, but the floor sits |depthMeters| below the lowest input vertex, and
    /// the bottom is never cleaned separately, so vertex counts always match. With min Z 35.2 and
    /// depth 100, or −100, the floor is at −64.8. An invalid input again has its normals rebuilt in
    /// place.
    /// </summary>
    public static Mesh ExtrudeMeshToMinZMinus(Mesh input, double depthMeters = 100.0)
    {
        if (input == null) throw new ArgumentNullException(nameof(input));

        // Ensure input mesh has valid topology/normals as a preprocessing step
        if (!input.IsValid) input.RebuildNormals();

        // 1) Determine z_min (minimum Z on the input mesh)
        double z_min = double.PositiveInfinity;
        for (int i = 0; i < input.Vertices.Count; i++)
        {
            var v = input.Vertices.Point3dAt(i);
            // Comparisons with NaN are false, so NaN vertices are ignored unless every Z is NaN.
            if (v.Z < z_min) z_min = v.Z;
        }
        // An empty mesh, or one whose Z values are all NaN, leaves z_min at +∞ and is rejected
        // here.
        if (!double.IsFinite(z_min)) throw new InvalidOperationException("Mesh has invalid Z values.");

        // 2) target bottom Z = z_min - depthMeters
        double bottomZ = z_min - Math.Abs(depthMeters);

        // 3) Clean the top (preprocess and produce the mesh we will use as the top mesh)
        Mesh clean = input.DuplicateMesh();
        clean.Vertices.UseDoublePrecisionVertices = true;
        clean.Vertices.CombineIdentical(true, true);
        clean.Weld(Math.PI);
        clean.UnifyNormals();
        clean.Compact();

        // 4) Create bottom by moving Z → bottomZ  — DO NOT clean bottom separately
        Mesh bottom = clean.DuplicateMesh();
        for (int i = 0; i < bottom.Vertices.Count; i++)
        {
            var p = bottom.Vertices.Point3dAt(i);
            bottom.Vertices.SetVertex(i, p.X, p.Y, bottomZ);
        }
        // Flip normals so bottom faces downward (-Z)
        bottom.Flip(true, true, true);

        // Sanity: counts must already match because bottom is a direct duplicate of the cleaned top
        int topVertexCount = clean.Vertices.Count;
        int bottomVertexCount = bottom.Vertices.Count;
        // bottom is an unaltered duplicate of clean, so this check guards the index offset used
        // for stitching.
        if (topVertexCount != bottomVertexCount)
            throw new InvalidOperationException("Top and bottom vertex counts differ; avoid cleaning bottom mesh.");

        // 5) Merge top + bottom into one mesh (no further cleaning of bottom alone)
        var merged = new Mesh();
        merged.Append(clean);
        merged.Append(bottom);

        // 6) Stitch the side walls by walking boundary edges of the cleaned top
        var edges = clean.TopologyEdges;
        var verts = clean.TopologyVertices;

        for (int e = 0; e < edges.Count; e++)
        {
            int[] faceIndices = edges.GetConnectedFaces(e);
            if (faceIndices.Length != 1) continue; // interior edge, skip

            var ends = edges.GetTopologyVertices(e); // I, J
            int ta0 = ends.I;
            int ta1 = ends.J;

            int v0_top = verts.MeshVertexIndices(ta0)[0];
            int v1_top = verts.MeshVertexIndices(ta1)[0];

            // mapping to bottom vertices in merged mesh by adding offset topVertexCount
            int v0_bottom = v0_top + topVertexCount;
            int v1_bottom = v1_top + topVertexCount;

            // Add two triangles to create the quad (winding chosen to produce outward wall faces)
            merged.Faces.AddFace(v0_top, v1_top, v1_bottom);
            merged.Faces.AddFace(v0_top, v1_bottom, v0_bottom);
        }

        // Step 4: cleanup pass.
        // Now weld the full solid so the seams are actually one manifold:
        merged.Weld(Math.PI); // re-merge the top↔side↔bottom seam as a single edge chain.
        merged.UnifyNormals(); // enforce consistent outward normals everywhere.
        merged.Normals.ComputeNormals(); // recompute smooth shading.
        merged.Compact();

        return merged;
    }



    /// <summary>
    /// Replaces each vertex Z in place with a bilinear sample at its XY, falling back to the
    /// nearest sample and then to 0, and recomputes normals. The mesh's XY must be in the grid's
    /// own coordinate frame. Z is stored as float.
    /// </summary>
    public static void DrapeMeshToGrid(Mesh mesh, ElevationGrid g)
    {
        if (mesh == null || g == null) return;

        for (int i = 0; i < mesh.Vertices.Count; i++)
        {
            var v = mesh.Vertices[i]; // v.X=UTM X, v.Y=UTM Y
            double z = ElevationExtensions.SampleGridBilinear(g, v.X, v.Y);
            if (double.IsNaN(z)) z = ElevationExtensions.SampleGridNearest(g, v.X, v.Y);
            if (double.IsNaN(z)) z = 0.0; // nearest fallback had none, or all NaN
            mesh.Vertices.SetVertex(i, v.X, v.Y, (float)z);
        }
        mesh.Normals.ComputeNormals();
    }

    /// <summary>
    /// Maps a local point back to UTM with fromOrigin, converts it to lat/lon, and asks for a
    /// bilinear elevation. Only if that call throws is the integer nearest-sample lookup used. A
    /// null result from either gives NaN, and an exception from the fallback propagates. The
    /// caller's point is not changed.
    /// </summary>
    public static  float QueryElevation(SRTMData srtmData,Point3d utmPt, Transform fromOrigin, string utm)
    {
        var checkPoint = new Point3d(utmPt);
        checkPoint.Transform(fromOrigin);
       var (lat, lon) = GeoProjector.UTMToLatLong(checkPoint.X, checkPoint.Y, utm);
        double? elevation = null;
        int? elevation2 = null;
        try
        {
            elevation = srtmData.GetElevationBilinear(lat, lon);
        }
        catch
        {
            elevation2 = srtmData.GetElevation(lat, lon);
        }

        float e = float.NaN;
        if (elevation.HasValue)
            e = (float)elevation.Value;
        else if (elevation2.HasValue)
            e = elevation2.Value;
        return e;
    }

    /// <summary>
    /// Linear-interpolation percentile with rank n = (N − 1)·p + 1. It sorts the caller's array in
    /// place and returns 1 for an empty array. For [10, 20, 30, 40] at p = 0.5, n is 2.5, so k = 2
    /// and d = 0.5, giving 20 + 0.5·10 = 25. p must lie in [0, 1]; p = 1.2 with N = 4 gives k = 4
    /// and reads past the end.
    /// </summary>
    public static double Percentile(this double[] sequence, double excelPercentile)
    {
        Array.Sort(sequence);
        int N = sequence.Length;
        if (N == 0)
        { return 1; }
        double n = (N - 1) * excelPercentile + 1;
        if (n == 1d) return sequence[0];
        else if (n == N) return sequence[N - 1];
        else
        {
            int k = (int)n;
            double d = n - k;
            return sequence[k - 1] + d * (sequence[k] - sequence[k - 1]);
        }
    }

    /// <summary>
    /// Maps value linearly from [minValue, maxValue] onto [minLineweight, maxLineweight]. With
    /// weights 5 and 1, maxValue 100 and minValue 0, a value of 50 gives 3, and 150 gives 7, which
    /// is clamped to 5. maxValue must differ from minValue.
    /// </summary>
    public static double ValueToLineWeight(double maxLineweight, double minLineweight, double maxValue, double value, double minValue = 0)
    {
        if (value < minValue)
            return 0;

        // Values below minValue return 0 instead of minLineweight, and only the top of the range
        // is clamped.
        double width = (value - minValue) / (maxValue - minValue) * (maxLineweight - minLineweight) + minLineweight;
        if (width > maxLineweight)
            width = maxLineweight;

        return width;
    }

    /// <summary>
    /// Returns true as soon as any point is strictly inside the curve; an empty sequence gives
    /// false.
    /// </summary>
    public static bool CheckInside(Curve CropCrv, IEnumerable<Point3d> Poly)
    {
        bool inside = false;
        foreach (var pt in Poly)
        {
            if (CheckInside(CropCrv, pt))
            {
                inside = true;
                break;
            }
        }
        return inside;
    }

    /// <summary>
    /// A point exactly on the curve counts as outside. This needs an active document for its
    /// tolerance.
    /// </summary>
    public static bool CheckInside(Curve CropCrv, Point3d Pt)
    {
        return (CropCrv.Contains(Pt, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside);
    }

    /// <summary>
    /// Builds the UTM-to-local matrix by first translating the bottom-left UTM corner to the origin
    /// and then rotating about the origin so the bottom-left-to-bottom-right direction lies on +X.
    /// It returns the zone, that matrix, and its inverse for local-to-UTM. With corners (500000,
    /// 4000000) and (500100, 4000100), the direction (100, 100) is rotated by −45°, and the
    /// bottom-right corner lands at about (141.42, 0).
    /// </summary>
    public static (string, Transform, Transform) GetUtmVector(this WorldOrigin origin)
    {
        var bottomLeftUTM = new Vector3d(origin.BottomLeftUtm.Item1, origin.BottomLeftUtm.Item2, 0);
        var bottomRightUTm = new Vector3d(origin.BottomRightUtm.Item1, origin.BottomRightUtm.Item2, 0);
        var utmToOrigin = (bottomLeftUTM * -1);
        // we have to translate using world XY axis
        var translationMatrix = Transform.Translation(utmToOrigin);

        // step 2 : rotate
        var rotationMatrix = Transform.Rotation(bottomRightUTm - bottomLeftUTM, Vector3d.XAxis, new Point3d());
        // step 3 : combine transformation
        var combinedMatrix = Transform.Multiply(rotationMatrix, translationMatrix);

        // A translation followed by a rotation can always be inverted, so the ignored return value
        // does not leave the inverse unset.
        combinedMatrix.TryGetInverse(out var invertedTransformation);
        return (origin.Utm, combinedMatrix, invertedTransformation);
    }

    public static (string, Transform, Transform) GetUtmVector(this string worldOriginText)
    {
        // Expects at least three comma-separated numbers written in invariant culture, with '.' as
        // the decimal point; fewer than three throws on indexing.
        var list = worldOriginText.Split(',').Select(x => Convert.ToDouble(x, CultureInfo.InvariantCulture)).ToArray();
        WorldOrigin origin = new WorldOrigin(list[0], list[1], list[2]);
        return GetUtmVector(origin);
    }

    /// <summary>
    /// Lazily swaps each element equal to oldValue, under default equality, for newValue; a null
    /// oldValue matches null elements.
    /// </summary>
    public static IEnumerable<T> Replace<T>(this IEnumerable<T> source, T oldValue, T newValue)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        return source.Select(x => EqualityComparer<T>.Default.Equals(x, oldValue) ? newValue : x);
    }

    /// <summary>
    /// Transforms the passed Rhino polyline in place before projecting it, so the caller's polyline
    /// ends up in UTM. UTMToLatLon below, whose name differs only in case, works on a copy instead.
    /// </summary>
    public static Prisarix.Core.Data.Polyline UtmToLatLon(this Polyline poly, string UTM, Transform fromOrigin, int scaleUpNumber = 1)
    {
        poly.Transform(fromOrigin);
        return new Prisarix.Core.Data.Polyline(GeoProjector.UTMToLatLong(poly.Select(x => x.ToPoint3f()), UTM, scaleUpNumber));
    }

    /// <summary>
    /// Transform Lat/Long polyline into wold polyline
    /// </summary>
    /// <param name="poly"></param>
    /// <param name="utm"></param>
    /// <param name="toOrigin"></param>
    /// <returns></returns>
    public static Polyline LatLonToUTM(this Polyline poly, string utm, Transform toOrigin)
    {
        // The points are copied, so the caller's polyline is not changed.
        Point3d[] points = new Point3d[poly.Count];
        poly.CopyTo(points);
        var polyline = new Polyline(points);

        var pts = new List<Point3d>();
        foreach (var p in points)
        {
            var pt = GeoProjector.LatLongToUTM(p.ToPoint3f(), utm).ToPoint3d();
            pt.Transform(toOrigin);
            pts.Add(pt);
        }

        return new Polyline(pts);
    }
    /// <summary>
    /// Copies the points, maps each local point through fromOrigin back to UTM, then converts it to
    /// geographic coordinates scaled by scaleUpNumber. The input polyline stays as it was.
    /// </summary>
    public static Polyline UTMToLatLon(this Polyline poly, string utm, Transform fromOrigin, int scaleUpNumber = 1)
    {
        Point3d[] points = new Point3d[poly.Count];
        poly.CopyTo(points);

        var polyline = new Polyline(points);

        var pts = new List<Point3d>();
        foreach (var p in points)
        {
            var q = p;
            q.Transform(fromOrigin);
            var pt = GeoProjector.UTMToLatLong(q.ToPoint3f(), utm, scaleUpNumber).ToPoint3d();
            pts.Add(pt);
        }

        return new Polyline(pts);

    }

    /// <summary>
    /// All coordinates are taken in order. For a polygon with holes, the shell and hole rings are
    /// therefore joined into one polyline.
    /// </summary>
    public static Polyline ToRhinoPolyline(this NetTopologySuite.Geometries.Geometry geo)
    {
        var points = geo.Coordinates.Select(x => x.ToPoint3d());
        return new Polyline(points);
    }

    public static Coordinate ToCoordinate(this Point3f pt)
    {
        return new Coordinate(pt.X, pt.Y);
    }

    public static Point3d ToPoint3d(this Point3f pt)
    {
        return new Point3d(pt.X, pt.Y, pt.Z);
    }

    /// <summary>
    /// All three components are multiplied, Z included.
    /// </summary>
    public static Point3d ToPoint3d(this Point3f pt, int scaleUpNumber)
    {
        return new Point3d(pt.X * scaleUpNumber, pt.Y * scaleUpNumber, pt.Z * scaleUpNumber);
    }
    /// <summary>
    /// At a UTM northing near 4,000,000 m, adjacent float values are 0.25 m apart, so this
    /// conversion can shift coordinates by that much.
    /// </summary>
    public static Point3f ToPoint3f(this Point3d pt)
    {
        return new Point3f(Convert.ToSingle(pt.X), Convert.ToSingle(pt.Y), Convert.ToSingle(pt.Z));
    }

    public static Point3f ToPoint3f(this Coordinate coordiate)
    {
        return new Point3f(Convert.ToSingle(coordiate.X), Convert.ToSingle(coordiate.Y), Convert.ToSingle(coordiate.Z));
    }

    /// <summary>
    /// In NetTopologySuite, 2D coordinates carry Z = NaN, and that NaN passes straight into the
    /// point.
    /// </summary>
    public static Point3d ToPoint3d(this Coordinate coordiate)
    {
        return new Point3d(coordiate.X, coordiate.Y, coordiate.Z);
    }

    public static Polyline ParsePolyline(this Prisarix.Core.Data.Polyline poly)
    {
        return new Polyline(poly.Select(x => x.ToPoint3d()));
    }

    /// <summary>
    /// Parse OSM tag collection into Metadata
    /// </summary>
    /// <param name="tags"></param>
    /// <returns></returns>
    public static Metadata ToMetadata(this TagsCollectionBase tags)
    {
        var res = new Metadata();
        if (tags != null)
        {
            foreach (var kv in tags)
            {
                res.Set(kv.Key, kv.Value);
            }
        }
        return res;
    }

    public static Prisarix.Core.Data.Polyline ToPrisarixPolyline(this Polyline polyline)
    {
        var points = polyline.Select(pt => pt.ToPoint3f());
        return new Prisarix.Core.Data.Polyline(points);
    }

    /// <summary>
    /// Convert latlon polyline (lon,lat) into RhinoPolyline using the given UTM zone.
    /// </summary>
    /// <param name="polyline"></param>
    /// <param name="UTM"></param>
    /// <param name="vectorToOrigin"></param>
    /// <returns></returns>
    public static PolylineCurve ToRhinoCurve(this Polyline polyline, string UTM, Vector3d vectorToOrigin)
    {
        return new PolylineCurve(polyline.Select(point3f =>
        {
            var pt = GeoProjector.LatLongToUTM(point3f.Y, point3f.X, UTM);
            return new Point3d(pt.Item1 + vectorToOrigin.X, pt.Item2 + vectorToOrigin.Y, 0);
        }));
    }

    /// <summary>
    /// Convert latlon polyline (lon,lat) into RhinoPolyline using the given UTM zone.
    /// </summary>
    /// <param name="latlonPolyline"></param>
    /// <param name="UTM"></param>
    /// <param name="toOrigin"></param>
    /// <param name="srtmData"></param>
    /// <returns></returns>
    public static PolylineCurve ToRhinoCurve(this Prisarix.Core.Data.Polyline latlonPolyline, string UTM, Transform toOrigin, SRTMData srtmData = null)
    {
        // Z comes from srtmData when it is given and is 0 otherwise. The elevation is taken at the
        // geographic point before the UTM point is moved into the local frame.
        return new PolylineCurve(latlonPolyline.Select(ptLonLat =>
        {
            var pt = GeoProjector.LatLongToUTM(ptLonLat.Y, ptLonLat.X, UTM);
            var ptUTM = new Point3d(pt.dx, pt.dy, 0);
            if (srtmData != null)
            {
                var z = ElevationExtensions.QueryElevation(srtmData, ptLonLat);
                ptUTM.Z = z;
            }
            ptUTM.Transform(toOrigin);
            return ptUTM;
        }));
    }

    /// <summary>
    /// Convert UTM polyline into RhinoPolyline using the given transformation
    /// </summary>
    /// <param name="UtmPolyline"></param>
    /// <param name="toOrigin"></param>
    /// <returns></returns>
    public static PolylineCurve ToRhinoCurve(this Prisarix.Core.Data.Polyline UtmPolyline, Transform toOrigin)
    {
        // The points are already in UTM, so only toOrigin is applied and Z is kept.
        return new PolylineCurve(UtmPolyline.Select(point3f =>
        {
            var pt = new Point3d(point3f.X, point3f.Y, point3f.Z);
            pt.Transform(toOrigin);
            return pt;
        }));
    }

    static PolylineCurve ToRhinoCurve(this IEnumerable<Itinero.LocalGeo.Coordinate> shape, string UTM, Transform toOrigin)
    {
        // Itinero coordinates carry latitude and longitude directly; their elevation is used when
        // present and 0 otherwise.
        var crv = new PolylineCurve(shape.Select(point =>
        {
            var pt = GeoProjector.LatLongToUTM(point.Latitude, point.Longitude, UTM);
            var z = 0.0;
            if (point.Elevation.HasValue)
                z = point.Elevation.Value;
            var ptInUTM = new Point3d(pt.Item1, pt.Item2, z);
            ptInUTM.Transform(toOrigin);
            return ptInUTM;
        }));

        return crv;

    }
    public static PolylineCurve ToRhinoCurve(this Itinero.Route route, string UTM, Transform toOrigin)
    {
        // A null route gives a null curve instead of an exception.
        if (route == null) return null;
        return route.Shape.ToRhinoCurve(UTM, toOrigin);
    }

    /// <summary>
    /// Builds the edge's curve from the network shape and a Metadata starting with the edge id,
    /// followed by any way entries. The same Metadata instance is both returned and stored on the
    /// curve.
    /// </summary>
    public static (PolylineCurve, Metadata) ToRhinoCurve(this RoutingEdge routingEdge, RouterDb routerDb, string UTM, Transform toOrigin, Dictionary<string, string> wayMeta = null)
    {
        var shape = routerDb.Network.GetShape(routingEdge);
        var rhino = shape.ToRhinoCurve(UTM, toOrigin);
        var dict = new Metadata();
        dict.Set(Key.EDGE_ID, routingEdge.Id);

        if (wayMeta != null)
        {
            foreach (var kv in wayMeta)
                dict.Set(kv.Key, kv.Value);
        }

        rhino.UserDictionary.Set(Key.METADATA_GH, dict);

        return (rhino, dict);
    }
    /// <summary>
    /// Produces one curve per edge, in edge-index order, with the two lists parallel by index. The
    /// route id read from each edge's attributes is used to index extraMetadatas directly, so every
    /// edge's id must be a key there, or the lookup throws.
    /// </summary>
    public static (List<PolylineCurve>, List<Metadata>) ExtractRoutesToRhinoCurves(this RouterDb routerDb, string UTM, Transform toOrigin, Dictionary<long, Dictionary<string, string>> extraMetadatas)
    {
        var routingNetwork = routerDb.Network;
        var rhinos = new List<PolylineCurve>();
        var metaDicts = new List<Metadata>();

        for (uint i = 0; i < routingNetwork.EdgeCount; ++i)
        {
            var edge = routingNetwork.GetEdge(i);
            var tags = routerDb.EdgeMeta.Get(edge.Data.MetaId);
            tags.TryGetValue(Key.OSM_ROUTE_ID, out var osmRouteId);
            var (rhino, dict) = edge.ToRhinoCurve(routerDb, UTM, toOrigin, extraMetadatas[Convert.ToInt64(osmRouteId)]);
            rhinos.Add(rhino);
            metaDicts.Add(dict);
        }

        return (rhinos, metaDicts);
    }


    /// <summary>
    /// One point per routing vertex in vertex-id order, each with Z 0, moved into the local frame.
    /// </summary>
    public static List<Point3d> ExtractVerticesToRhinoPts(this RouterDb routerDb, string UTM, Transform toOrigin)
    {
        var pts = new List<Point3d>();
        var routingNetwork = routerDb.Network;
        for (uint i = 0; i < routingNetwork.VertexCount; ++i)
        {
            var pt = new Point3d(0, 0, 0);
            var latlon = routingNetwork.GetVertex(i);
            var utm = GeoProjector.LatLongToUTM(latlon.Latitude, latlon.Longitude, UTM);
            pt.X = utm.Item1;
            pt.Y = utm.Item2;
            pt.Transform(toOrigin);
            pts.Add(pt);
        }
        return pts;
    }

    /// <summary>
    /// The way id for each edge is read raw from the edge-data column at the same edge index. An id
    /// missing from extraMetadatas means no extra entries, rather than an exception.
    /// </summary>
    public static (List<PolylineCurve>, List<Metadata>) ExtractWaysToRhinoCurves(this RouterDb routerDb, string UTM, Transform toOrigin, Dictionary<long, Dictionary<string, string>> extraMetadatas)
    {
        var routingNetwork = routerDb.Network;
        var rhinos = new List<PolylineCurve>();
        var metaDicts = new List<Metadata>();
        var wayIds = routerDb.EdgeData.Get(Key.OSM_WAY_ID);

        for (uint i = 0; i < routingNetwork.EdgeCount; ++i)
        {
            var edge = routingNetwork.GetEdge(i);
            var wayId = (long)wayIds.GetRaw(i);
            Dictionary<string, string> extraMeta = null;
            if(extraMetadatas.ContainsKey(wayId))
            {
                extraMeta  =extraMetadatas[wayId];
            }
            var (rhino, dict) = edge.ToRhinoCurve(routerDb, UTM, toOrigin, extraMeta);

            rhinos.Add(rhino);
            metaDicts.Add(dict);
        }
        return (rhinos, metaDicts);
    }

    /// <summary>
    /// Points and metadata are built from the same stop list in the same order, so index i of each
    /// refers to stop i. Each stop's id is added to its metadata afterwards.
    /// </summary>
    public static (List<Point3d>, List<Metadata>) ExtractRhinoStopPoints(this TransitNetwork transitNetwork, string UTM, Transform toOrigin)
    {
        var stops = transitNetwork.Stops;
        var pts = stops.Select((TransitStop stop) =>
        {
            var pt = GeoProjector.LatLongToUTM(stop.Latitude, stop.Longitude, UTM);
            var ptUtm = new Point3d(pt.Item1, pt.Item2, 0);
            ptUtm.Transform(toOrigin);
            return ptUtm;
        }).ToList();

        var metaDicts = stops.Select(x => new Metadata((x.Meta.Keys.ToList(), x.Meta.Values.ToList()))).ToList();

        for (int i = 0; i < metaDicts.Count; i++)
        {
            metaDicts[i].Set(Key.PRISARIX_TRANSIT_STOP_ID, stops[i].Id);
        }

        return (pts, metaDicts);
    }


    /// <summary>
    /// Expects three semicolon-separated integers in year, month, day order. Convert.ToInt32 uses
    /// the current culture, parts beyond the third are ignored, and fewer than three throw on
    /// indexing.
    /// </summary>
    public static (int,int,int) ParseTimeContext(this string timeContext)
    {
        var year_month_day = timeContext.Split(';');
        var y_m_d = year_month_day.Select(x => Convert.ToInt32(x)).ToArray();
        return (y_m_d[0], y_m_d[1], y_m_d[2]);
    }
}
