/*
 * Converts between a geographic bound string and a rectangle curve in model space, in whichever
 * direction the inputs ask for, and passes a coordinate reference out with the result. Given a
 * bound string, it builds the rectangle from the four values and projects it to a curve through
 * PrisarixGhHelpers. Given a curve, it converts the corners of the curve's bounding box to
 * latitude and longitude and writes a new bound string. Giving both inputs only raises a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.UserAuth;
using Prisarix.Core.Process;
using Prisarix.Core.Data;
using System.Diagnostics;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Prisarix.Grasshopper
{
    public class ProjectGeoBoundComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public ProjectGeoBoundComponent() : base("Project Geographic Boundary", "ProjBound", "Project geographic boundary", PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
            pManager.AddCurveParameter("Geometry", "Geometry", "Geometry", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
            pManager.AddCurveParameter("Geometry", "Geometry", "Geometry", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());

        }
        protected override void Solve(IGH_DataAccess DA)
        {
            // Default reference, used as the output when no reference is connected and only a
            // bound or no input is given.
            var crs = new WorldOrigin();
            Rhino.Geometry.Curve crv = null;
            string bound = string.Empty;
            // Both inputs at once are ambiguous. With neither input, both branches below are
            // skipped, and the empty bound, null curve and default reference are output.
            if (DA.GetData(0, ref bound) && DA.GetData(1, ref crv)){
                Warning("Input either bound or geometry");
                return;
            }
            if (DA.GetData(0, ref bound))
            {
                // The string is read as comma-separated north, south, east and west values, parsed
                // with the invariant culture so that a dot is always the decimal separator.
                var minMax = bound.Split(',').Select(x => Convert.ToSingle(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                var northBound = minMax[0];
                var southBound = minMax[1];
                var eastBound = minMax[2];
                var westBound = minMax[3];
                if (!DA.GetData(2, ref crs))
                {
                    // Without a reference input, one is built from the bound's west, south and
                    // east values.
                    crs = new WorldOrigin(westBound, southBound, eastBound);
                }
                var utmOrientation = PrisarixGhHelpers.GetUtmVector(crs);
                var utmCode = utmOrientation.Item1;
                var toUtm = utmOrientation.Item2;
                var toWorld = utmOrientation.Item3;
                // Corners use longitude as X and latitude as Y, and the outline is closed by
                // repeating the first point.
                var br = new Polyline(new List<Prisarix.Core.Data.Point3f>() {
                    new Prisarix.Core.Data.Point3f(westBound, northBound, 0),
                    new Prisarix.Core.Data.Point3f(eastBound, northBound, 0),
                    new Prisarix.Core.Data.Point3f(eastBound, southBound, 0),
                    new Prisarix.Core.Data.Point3f(westBound, southBound,0),
                    new Prisarix.Core.Data.Point3f(westBound, northBound, 0)
                });
                crv = PrisarixGhHelpers.ToRhinoCurve(br, utmCode, toUtm, null);
            }
            // Reads the curve input again; when only a bound was given this returns false, so the
            // curve built above is kept and output.
            if (DA.GetData(1, ref crv))
            {
                if (!DA.GetData(2, ref crs))
                {
                    Error("Coordinate Reference is required when projecting curve to bounds!");
                    return;
                }
                // The Max and Min corners of the bounding box are each moved by the third
                // transform from GetUtmVector, then converted from UTM to latitude and longitude
                // with the same UTM code.
                var br = crv.GetBoundingBox(true).Max;
                var bl = crv.GetBoundingBox(true).Min;
                var utmOrientation = PrisarixGhHelpers.GetUtmVector(crs);
                var utmCode = utmOrientation.Item1;
                var toUtm = utmOrientation.Item2;
                var toWorld = utmOrientation.Item3;

                br.Transform(toWorld);
                var latlongb = Prisarix.Core.Process.GeoProjector.UTMToLatLong(br.X, br.Y, utmCode);
                var north = latlongb.latitude;
                var east = latlongb.longitude;

                bl.Transform(toWorld);
                latlongb = Prisarix.Core.Process.GeoProjector.UTMToLatLong(bl.X, bl.Y, utmCode);
                var south = latlongb.latitude;
                var west = latlongb.longitude;
                bound = GeoProcessing.GetBoundString(north, south, east, west);
            }

            DA.SetData(0, bound);
            DA.SetData(1, crv);
            DA.SetData(2, crs);
        }

        #region icon
        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_GeoProjectComponent;
        public override Guid ComponentGuid => new Guid("61e35e53-6ddc-4674-adc5-0570aa9f20ce");
        #endregion
    }
}
