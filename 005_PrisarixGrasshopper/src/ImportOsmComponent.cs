/*
 * Reads the OSM file named in the project setting, picks features by tag and geometry type, and
 * turns them into Rhino curves and points in the project's UTM-based model space. Solve does
 * nothing until the import toggle is on. It then opens the file as PBF or XML by its suffix, turns
 * the picked geometry types into a type filter plus two flags, and queries the source. Each
 * multi-point feature becomes a PolylineCurve and goes to the closed or the open output according
 * to the flags, and each single-point feature becomes a point that carries its metadata. Elevation
 * comes from the project's SRTM data only when that toggle is set.
 */
using Grasshopper.Kernel;
using OsmSharp.Streams;
using Rhino.Collections;
using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    /// <summary>
    ///  ImportOsmComponent - Grasshopper component that imports OSM features as curves and points, filtered by tags and geometry types, with optional SRTM elevation.
    /// </summary>
    public class ImportOsmComponent : GH_BeautifulComponent
    {
        public ImportOsmComponent()
          : base("Import OSM", "Import OSM", "Import OSM", PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        {
        }


        public override GH_Exposure Exposure => GH_Exposure.tertiary;


        /// <summary>
        /// Registration order fixes the indices Solve reads: 0 is the project setting, 1 the
        /// feature tags, 2 the geometry types as a list, 3 the elevation toggle and 4 the import
        /// toggle.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new OsmFeatureParam(this));
            pManager.AddParameter(new GeoTypeParam(this), "GeoType", "T",
                "GeoType", GH_ParamAccess.list);
            pManager.AddParameter(new GH_ToggleParam("Include Elevation", "Include Elevation", "Include Elevation", this, false));
            pManager.AddParameter(new GH_ToggleParam("Toggle to Import", "Toggle to Import", "Toggle to Import", this, false));
        }

        /// <summary>
        /// Output indices: 0 passes the project setting through, 1 holds open curves, 2 closed
        /// curves and 3 points.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // general 
            pManager.AddParameter(new ProjectSettingParam());

            pManager.AddGeometryParameter("Streets", "Streets", "Streets", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Closed Curve", "Closed Curve", "Closed Curve", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Points", "Points", "Points", GH_ParamAccess.list);
        }


        protected override void Solve(IGH_DataAccess DA)
        {
            bool toggle = false;
            DA.GetData(4, ref toggle);
            // With the toggle off, the method returns before touching the file and sets no
            // outputs.
            if (!toggle) return;


            PrisarixProjectSetting prisarixProject = null;
            DA.GetData(0, ref prisarixProject);
            string osmFilePath = prisarixProject.OsmFilePath;

            List<string> tags = new List<string>();

            List<string> geoTypes = new List<string>();

            bool includingAreaLines = false;
            bool includingClosedCurve = false;

            SRTM.SRTMData srtmData = null;
            bool includeElevation = false;
            DA.GetData(3, ref includeElevation);
            if (includeElevation)
            {
                // srtmData stays null otherwise. Both the curve conversion and the point branch
                // receive it, and the point branch skips the elevation query when it is null.
                srtmData = prisarixProject.SrtmData;
            }

            DA.GetDataList(1, tags);
            DA.GetDataList(2, geoTypes);



            IEnumerable<OsmGeometry> osmGeos = null;
            using (FileStream fileStream = new FileInfo(osmFilePath).OpenRead())
            {
                OsmStreamSource source = null;
                // The suffix picks the reader. A path that matches neither constant leaves source
                // null.
                if (osmFilePath.EndsWith(Prisarix.Core.Data.Key.OSM_SUFFIX_PBF))
                {
                    source = new PBFOsmStreamSource(fileStream);
                }
                else if (osmFilePath.EndsWith(Prisarix.Core.Data.Key.OSM_SUFFIX_XML))
                {
                    source = new XmlOsmStreamSource(fileStream);
                }

                List<GeometryType> geometryTypes = null;

                // The last GeoTypes entry selects everything: both flags are set and geometryTypes
                // stays null, so the query below gets null as its type filter.
                if (geoTypes.Contains(Key.GeoTypes[Key.GeoTypes.Count - 1]))
                {
                    includingAreaLines = true;
                    includingClosedCurve = true;
                }
                else
                {
                    geometryTypes = new List<GeometryType>();
                    // The second-to-last GeoTypes entry requests closed curves. Closed curves are
                    // stored as Polyline too, so the open/closed split is made later from the
                    // converted curve.
                    if (geoTypes.Contains(Key.GeoTypes[Key.GeoTypes.Count - 2]))
                    {
                        includingClosedCurve = true;
                        // Parsing the enum's own name gives back GeometryType.Polyline, so this
                        // adds exactly that value.
                        geometryTypes.Add(
                            (GeometryType)Enum.Parse(typeof(GeometryType), GeometryType.Polyline.ToString()));
                    }

                    // Open lines add Polyline again. If closed curves are also selected, the
                    // list holds a duplicate entry, and the flags decide which results are kept.
                    if (geoTypes.Contains(GeometryType.Polyline.ToString()))
                    {
                        includingAreaLines = true;
                        geometryTypes.Add(
                            (GeometryType)Enum.Parse(typeof(GeometryType), GeometryType.Polyline.ToString()));
                    }

                    // Points need no flag, because single-point features reach the points output
                    // whatever the flags are.
                    if (geoTypes.Contains(GeometryType.Point.ToString()))
                    {
                        geometryTypes.Add(
                        (GeometryType)Enum.Parse(typeof(GeometryType), GeometryType.Point.ToString()));
                    }


                }


                // Tags and types are passed as arrays, and the middle argument is null. For
                // example, picking only Polyline gives geometryTypes [Polyline], with
                // includingAreaLines true and includingClosedCurve false. Any closed rings that
                // come back are then dropped below, and only open lines reach Streets.
                osmGeos = source.GetFeautreByType(tags.ToArray(), null, geometryTypes?.ToArray());

                (var utmZone, Transform utmVector, Transform reverseUtmVector) = PrisarixGhHelpers.GetUtmVector(prisarixProject.CoordinateReference);

                // The three result lists match output indices 1, 2 and 3.
                List<PolylineCurve> resultStreets = new List<PolylineCurve>();
                List<PolylineCurve> resultPolylines = new List<PolylineCurve>();
                List<GH_MetaPoint> resultPoints = new List<GH_MetaPoint>();
                // The loop and the outputs sit inside the using block, so the file stream is still
                // open while osmGeos is enumerated.
                foreach (var osmGeo in osmGeos)
                {
                    // Metadata is built once per feature and attached to whichever geometry that
                    // feature produces.
                    var geoMetaData = osmGeo.Tags.ToMetadata();

                    // Two or more points make a curve, and anything else is handled as a single
                    // point.
                    if (osmGeo.Points.Count > 1)
                    {
                        Polyline polyline = new Polyline(osmGeo.Points.Select(pt => pt.ToPoint3d()));

                        // ToRhinoCurve receives the zone, the UTM-to-model transform and the
                        // optional SRTM data.
                        PolylineCurve curve = polyline.ToPrisarixPolyline().ToRhinoCurve(utmZone, utmVector, srtmData);

                        // Invalid curves are skipped before metadata is set, so they reach no
                        // output.
                        if (!curve.IsValid) continue;
                        curve.UserDictionary.Set(Key.METADATA_GH, geoMetaData);

                        // A curve goes to at most one list. Closed curves need
                        // includingClosedCurve and open curves need includingAreaLines, and a
                        // curve whose flag is off is dropped.
                        if (includingClosedCurve && (curve.IsClosed == true))
                        {
                            resultPolylines.Add(curve);
                        }
                        else if (includingAreaLines && (curve.IsClosed == false))
                        {
                            resultStreets.Add(curve);
                        }
                    }
                    else
                    {
                        // Single throws when Points is empty, so this branch expects exactly one
                        // point.
                        var latLon = osmGeo.Points.Single();

                        // A point takes the same path as the curves: from lat/lon to UTM in the
                        // project's zone, then through utmVector into model space.
                        Point3d point3d = GeoProjector.LatLongToUTM(latLon, utmZone).ToPoint3d();
                        point3d.Transform(utmVector);

                        if (srtmData != null)
                        {
                            // Elevation is looked up from the original lat/lon and replaces Z
                            // rather than being added to it.
                            float elevation = ElevationExtensions.QueryElevation(srtmData, latLon);
                            point3d.Z = elevation;

                        }

                        Rhino.Geometry.Point resultPoint = new Rhino.Geometry.Point(point3d);
                        resultPoint.UserDictionary.Set(Key.METADATA_GH, geoMetaData);

                        // Wrapping the point in GH_MetaPoint lets its metadata travel with it.
                        resultPoints.Add(new GH_MetaPoint(resultPoint));
                    }
                }
                // Outputs are set only after every feature has been processed.
                DA.SetData(0, prisarixProject);
                DA.SetDataList(1, resultStreets);
                DA.SetDataList(2, resultPolylines);
                DA.SetDataList(3, resultPoints);
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return PrisarixIcon.OSM_Import;
            }
        }

        public override Guid ComponentGuid
        {
            // This GUID must stay fixed, because Grasshopper uses it to match saved definitions to
            // this component.
            get { return new Guid("365344B8-23BE-49F1-BE5A-5220B1F08FF4"); }
        }

    }
}
