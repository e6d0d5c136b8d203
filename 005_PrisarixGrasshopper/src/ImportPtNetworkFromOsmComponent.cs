/*
 * Imports a public transit network from the project's OSM file and outputs it, together with route
 * curves and stop points in model space. Nothing runs until the import toggle is on.
 * ImportPtNetworkFromOsm.Run then builds the network from the UTM zone, the optional SRTM data and
 * the chosen route types. Route curves and stops are derived from that network afterwards, and
 * each one is tagged with its metadata.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;

namespace Prisarix.Grasshopper
{
    public class ImportPtNetworkFromOsmComponent : GH_BeautifulComponent
    {
        public ImportPtNetworkFromOsmComponent()
          : base("Import PT Network", "Import PT Network", "Import PT Network", PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Input order fixes the indices read below: 0 is the project, 1 the transit-type filter, 2
        /// the elevation toggle and 3 the import toggle.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new GH_DropdownParam(Key.PublicTransitRouteType, "Filter by Transit Types to Import",
                "", "Import PT Network from OSM, with filter", this, new string[0], null, null, false, null, null, true, false, GH_ParamAccess.list, false, true, false));
            // The transit-type filter is optional: with nothing picked or connected an empty list is
            // passed through, and every transit type is imported.
            pManager[1].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Include Elevation", "Include Elevation", "", this, false));
            pManager.AddParameter(new GH_ToggleParam("Toggle to Import", "Toggle", "", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new PublicTransitNetworkParam(), "Public Transport Network", "Public Transport Network", "Public Transport Network", GH_ParamAccess.item);
            pManager.AddCurveParameter("Route Curves", "Route Curves", "Route Curves", GH_ParamAccess.list);
            pManager.AddParameter(new PrisarixPointParam(), "Stops", "Stops", "Stops", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool toggle = false;
            DA.GetData(3, ref toggle);
            // Returning here leaves every output unset.
            if (!toggle) return;

            PrisarixProjectSetting prisarixProject = null;
            DA.GetData(0, ref prisarixProject);
            string osmFilePath = prisarixProject.OsmFilePath;
            (var utmZone, Transform utmVector, Transform reverseUtmVector) = PrisarixGhHelpers.GetUtmVector(prisarixProject.CoordinateReference);

            List<string> routeTypeList = new List<string>();
            DA.GetDataList(1, routeTypeList);

            SRTM.SRTMData srtmData = null;
            bool includeElevation = false;
            DA.GetData(2, ref includeElevation);
            if (includeElevation)
            {
                srtmData = prisarixProject.SrtmData;
            }


            // srtmData is null unless elevation is on, and Run receives it in either case.
            var ptNw = ImportPtNetworkFromOsm.Run(osmFilePath, utmZone, srtmData, routeTypeList.ToArray());

            // assign into output
            DA.SetData(0, prisarixProject);
            DA.SetData(1, ptNw);

            //Get route polyline from PTNW
            (var polylines, var metaDatas) = ptNw.RouterDb.ExtractRoutesToRhinoCurves(utmZone, utmVector, ptNw.RouteMetaDict);
            // polylines and metaDatas are parallel lists: entry i of one belongs to entry i of the
            // other. Curve i therefore gets a clone of metadata i.
            for (int i = 0; i < polylines.Count; i++)
            {
                polylines[i].UserDictionary.Set(Key.METADATA_GH, metaDatas[i].Clone());
            }
            DA.SetDataList(2, polylines);

            (var pts, var att) = PrisarixGhHelpers.ExtractRhinoStopPoints(ptNw, utmZone, utmVector);
            List<GH_MetaPoint> results = new List<GH_MetaPoint>();
            // The stop points and attributes returned by ExtractRhinoStopPoints pair up by index
            // in the same way.
            for (int i = 0; i < pts.Count; i++)
            {
                Rhino.Geometry.Point pt = new Rhino.Geometry.Point(pts[i]);
                if (includeElevation)
                {
                    Point3d newLocation = pt.Location;
                    // The stop is already in model space, so the query also receives the reverse
                    // transform and the zone along with the location. Only Z is replaced.
                    newLocation.Z = PrisarixGhHelpers.QueryElevation(srtmData, pt.Location, reverseUtmVector, utmZone);
                    pt.Location = newLocation;
                }
                pt.UserDictionary.Set(Key.METADATA_GH, att[i].Clone());
                // Stops go out as GH_MetaPoint so that their metadata travels with the geometry.
                results.Add(new GH_MetaPoint(pt));
            }
            DA.SetDataList(3, results);
        }

        protected override Bitmap Icon
        {
            get
            {
                return PrisarixIcon.PT_Import;
            }
        }

        public override Guid ComponentGuid
        {
            // This GUID stays fixed so that saved definitions can find this component.
            get { return new Guid("0E6E3936-B2A1-4C45-A382-086D94997D90"); }
        }
    }
}
