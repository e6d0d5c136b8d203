/*
 * Reads an OpenStreetMap file, either .pbf or XML .osm, and picks features by the given feature
 * names and geometry types. It projects each feature to UTM coordinates, moves them by a transform
 * derived from an origin, and sorts them into open polylines, closed polygons and points, each
 * tagged with its metadata. Solve does nothing until the Run toggle is on. It then reads the
 * inputs by index and queries the file. When no origin is given, it builds one from the feature
 * extent. Each feature can be filtered against a lat/lon box string or a clip polyline. The
 * outputs are the geometry lists, the origin and a lat/lon box string spanning the kept features.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Collections;
using Rhino.Geometry.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using OsmSharp.Streams;
using Rhino.Geometry;
using SRTM;
using Polyline = Rhino.Geometry.Polyline;
namespace Prisarix.Grasshopper
{
    public class GenericImportOsmComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Name, nickname and description are all the class name. Category and subcategory come
        /// from PrisarixDefalut.
        /// </summary>
        public GenericImportOsmComponent()
          : base(nameof(GenericImportOsmComponent), nameof(GenericImportOsmComponent), nameof(GenericImportOsmComponent), PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        {
        }

        /// <summary>
        /// Tertiary exposure places the component in the third group of its subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Registration order fixes the indices Solve reads: 0 path, 1 origin, 2 clip curve, 3 box
        /// string, 4 features, 5 geometry types, 6 filter toggle, 7 run. Reordering here means
        /// changing every DA index in Solve.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("OSM Path", "I.Osm", "Add osm path", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager[1].Optional = true;
            // The clip curve (index 2) and the box string (index 3) share the name and nickname
            // "Clip". Both are made optional only after both are registered.
            pManager.AddCurveParameter("Clip", "C.Clip", "Add clip curve, in latlon", GH_ParamAccess.item);
            pManager.AddTextParameter("Clip", "C.Clip", "Add clip curve, in latlon (Min lon, Min lat, Max lon, Max lat)", GH_ParamAccess.item);
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager.AddParameter(new OsmFeatureParam(this));
            // Solve matches the selected type names as the strings "Polygon", "Polyline" and
            // "Point", or as the last entry of Key.GeoTypes.
            pManager.AddParameter(new GeoTypeParam(this), "Geometry Type", "G.Type", "Geometry Types", GH_ParamAccess.list);
            pManager.AddParameter(new GH_ToggleParam("Filter not belong to area", "FNBA", "Filter return geometry which not belong to area", this, false));
            pManager.AddParameter(new GH_ToggleParam("Run", "R", "Run", this, false));
        }

        /// <summary>
        /// Output indices 0 to 4 match the SetData calls at the end of Solve.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Polyline", "Polyline", "Polyline", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Polygon", "Polygon", "Polygon", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Point", "Point", "Point", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddTextParameter("Clip Box", "Clip Box", "Clip Box, in latlon", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            bool runMe = false;
            // The Run toggle sits at index 7. When it is off, Solve returns before the file is
            // opened.
            DA.GetData(7, ref runMe);
            if (!runMe) return;

            var osmPath = string.Empty;
            DA.GetData(0, ref osmPath);
            List<string> features = new List<string>();
            List<string> geoTypeStrings = new List<string>();
            bool polyline = false;
            bool polygon = false;
            Curve clip = null;

            string inString = string.Empty;
            // These bounds are used only by the box filter, which is skipped when no box string is
            // given.
            float minLon = Single.PositiveInfinity;
            float minLat = Single.NegativeInfinity;
            float maxLat = Single.NegativeInfinity;
            float maxLon = Single.PositiveInfinity;

            SRTMData srtm = null;
            bool filterNotInArea = false;
            // The toggle at input 6 decides whether features outside the clip box or curve are
            // left out.
            DA.GetData(6, ref filterNotInArea);

            DA.GetDataList(4, features);
            DA.GetDataList(5, geoTypeStrings);
            if (DA.GetData(3, ref inString))
            {
                // The box string must hold at least four comma-separated numbers: min lon, min
                // lat, max lon, max lat, parsed in the invariant culture.
                var inBoxStr = inString.Split(',').ToList();
                // For example, "10.1,50.0,10.3,50.2" gives minLon 10.1, minLat 50.0, maxLon 10.3
                // and maxLat 50.2. Fewer than four parts, or text that is not a number, throws
                // here.
                minLon = Convert.ToSingle(inBoxStr[0], System.Globalization.CultureInfo.InvariantCulture);
                minLat = Convert.ToSingle(inBoxStr[1], System.Globalization.CultureInfo.InvariantCulture);
                maxLon = Convert.ToSingle(inBoxStr[2], System.Globalization.CultureInfo.InvariantCulture);
                maxLat = Convert.ToSingle(inBoxStr[3], System.Globalization.CultureInfo.InvariantCulture);
            }

            IEnumerable<OsmGeometry> geometries = null;
            // The stream is disposed when this block exits, so geometries is enumerated twice
            // inside it: once for the extent and once for conversion.
            using (var fs = new FileInfo(osmPath).OpenRead())
            {
                OsmStreamSource strOsm = null;
                // Only the .pbf and .osm endings, in any case, pick a reader. Any other path leaves
                // strOsm null.
                if (osmPath.EndsWith(".pbf", StringComparison.OrdinalIgnoreCase))
                    strOsm = new PBFOsmStreamSource(fs);
                else if (osmPath.EndsWith(".osm", StringComparison.OrdinalIgnoreCase))
                    strOsm = new XmlOsmStreamSource(fs);

                List<GeometryType> targetGeoTypes = null;
                // Choosing the last entry of Key.GeoTypes sets both curve flags and leaves
                // targetGeoTypes null, which is passed as null to the query.
                if (geoTypeStrings.Contains(Key.GeoTypes[Key.GeoTypes.Count - 1]))
                {
                    polyline = true; polygon = true;
                }
                else
                {
                    // Choosing "Polygon" sets the polygon flag but asks the query for the Polyline
                    // type. Polygons are then split from polylines below by IsClosed. Choosing
                    // both names adds Polyline twice.
                    targetGeoTypes = new List<GeometryType>();
                    if (geoTypeStrings.Contains("Polygon"))
                    {
                        polygon = true;
                        targetGeoTypes.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Polyline"));
                    }

                    if (geoTypeStrings.Contains("Polyline"))
                    {
                        polyline = true;
                        targetGeoTypes.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Polyline"));
                    }

                    if (geoTypeStrings.Contains("Point"))
                        targetGeoTypes.Add((GeometryType)Enum.Parse(typeof(GeometryType), "Point"));
                }
                
                // The query receives the feature names, a null second argument, and the type
                // array, or null when all types are chosen.
                geometries = strOsm.GetFeautreByType(features.ToArray(), null, targetGeoTypes?.ToArray());

                List<float> minLons = new List<float>();
                List<float> minLats = new List<float>();
                List<float> maxLons = new List<float>();

                // For each feature, this collects the smallest X (lon), the smallest Y (lat) and
                // the largest X. They are used only to build the default origin.
                foreach (var item in geometries) {
                    minLons.Add(item.Points.Select(x => x.X).Min());
                    minLats.Add(item.Points.Select(x => x.Y).Min());
                    maxLons.Add(item.Points.Select(x => x.X).Max());
                }

                // No feature matched: the outputs stay empty.
                if (minLats.Count == 0)
                    return;
                float minLatt = minLats.Min();
                float minLonn = minLons.Min();
                float maxLonn = maxLons.Max();

                WorldOrigin origin = new WorldOrigin();
                // With no origin supplied, it is built from the feature extent: min lon, min lat,
                // max lon. For example, features spanning lon 10.1–10.3 and lat 50.0–50.2 give
                // (10.1, 50.0, 10.3).
                if (!DA.GetData(1, ref origin))
                    origin = new WorldOrigin((double)minLonn, (double)minLatt, (double)maxLonn);

                // The tuple gives the UTM zone name, trans0, which is applied to projected feature
                // points, and trans, which is used with the clip polyline.
                var utmVector = PrisarixGhHelpers.GetUtmVector(origin);
                string zone = utmVector.Item1;
                var trans0 = utmVector.Item2;
                var trans = utmVector.Item3;

                // Only polyline curves are accepted, because the clip is read as a polyline below.
                // A curve of any other shape stops the solve with an error.
                if (DA.GetData(2, ref clip))
                {
                    if (!clip.IsPolyline())
                    {
                        this.Error("Clip curve should be a polyline");
                        return;
                    }
                }

                Polyline clipAsPolyLatLong = null;
                if (clip != null && clip.TryGetPolyline(out Polyline clipPolyline))
                {
                    // clipAsPolyLatLong is later only tested for null. The inside tests below
                    // receive clip itself.
                    clipAsPolyLatLong = PrisarixGhHelpers.UTMToLatLon(clipPolyline, zone, trans, 1000);
                }

                // vs collects the raw lat/lon points of every kept feature, and the Clip Box
                // output is computed from it.
                Queue<Prisarix.Core.Data.Point3f> vs = new Queue<Prisarix.Core.Data.Point3f>();
                List<Metadata> meta = new List<Metadata>();
                List<PolylineCurve> plines = new List<PolylineCurve>();
                List<PolylineCurve> polygons = new List<PolylineCurve>();
                List<GH_MetaPoint> points = new List<GH_MetaPoint>();
                foreach (var item in geometries)
                {
                    // The box test uses strict inequalities. A feature is kept when at least one
                    // of its points lies strictly inside, so it is not trimmed. The test is
                    // skipped when the filter is off or no box string was given.
                    if (filterNotInArea && inString != String.Empty && item.Points.Where(x => x.X > minLon && x.X < maxLon && x.Y > minLat && x.Y < maxLat).Count() == 0)
                    {
                        continue;
                    }

                    var m = PrisarixGhHelpers.ToMetadata(item.Tags);
                    // A feature with more than one point becomes a curve. The chain is points to
                    // Point3d, Rhino polyline, Prisarix polyline, then ToRhinoCurve, which
                    // projects with the zone and trans0, passing srtm.
                    if (item.Points.Count > 1)
                    {
                        var r = PrisarixGhHelpers.ToRhinoCurve(
                            PrisarixGhHelpers.ToPrisarixPolyline(
                            new Polyline(
                                item.Points.Select(x => x.ToPoint3d()))),
                            zone, trans0, srtm);

                        // Invalid curves are dropped. When the filter is on and a clip curve was
                        // given, curves that CheckInside rejects are dropped too.
                        if (!r.IsValid || (filterNotInArea && clipAsPolyLatLong != null && !PrisarixGhHelpers.CheckInside(clip, r.ToPolyline())))
                            continue;
                        // The tags are stored on the curve's UserDictionary under Key.METADATA_GH,
                        // so they travel with the geometry.
                        r.UserDictionary.Set(Key.METADATA_GH, m);

                        // A closed curve is kept only if the polygon flag is set, and an open one
                        // only if the polyline flag is set. Otherwise the curve is discarded, but
                        // its points still reach vs.
                        if (polygon && r.IsClosed)
                        {
                            polygons.Add(r);
                        }
                        else if (polyline && !r.IsClosed)
                        {
                            plines.Add(r);
                        }
                    }
                    else
                    {
                        // A single-point feature goes to the Point output whatever geometry types
                        // were chosen. It uses the same projection and trans0 as the curves, so
                        // points and curves line up.
                        Prisarix.Core.Data.Point3f oriPt = item.Points.Single();
                        var pt = GeoProjector.LatLongToUTM(oriPt, zone).ToPoint3d();
                        pt.Transform(trans0);
                        if (srtm != null) {
                            var elevation = ElevationExtensions.QueryElevation(srtm, oriPt);
                            pt.Z = elevation;
                        }
                        
                        if (filterNotInArea && clipAsPolyLatLong != null && !PrisarixGhHelpers.CheckInside(clip, pt))
                            continue;
                        var point = new Rhino.Geometry.Point(pt);
                        point.UserDictionary.Set(Key.METADATA_GH, m);
                        points.Add(new GH_MetaPoint(point));
                    }
                    // The tags are converted a second time into meta, once per feature that
                    // reached this point.
                    meta.Add(PrisarixGhHelpers.ToMetadata(item.Tags));
                    foreach (var itemPt in item.Points)
                    {
                        vs.Enqueue(itemPt);
                    }
                }
                DA.SetDataList(0, plines);
                DA.SetDataList(1, polygons);
                DA.SetDataList(2, points);
                // The origin is output whether it was supplied or derived, so downstream
                // components can use the same placement.
                DA.SetData(3, origin);
                // The extent covers every feature that passed the box and clip tests, including
                // closed curves that matched neither output list. If nothing passed, no Clip Box is
                // output.
                if (vs.Count == 0)
                    return;
                // These are the extremes of the kept raw lat/lon points. For example, points
                // (10.1, 50.0) and (10.3, 50.2) give min lon 10.1, min lat 50.0, max lon 10.3 and
                // max lat 50.2.
                float clipMinLon = vs.Select(x => x.X).Min();
                float clipMinLat = vs.Select(x => x.Y).Min();
                float clipMaxLon = vs.Select(x => x.X).Max();
                float clipMaxLat = vs.Select(x => x.Y).Max();
                // The output order is the input box order (min lon, min lat, max lon, max lat), in
                // the invariant culture, so the output can be fed back as the box string.
                string clipOut = string.Join(",", new[] { clipMinLon.ToString(System.Globalization.CultureInfo.InvariantCulture), clipMinLat.ToString(System.Globalization.CultureInfo.InvariantCulture), clipMaxLon.ToString(System.Globalization.CultureInfo.InvariantCulture), clipMaxLat.ToString(System.Globalization.CultureInfo.InvariantCulture) });
                DA.SetData(4, clipOut);
            }
        }

        /// <summary>
        /// The icon bitmap comes from the project resources.
        /// </summary>
        protected override Bitmap Icon => Resource.osmimport;

        /// <summary>
        /// Grasshopper identifies the component type by this GUID in saved definitions. Changing it
        /// leaves existing files unable to find this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{09BD31B1-B630-4E69-8EE6-68CDB4DA2BA8}");
    }
}
