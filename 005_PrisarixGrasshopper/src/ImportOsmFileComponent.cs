/*
 * Imports an OpenStreetMap file as Rhino geometry inside Grasshopper once the Run toggle is on.
 * Features are read by the requested tags, optionally filtered by a lat/long box string and a crop
 * polyline, then projected to UTM and shifted by a world origin; SRTM terrain can optionally
 * supply elevations. Solve makes two passes over the features: the first measures their extent so
 * an origin can be derived when none is given, and the second builds polylines, closed polygons
 * and points. It outputs the geometry, the origin used and a box string for what was kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using OsmSharp.Streams;
using Rhino.Geometry;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Point3d = Rhino.Geometry.Point3d;
using Point3f = Prisarix.Core.Data.Point3f;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    public class ImportOsmFileComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Places the component in the fourth group of its Grasshopper subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure { get => GH_Exposure.quarternary; }

        public ImportOsmFileComponent() : base("Import OSM File", "Import OSM File", "Import OSM File", PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Solve reads inputs by position: 0 path, 1 features, 2 coordinate reference, 3 crop
            // curve, 4 boundary string, 5 terrain, 6 run, so reordering these registrations breaks
            // it.
            pManager.AddTextParameter("Osm File Path", "Osm File Path", "Osm File Path", GH_ParamAccess.item);
            pManager.AddTextParameter("Osm Features", "Osm Features", "Osm Features", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager[2].Optional = true;

            pManager.AddCurveParameter("Cropping Geometry", "Cropping Geometry", "Cropping Geometry", GH_ParamAccess.item);
            pManager.AddTextParameter("Cropping Boundary", "Cropping Boundary", "A string representing geographical boundary. (Use 'Geo Boundary' component to get the string)", GH_ParamAccess.item);
            pManager[3].Optional = true;
            pManager[4].Optional = true;

            pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain", "If turned on, the component will try to download corresponding terrain data files into the parent folderof the user-specified file path.", this, false));
            pManager.AddParameter(new GH_ToggleParam("Run", "Run", "Run", this, false));
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output positions 0 to 4 are written by index in Solve, in this order.
            pManager.AddGeometryParameter("Polylines", "Polylines", "Polylines", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Polygons", "Polygons", "Polygons", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Points", "Points", "Points", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
        }
        protected override void Solve(IGH_DataAccess DA)
        {
            var run = false;
            // Nothing is read or written until Run is true, so outputs keep their previous state
            // while it is off.
            DA.GetData(6, ref run);
            if (!run) return;
            
            string osmPath = string.Empty;
            DA.GetData(0, ref osmPath);

            var osmFeatures = new List<string>();

            // This list holds only the last entry of Key.GeoTypes, which the check before the
            // feature query treats as selecting all geometry kinds.
            var featureType = new List<string> {Key.GeoTypes.Last()}; // All
            var isPolygon = false;
            var isLine = false;
            var isPoint = false;

            Curve croppingGeometry = null;
            var boundary = string.Empty;
            var cropTop = float.PositiveInfinity;
            var cropBottom = float.NegativeInfinity;
            var cropLeft = float.NegativeInfinity;
            var cropRight = float.PositiveInfinity;

            SRTM.SRTMData srtm = null;
            
            var runTerrain = false;
            DA.GetData(5, ref runTerrain);
            // Terrain files are downloaded into the OSM file's folder before the file is opened,
            // and srtm stays null when the toggle is off.
            if (runTerrain)
            {
                var fileInfo = new FileInfo(osmPath);
                var osmDirectory = fileInfo.Directory;
                srtm = ElevationExtensions.DownloadSrtmData(osmDirectory.FullName);
            }

            DA.GetDataList(1, osmFeatures);
            
            if(DA.GetData(4, ref boundary))
            {
                // The string is split as top, bottom, right, left; for example
                // "52.5,52.4,13.5,13.3" gives top 52.5, bottom 52.4, right 13.5, left 13.3. Fewer
                // than four parts throws on indexing.
                var limits = boundary.Split(',').ToList();
                cropTop    = Convert.ToSingle(limits[0], CultureInfo.InvariantCulture);
                cropBottom = Convert.ToSingle(limits[1], CultureInfo.InvariantCulture);
                cropRight  = Convert.ToSingle(limits[2], CultureInfo.InvariantCulture);
                cropLeft   = Convert.ToSingle(limits[3], CultureInfo.InvariantCulture);
            }

            IEnumerable<OsmGeometry> osmGeometries = null;

            using (var sourceStream = new FileInfo(osmPath).OpenRead())
            {
                OsmStreamSource source = null;
                // The reader is chosen by the path's ending, matched as written, so the PBF check
                // runs before the plain ".osm" one.
                if (osmPath.EndsWith(".osm.pbf")) source = new PBFOsmStreamSource(sourceStream);
                else if (osmPath.EndsWith(".osm")) source = new XmlOsmStreamSource(sourceStream);

                List<GeometryType> geometryTypes = null;

                if (featureType.Contains(Key.GeoTypes.Last())) // If all selected
                {
                    isLine = true;
                    isPolygon = true;
                    isPoint = true;
                }
                else
                {
                    geometryTypes = new List<GeometryType>();
                    if (featureType.Contains("Polygon"))
                    {
                        isPolygon = true;
                        geometryTypes.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Polyline"));
                    }

                    if (featureType.Contains("Polyline"))
                    {
                        isLine = true;
                        geometryTypes.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Polyline"));
                    }

                    if (featureType.Contains("Point"))
                    {
                        isPoint = true;
                        geometryTypes.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Point"));
                    }
                }

                // A null geometryTypes passes no geometry-type filter to the query.
                osmGeometries = source.GetFeautreByType(osmFeatures.ToArray(), allowedGeoTypes: geometryTypes?.ToArray());

                var xCoordinates = new List<float>();
                var yCoordinates = new List<float>();
                var maxX = new List<float>();
                var maxY = new List<float>();
                foreach (var osmGeometry in osmGeometries)
                {
                    // Each feature's own extent is collected first; if no feature comes back, the
                    // Min and Max calls below throw on empty lists.
                    xCoordinates.Add(osmGeometry.Points.Min(x => x.X));
                    yCoordinates.Add(osmGeometry.Points.Min(x => x.Y));
                    maxX.Add(osmGeometry.Points.Max(x => x.X));
                    maxY.Add(osmGeometry.Points.Max(x => x.Y));
                }

                var minY = yCoordinates.Min();
                var minX = xCoordinates.Min();
                var maxXValue = maxX.Max();
                var maxYValue = maxY.Max();

                var worldOrigin = new WorldOrigin();
                if (!DA.GetData(2, ref worldOrigin))
                {
                    // Without a supplied reference, the origin is built from the extent's minimum
                    // X, minimum Y and maximum X.
                    worldOrigin = new WorldOrigin(minX, minY, maxXValue);
                }

                // The zone, shift and scale taken from the origin are reused for every curve and
                // point below, so all outputs share one frame.
                var  (utmZone, shift, scale) = PrisarixGhHelpers.GetUtmVector(worldOrigin);

                if (DA.GetData(3, ref croppingGeometry))
                {
                    if (!croppingGeometry.IsPolyline())
                    {
                        // A non-polyline crop curve reports an error and stops before any output
                        // is set.
                        Error("Cropping geometry must be polyline");
                        return;
                    }
                }

                Rhino.Geometry.Polyline boundaryPoly = null;

                if(croppingGeometry!=null && croppingGeometry.TryGetPolyline(out Polyline cropPolyline))
                {
                    // The crop curve is taken to lie in local map coordinates and is converted
                    // back to latitude/longitude. Any polyline-shaped curve type is accepted.
                    boundaryPoly = PrisarixGhHelpers.UTMToLatLon(cropPolyline, utmZone, scale, 1000);
                }

                var allPoints = new List<Point3f>();
                var metadatas = new List<Metadata>();
                var polylines = new List<Rhino.Geometry.PolylineCurve>();
                var polygons = new List<Rhino.Geometry.PolylineCurve>();
                var points = new List<GH_MetaPoint>();

                foreach (var osmGeometry in osmGeometries)
                {
                    // The box test uses the unprojected coordinates and drops a feature only when
                    // none of its points fall inside, so features that cross the edge are kept
                    // whole.
                    if (boundary != string.Empty)
                    {
                        var inBoundary = osmGeometry.Points.Where(x => x.Y <= cropTop && x.Y >= cropBottom && x.X <= cropRight && x.X >= cropLeft).Count();
                        if (inBoundary == 0)
                            continue;
                    }

                    var metadata = osmGeometry.Tags.ToMetadata();

                    // Polylines - Polygons
                    if (osmGeometry.Points.Count > 1)
                    {
                        // Features with two or more points become curves and are projected,
                        // shifted and, when srtm is set, given terrain heights by ToRhinoCurve.
                        var pPoints = osmGeometry.Points.Select(x => new Rhino.Geometry.Point3d(x.X, x.Y, x.Z)).ToList();

                        var pPoly = new Rhino.Geometry.Polyline(pPoints);
                        var polylineCurve = pPoly.ToPrisarixPolyline().ToRhinoCurve(utmZone,shift,srtm);
                        if (!polylineCurve.IsValid) continue;

                        // Check the points are inside the crop boundary
                        if(boundaryPoly != null)
                        {
                            // Containment is tested against the crop curve as drawn, in local
                            // coordinates, because polylineCurve is already projected;
                            // boundaryPoly only decides whether this test runs.
                            var inside = PrisarixGhHelpers.CheckInside(croppingGeometry, polylineCurve.ToPolyline());
                            if (!inside)
                                continue;
                        }

                        polylineCurve.UserDictionary.Set(Key.METADATA_GH, metadata);
                        // Closed curves go to polygons and open ones to polylines; a closed curve
                        // is dropped, not listed as a polyline, when polygons are not selected.
                        if (isPolygon && polylineCurve.IsClosed)
                            polygons.Add(polylineCurve);
                        else if (isLine && !polylineCurve.IsClosed) polylines.Add(polylineCurve);
                    }
                    // Points
                    else
                    {
                        // Single throws if a feature has no points at all.
                        var mPoint = osmGeometry.Points.Single();
                        var point = mPoint.LatLongToUTM(utmZone).ToPoint3d();
                        point.Transform(shift);

                        if (srtm != null)
                        {
                            // Elevation is queried with the original unprojected point, and it
                            // replaces whatever Z the projection produced.
                            var z = srtm.QueryElevation(mPoint);
                            point.Z = z;
                        }
                            
                        // Check the points are inside the crop boundary
                        if (boundaryPoly != null)
                        {
                            var inside = PrisarixGhHelpers.CheckInside(croppingGeometry, point);
                            if (!inside)
                                continue;
                        }
                        
                        var rPoint = new Rhino.Geometry.Point(point);
                        
                        rPoint.UserDictionary.Set(Key.METADATA_GH, metadata);
                        // Points are wrapped so the metadata set in their user dictionary travels
                        // with them to the output.
                        points.Add(new GH_MetaPoint(rPoint));
                    }
                    metadatas.Add(osmGeometry.Tags.ToMetadata());
                    // Only features that passed every filter reach here, in their unprojected
                    // coordinates, so the Boundary output uses the same space as the boundary
                    // input.
                    allPoints.AddRange(osmGeometry.Points);
                }

                DA.SetDataList(0, polylines);
                DA.SetDataList(1, polygons);
                DA.SetDataList(2, points);

                // The origin is output even when it was derived, so other components can reuse the
                // same frame.
                DA.SetData(3, worldOrigin);
                // allPoints only holds features that passed every filter, so this extent describes
                // the output, not the whole file; if nothing passed, no Boundary is output.
                if (allPoints.Count == 0)
                    return;
                var minTop = allPoints.Min(x => x.Y);
                var minLeft = allPoints.Min(x => x.X);
                var maxRight = allPoints.Max(x => x.X);
                var maxBottom = allPoints.Max(x => x.Y);
                // The string lists max Y, min Y, max X, min X, the same top, bottom, right, left
                // order the boundary input is parsed in, so it can be fed back in.
                var bound = string.Join(",", maxBottom.ToString(CultureInfo.InvariantCulture), minTop.ToString(CultureInfo.InvariantCulture), maxRight.ToString(CultureInfo.InvariantCulture), minLeft.ToString(CultureInfo.InvariantCulture));
                DA.SetData(4, bound);
            }
        }
        protected override Bitmap Icon
        {
            get
            {
                return Resources.prisarix2_icon_ImportOsmComponent;
            }
        }

        public override Guid ComponentGuid
        {
            // The fixed GUID identifies this component in saved definitions and must stay the
            // same.
            get { return new Guid("49ecfc26-5b42-4692-92e4-632ee045c4f8"); }
        }
    }
}
