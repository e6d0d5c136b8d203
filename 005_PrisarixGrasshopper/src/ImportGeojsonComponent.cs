/*
 * Reads a GeoJSON file on demand and turns each feature's geometries into Rhino curves and points
 * placed in projected model space around a base point, carrying the feature's attributes as
 * metadata. SolveInstance does nothing until Run is on. It then validates the inputs, optionally
 * downloads terrain data for elevations, and makes a first pass over all features to find their
 * longitude/latitude extent. That extent supplies a default base point when none is given. A
 * second pass projects, filters and sorts each geometry into open curves, closed curves or points.
 * Alongside those, it outputs the base point and a boundary string of the geometries actually
 * kept.
 */
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using SRTM;
using Rhino.Collections;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    public class ImportGeojsonComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public ImportGeojsonComponent()
            : base("Import Geojson File", "Import Geojson File",
                "Import Geojson File",
                PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport)
        {
        }

        /// <summary>
        /// Input indices 0 to 5 are fixed by this order and are read by number in SolveInstance, so
        /// inserting or reordering inputs shifts every DA.GetData index.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Geojson File Path", "Geojson File Path", "Geojson file path (.geojson)",
                GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddCurveParameter("Cropping Geometry", "Cropping Geometry", "Cropping Geometry",
                GH_ParamAccess.item);
            pManager.AddTextParameter("Cropping Boundary", "Cropping Boundary",
                "A string representing geographical boundary. (Use 'Geo Boundary' component to get the string)",
                GH_ParamAccess.item);

            // Only the file path and the two toggles are required; without a coordinate reference,
            // a crop curve or a crop string, the component derives or skips them.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

            pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain",
                "If turned on, the component will try to download corresponding terrain data files into the parent folder" +
                "of the user-specified file path.", this, false));
            pManager[4].Optional = true;
            // Run defaults to off, so the file is not read or parsed until the user turns it on.
            pManager.AddParameter(new GH_ToggleParam("Run", "Run", "Run", this, false));
        }

        /// <summary>
        /// Output indices 0 to 4 match the SetData and SetDataList calls at the end of
        /// SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Polylines", "Polylines", "Polylines", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Polygons", "Polygons", "Polygons", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Points", "Points", "Points", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var path = string.Empty;

            var run = false;
            // Run is checked before any other input, so a disabled component returns with every
            // output empty and no errors.
            DA.GetData(5, ref run);

            if (!run)
                return;

            var cropBoundary = string.Empty;
            // These infinite defaults exist only so the variables are assigned; the crop test
            // below runs only when a boundary string was read.
            var cropTop = float.PositiveInfinity;
            var cropBottom = float.NegativeInfinity;
            var cropLeft = float.NegativeInfinity;
            var cropRight = float.PositiveInfinity;

            // The boundary string is read as top, bottom, right, left (north lat, south lat, east
            // lon, west lon), the same order the Boundary output writes, so that output can be fed
            // back here. Fewer than four parts or non-numeric text throws, and parsing uses the
            // invariant culture.
            if (DA.GetData(3, ref cropBoundary))
            {
                var s = cropBoundary.Split(',').ToList();
                cropTop = Convert.ToSingle(s[0], CultureInfo.InvariantCulture);
                cropBottom = Convert.ToSingle(s[1], CultureInfo.InvariantCulture);
                cropRight = Convert.ToSingle(s[2], CultureInfo.InvariantCulture);
                cropLeft = Convert.ToSingle(s[3], CultureInfo.InvariantCulture);
            }


            if (!DA.GetData(0, ref path) || !path.IsExistingFilePath())
            {
                Error("Invalid path");
                return;
            }
            // The extension check is an exact, case-sensitive string comparison, so a file ending
            // in ".GeoJSON" is rejected.
            if (Path.GetExtension(path) != ".geojson")
            {
                Error("Need to input a geojson file path (.geojson)");
                return;
            }

            SRTMData data = null;

            var terrain = false;
            DA.GetData(4, ref terrain);
            // With Terrain on, elevation data is downloaded into the folder holding the GeoJSON
            // file; otherwise data stays null and every point gets Z = 0.
            if (terrain)
            {
                var fileInfo = new FileInfo(path);
                var parentFolder = fileInfo.Directory;
                data = ElevationExtensions.DownloadSrtmData(parentFolder.FullName);
            }

            var coordinates = new List<Coordinate>();

            var polylines = new List<PolylineCurve>();
            var polygons = new List<PolylineCurve>();
            var points = new List<GH_MetaPoint>();

            // The whole file is read into memory and parsed at once.
            var text = File.ReadAllText(path);
            var geoJson = new GeoJson(text);
            
            var features = geoJson.FeatureCollection;

            // Per-feature extents are collected first and reduced below to one overall
            // longitude/latitude box.
            var minX = new List<double>();
            var minY = new List<double>();
            var maxX = new List<double>();
            var maxY = new List<double>();

            foreach (var feature in features)
            {
                // Empty geometries are skipped because Min and Max throw on an empty sequence. If
                // every feature is empty, the outputs stay empty and no Boundary is output.
                if (feature.Geometry.Coordinates.Count() == 0)
                    continue;

                minX.Add(feature.Geometry.Coordinates.Select(x => x.X).Min());
                minY.Add(feature.Geometry.Coordinates.Select(x => x.Y).Min());
                maxX.Add(feature.Geometry.Coordinates.Select(x => x.X).Max());
                maxY.Add(feature.Geometry.Coordinates.Select(x => x.Y).Max());
            }

            if (minY.Count == 0)
                return;
            var latMin = minY.Min();
            var lonMin = minX.Min();
            var lonMax = maxX.Max();
            var latMax = maxY.Max();

            var defaultBasePoint = new WorldOrigin();
            // When no coordinate reference is wired in, the base point is built from the overall
            // extent, so the same file always yields the same default frame.
            if (!DA.GetData(1, ref defaultBasePoint))
            {
                defaultBasePoint = new WorldOrigin(lonMin, latMin, lonMax);
            }

            // The zone, transform and offset returned here are shared by every projected point and
            // by the crop curve conversion, keeping them in one frame.
            var (utmZone, transformToUTM, transformOffset) = defaultBasePoint.GetUtmVector();

            Curve cropBoundaryPolyline = null;
            // A crop curve that is not a polyline stops the whole solve with an error before any
            // geometry is produced.
            if (DA.GetData(2, ref cropBoundaryPolyline)) 
            {
                if (!cropBoundaryPolyline.IsPolyline())
                {
                    Error("Cropping geometry must be polyline");
                    return;
                }
            }

            Polyline cropBoundaryPolylineLatLon = null;
            PolylineCurve cropBoundaryPolylineLatLonPolyCurve = null;
            if (cropBoundaryPolyline != null)
            {
                // The crop polyline is converted back to latitude/longitude with the base point's
                // zone and offset; its being non-null is what enables the inside test further
                // down.
                cropBoundaryPolyline.TryGetPolyline(out Polyline cropPolyline);
                cropBoundaryPolylineLatLon = cropPolyline.UTMToLatLon(utmZone, transformOffset, 1000);
                cropBoundaryPolylineLatLon.ToPolylineCurve();
            }

            for (int j = 0; j < features.Count; j++)
            {
                var feature = features[j];

                // Names and stringified values are kept in two parallel lists, with a null kept
                // for a missing value so positions line up; attributes {name: "A", height: null}
                // give ["name","height"] and ["A", null].
                var attributeNames = feature.Attributes.GetNames().ToList();
                var values = new List<string>();
                foreach (var name in attributeNames)
                {
                    var value = feature.Attributes[name];
                    if (value != null) values.Add(value.ToString());
                    else values.Add(null);
                }
                var key = new Metadata((attributeNames, values));


                // Each part of a multi-part geometry becomes its own output object, all sharing
                // the feature's metadata.
                for (int i = 0; i < feature.Geometry.NumGeometries; i++)
                {
                    var geometry = feature.Geometry.GetGeometryN(i);
                    // A polygon whose boundary has several rings is reduced to one boundary
                    // component so it yields a single curve; a polygon with one ring keeps its own
                    // closed coordinate sequence and so lands in Polygons.
                    if (geometry.OgcGeometryType != OgcGeometryType.LineString && geometry.Boundary.NumGeometries > 1)
                    {
                        var maxPolygonIndex = 0;
                        var maxArea = 0d;
                        for (int k = 0; k < geometry.Boundary.NumGeometries; k++)
                        {
                            if (geometry.Boundary.GetGeometryN(k).Area > maxArea)
                                maxPolygonIndex = k;
                        }
                        geometry = geometry.Boundary.GetGeometryN(maxPolygonIndex);
                    }

                    var coordinatesToAdd = geometry.Coordinates;
                    if (coordinatesToAdd.Count() == 0) continue;
                    var points3d = new List<Point3d>();

                    // if user chooses to crop the extent
                    if (cropBoundary != string.Empty)
                    {
                        // get count of coordinates that in the cropping range
                        var croppingCoordinatesCount = coordinatesToAdd.Where(x => x.Y < cropTop && x.Y > cropBottom && x.X < cropRight && x.X > cropLeft).Count();

                        // if no points are within the cropping range, skip this loop
                        if (croppingCoordinatesCount == 0) continue;
                    }

                    // A geometry that passed the crop string test is kept whole, not clipped; a
                    // line with one of five vertices inside the box is output with all five.
                    foreach (var coordinate in coordinatesToAdd)
                    {
                        // NaN marks "no elevation", both when no terrain was loaded and when the
                        // query returns NaN, and becomes Z = 0 below.
                        var z = float.NaN;
                        if (data != null)
                        {
                            z = data.QueryElevation(new Core.Data.Point3f(coordinate));
                        }


                        var point3d = new Point3d() { Z = float.IsNaN(z) ? 0f: z };
                        // Every coordinate is projected with the base point's zone, even if it
                        // lies in another zone, so all points share one grid.
                        var (northing, easting) = GeoProjector.LatLongToUTM(coordinate.Y, coordinate.X, utmZone);

                        point3d.X = northing;
                        point3d.Y = easting;

                        // The base point transform is applied after projection, so it acts on the
                        // projected values.
                        point3d.Transform(transformToUTM);

                        points3d.Add(point3d);
                    }

                    // The inside test compares the projected points with the crop curve as drawn
                    // in model space, not with its latitude/longitude copy.
                    if(cropBoundaryPolylineLatLon != null)
                    {
                        // check if the rhino object is in the boundary
                        var inBoundary = PrisarixGhHelpers.CheckInside(cropBoundaryPolyline, points3d);
                        if (!inBoundary) continue;
                    }
                    
                    // Two or more points form a PolylineCurve whose closedness decides Polygons
                    // versus Polylines; a GeoJSON ring repeats its first coordinate at the end, so
                    // it comes out closed.
                    if (points3d.Count > 1)
                    {
                        var rhinoCurve = new PolylineCurve(points3d);
                        if (!rhinoCurve.IsValid) continue;
                        // Storing the metadata under this key in the object's user dictionary lets
                        // it travel with the geometry to downstream components.
                        rhinoCurve.UserDictionary.Set(Key.METADATA_GH, key);
                        if (rhinoCurve.IsClosed) polygons.Add(rhinoCurve);
                        else polylines.Add(rhinoCurve);
                    }
                    else
                    {
                        // Single cannot throw here because empty geometries were skipped earlier,
                        // so this branch always has exactly one point.
                        Rhino.Geometry.Point p = new(points3d.Single());
                        p.UserDictionary.Set(Key.METADATA_GH, key);
                        points.Add(new(p));
                    }

                    // Only the raw longitude/latitude of kept geometries is gathered, so the
                    // Boundary output reflects what survived cropping.
                    coordinates.AddRange(coordinatesToAdd);
                }
            }

            DA.SetDataList(0, polylines);
            DA.SetDataList(1, polygons);
            DA.SetDataList(2, points);
            // The base point is output whether it was supplied or derived, so other components can
            // reuse the same frame.
            DA.SetData(3, defaultBasePoint);

            // The extent covers only geometries that were kept. If every geometry was skipped, no
            // Boundary is output.
            if (coordinates.Count == 0)
                return;
            var minLat = coordinates.Select(x => x.Y).Min();
            var minLon = coordinates.Select(x => x.X).Min();
            var maxLon = coordinates.Select(x => x.X).Max();
            var maxLat = coordinates.Select(x => x.Y).Max();
            // The string is written as top, bottom, right, left with invariant culture to match
            // the parser above; latitudes 47.1 to 47.3 and longitudes 8.4 to 8.6 give
            // "47.3,47.1,8.6,8.4".
            var bbox = string.Join(",", new string[] { maxLat.ToString(CultureInfo.InvariantCulture), minLat.ToString(CultureInfo.InvariantCulture), maxLon.ToString(CultureInfo.InvariantCulture), minLon.ToString(CultureInfo.InvariantCulture) });
            DA.SetData(4, bbox);
        }
        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ImportGeojsonComponent;
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so changing it
        /// breaks existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("76EA84F3-C9E0-4A5E-A9D1-DB925582A21A");
    }
}
