/*
 * Imports a GIS shapefile into Rhino as open polylines, closed polygons and points, each carrying
 * its source feature's attributes. When Run is on, Solve checks the path, optionally downloads
 * SRTM terrain next to the file, and reads the features reprojected to latitude/longitude. A first
 * pass over the features finds their extents, which build a default WorldOrigin when none is
 * supplied. A second pass projects each geometry part to UTM and applies the origin transform. It
 * drops parts rejected by the optional boundary string or cropping curve and sorts the rest by
 * shape. The lat/lon extents of the kept parts are output as a boundary string in the order the
 * Cropping Boundary input reads.
 */
using Grasshopper.Kernel;
using NetTopologySuite.Features;
using Rhino.Collections;
using Rhino.Geometry;
using SRTM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    public class ImportShapefileComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;


        public ImportShapefileComponent() : base("Import SHP File", "Import SHP File", "Import data from GIS shapefiles", PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport)
        {

        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Shp File Path", "Shp File Path", "Shp file path (.shp)", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddCurveParameter("Cropping Geometry", "Cropping Geometry", "Cropping Geometry", GH_ParamAccess.item);
            pManager.AddTextParameter("Cropping Boundary", "Cropping Boundary", "A string representing geographical boundary. (Use 'Geo Boundary' component to get the string)", GH_ParamAccess.item);
            // Only the file path and Run are required; the coordinate reference, both cropping
            // inputs and the terrain toggle may be left empty.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain", "If turned on, the component will try to download corresponding terrain data files into the parent folderof the user-specified file path.", this, false));
            pManager[4].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Run", "Run", "Run", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Polylines", "Polylines", "Polylines", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Polygons", "Polygons", "Polygons", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Points", "Points", "Points", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            string filePath = string.Empty;

            var run = false;
            DA.GetData(5, ref run);
            if (!run) return;

            // Crop Parameters
            string intputString = string.Empty;
            // The infinite defaults describe an unbounded box. They only matter when a boundary
            // string is given, because the box test below runs only then.
            var cropTop = float.PositiveInfinity;
            var cropBottom = float.NegativeInfinity;
            var cropLeft = float.NegativeInfinity;
            var cropRight = float.PositiveInfinity;

            // The string is read as top,bottom,right,left in invariant culture. For example,
            // "40.1,39.9,-74.0,-74.2" gives cropTop 40.1, cropBottom 39.9, cropRight -74.0 and
            // cropLeft -74.2.
            if (DA.GetData(3, ref intputString))
            {
                var values = intputString.Split(',').ToList();
                cropTop = Convert.ToSingle(values[0], CultureInfo.InvariantCulture);
                cropBottom = Convert.ToSingle(values[1], CultureInfo.InvariantCulture);
                cropRight = Convert.ToSingle(values[2], CultureInfo.InvariantCulture);
                cropLeft = Convert.ToSingle(values[3], CultureInfo.InvariantCulture);
            }

            // Check File Path
            if (!DA.GetData(0, ref filePath) || !filePath.IsExistingFilePath())
            {
                Error("Invalid path");
                return;
            }

            // The extension comparison is case-sensitive, so a file ending in ".SHP" is rejected.
            if (System.IO.Path.GetExtension(filePath) != ".shp")
            {
                Error("Specify a valid shape file (.shp)");
                return;
            }

            // Check Terrain
            SRTMData terrain = null;
            var downloadTerrain = false;
            DA.GetData(4, ref downloadTerrain);
            if (downloadTerrain)
            {
                var info = new System.IO.FileInfo(filePath);
                var dirInfo = info.Directory;
                // Terrain data is fetched into the shapefile's own folder and then queried for
                // each vertex in the second pass.
                terrain = ElevationExtensions.DownloadSrtmData(dirInfo.FullName);
            }
            // Import Shapefile
            Shapefile shp = new Shapefile(filePath);

            List<Coordinate> coordinateList = new List<Coordinate>();
            List<PolylineCurve> curves = new List<PolylineCurve>();
            List<PolylineCurve> closedcurves = new List<PolylineCurve>();
            List<GH_MetaPoint> points = new List<GH_MetaPoint>();

            FeatureCollection features = shp.Read();

            var minXList = new List<double>();
            var minYList = new List<double>();
            var maxXList = new List<double>();
            var maxYList = new List<double>();


            // First pass: records each non-empty feature's longitude (X) and latitude (Y) extents
            // after reprojection. These are used only to build the default origin.
            foreach (IFeature feature in features)
            {
                Coordinate[] oldCoordinates = feature.Geometry.Coordinates;
                if (oldCoordinates.Count() == 0) continue;
                var coordinates = shp.ReProjectToLatLon(oldCoordinates);
                minXList.Add(coordinates.Select(x => x.X).Min());
                minYList.Add(coordinates.Select(x => x.Y).Min());
                maxXList.Add(coordinates.Select(x => x.X).Max());
                maxYList.Add(coordinates.Select(x => x.Y).Max());
            }
            var overallMinY = minYList.Min();
            var overallMinX = minXList.Min();
            var overallMaxX = maxXList.Max();


            var worldOrigin = new WorldOrigin();
            if (!DA.GetData(1, ref worldOrigin))
            {
                // With no coordinate reference connected, the origin is built from the minimum
                // longitude, minimum latitude and maximum longitude across all features.
                worldOrigin = new WorldOrigin(overallMinX, overallMinY, overallMaxX);
            }
            // The second transform is applied to every vertex after its UTM projection; the third
            // is applied to the crop curve.
            var (utmString, latlonToRhino, rhinoToLatlon) = PrisarixGhHelpers.GetUtmVector(worldOrigin);

            Curve cropCurve = null;
            var isCropped = DA.GetData(2, ref cropCurve);
            if (isCropped)
            {
                // A crop curve that is not a polyline stops the whole import with an error.
                if (!cropCurve.IsPolyline())
                {
                    this.Error("Cropping geometry must be polyline");
                    return;
                }
            }

            Polyline cropPolyline = null;
            PolylineCurve cropPolylineCurve = null;

            if (cropCurve != null)
            {
                cropCurve.TryGetPolyline(out Polyline cropSourcePolyline);
                cropPolyline = cropSourcePolyline.UTMToLatLon(utmString, rhinoToLatlon);
                cropPolylineCurve = cropPolyline.ToPolylineCurve();
            }

            // Second pass: each geometry part becomes its own output item, so a multi-part feature
            // yields several curves or points that share the same metadata.
            for (int featureIndex = 0; featureIndex < features.Count; featureIndex++)
            {
                IFeature feature = features[featureIndex];
                var attributesName = feature.Attributes.GetNames().ToList();
                var attributes = new List<string>();
                // Null attribute values are kept as null entries so that names and values stay
                // aligned by position.
                foreach (var name in attributesName)
                {
                    var attr = feature.Attributes[name];
                    if (attr != null)
                        attributes.Add(attr.ToString());
                    else
                        attributes.Add(null);
                }
                var metadata = new Metadata((attributesName, attributes));

                for (int i = 0; i < feature.Geometry.NumGeometries; i++)
                {
                    var featureGeometry = feature.Geometry.GetGeometryN(i);
                    Coordinate[] oldCoordinates = featureGeometry.Coordinates;

                    if (oldCoordinates.Count() == 0) continue;
                    var coordinates = shp.ReProjectToLatLon(oldCoordinates);
                    var vertices = new List<Point3d>();

                    // A part survives this test if at least one coordinate lies strictly inside
                    // the box; a coordinate exactly on an edge does not count. With the example
                    // box above, a part with a coordinate at X -74.1, Y 40.0 is kept.
                    if (intputString != string.Empty)
                    {
                        var cropCount = coordinates.Where(x => x.Y < cropTop && x.Y > cropBottom && x.X < cropRight && x.X > cropLeft).Count();
                        if (cropCount == 0) continue;
                    }

                    foreach (Coordinate coor in coordinates)
                    {
                        // Elevation falls back to 0 when there is no terrain or the query returns
                        // NaN.
                        var z = float.NaN;
                        if (terrain != null)
                        {
                            z = terrain.QueryElevation(new Prisarix.Core.Data.Point3f(coor));
                        }
                        // Z is set first, then X and Y are overwritten with the UTM result.
                        // LatLongToUTM takes latitude (Y) before longitude (X).
                        var vert = new Point3d(0, 0, float.IsNaN(z) ? 0 : z);

                        (vert.X, vert.Y) = GeoProjector.LatLongToUTM(coor.Y, coor.X, utmString);


                        // The transform is applied after projection, so it acts on the UTM values
                        // and the elevation together.
                        vert.Transform(latlonToRhino);
                        vertices.Add(vert);
                    }

                    if (cropPolyline != null)
                    {
                        // The test takes the original crop curve and the transformed vertices;
                        // cropPolyline only decides whether the test runs.
                        var check = PrisarixGhHelpers.CheckInside(cropCurve, vertices);
                        if (!check) continue;
                    }
                    

                    // Two or more vertices make a curve, which goes to Polygons when closed and to
                    // Polylines otherwise. Invalid curves are skipped without a message.
                    if (vertices.Count > 1)
                    {
                        PolylineCurve curve = new PolylineCurve(vertices);
                        if (!curve.IsValid) continue;
                        curve.UserDictionary.Set(Key.METADATA_GH, metadata);
                        if (curve.IsClosed)
                            closedcurves.Add(curve);
                        else
                            curves.Add(curve);
                    }
                    else
                    {
                        // A single vertex becomes a point, wrapped together with its metadata for
                        // the Points output.
                        var pt = new Rhino.Geometry.Point(vertices.Single());
                        pt.UserDictionary.Set(Key.METADATA_GH, metadata);
                        points.Add(new GH_MetaPoint(pt));
                    }

                    // Only parts that reached an output add their lat/lon coordinates here, so the
                    // Boundary string covers kept geometry only.
                    coordinateList.AddRange(coordinates);
                }
            }



            DA.SetDataList(0, curves);
            DA.SetDataList(1, closedcurves);
            DA.SetDataList(2, points);
            DA.SetData(3, worldOrigin);

            // Construuct bounds string; if nothing survived cropping, no Boundary is output.
            if (coordinateList.Count == 0)
                return;
            var minLatitude = coordinateList.Select(x => x.Y).Min();
            var minLongitude = coordinateList.Select(x => x.X).Min();
            var maxLongitude = coordinateList.Select(x => x.X).Max();
            var maxLatitude = coordinateList.Select(x => x.Y).Max();

            // The order is max latitude, min latitude, max longitude, min longitude. This matches
            // the top,bottom,right,left reading of the Cropping Boundary input, so the string can
            // be fed back in as a crop.
            var inputString = string.Join(",", new string[]{ maxLatitude.ToString(CultureInfo.InvariantCulture), minLatitude.ToString(CultureInfo.InvariantCulture), maxLongitude.ToString(CultureInfo.InvariantCulture), minLongitude.ToString(CultureInfo.InvariantCulture) });

            DA.SetData(4, inputString);
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ImportShapefileComponent;

        public override Guid ComponentGuid => new Guid("7A7843DB-5823-4670-B455-5C2E9C2755C7");
    }
}
