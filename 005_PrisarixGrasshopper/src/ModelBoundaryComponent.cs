using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Prisarix.Core.Process;
using Rhino;

namespace Prisarix.Grasshopper
{
    public class ModelBoundaryComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public ModelBoundaryComponent()
          : base("Model Boundary", "Model Boundary",
              "Model Boundary",
              PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Primary origin cave", "Primary origin cave", "Primary origin cave", GH_ParamAccess.list);
            pManager.AddParameter(new ModeParam(this, null, null, false, null, false));
            pManager.AddNumberParameter("Grid size", "Grid size", "Grid size", GH_ParamAccess.item);
            pManager.AddTextParameter("Crs", "Crs", "UTM zone identifier (e.g. '16N'). Leave empty to auto-detect from cave location.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Secondary polygons", "Secondary polygons", "Secondary polygons", GH_ParamAccess.list);
            pManager.AddPointParameter("Butterfly centers", "Butterfly centers", "Butterfly centers", GH_ParamAccess.list);
            pManager.AddNumberParameter("Center X", "Center X", "Center X", GH_ParamAccess.item);
            pManager.AddNumberParameter("Center Y", "Center Y", "Center Y", GH_ParamAccess.item);
            pManager.AddNumberParameter("Center Lat", "Center Lat", "Center Lat", GH_ParamAccess.item);
            pManager.AddNumberParameter("Center Lon", "Center Lon", "Center Lon", GH_ParamAccess.item);
        }

        /// <summary>
        /// Captured once, when the component is constructed, from whatever document is active then;
        /// the grid loop below reads the active document's tolerance again on every test instead.
        /// </summary>
        double rq = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void Solve(IGH_DataAccess DA)
        {
            var points = new List<Point3d>();
            var cave = "";
            double S = Double.NaN;
            string crs = "";

            // Collect data from inputs
            DA.GetDataList(0, points);
            DA.GetData(1, ref cave);
            DA.GetData(2, ref S);
            string inputCrs = "";
            DA.GetData(3, ref inputCrs);
            // Item1 is the UTM zone string passed to UTMToLatLong, and Item3 is the transform
            // applied to the box corners before they are projected to geographic coordinates.
            var crsInfo = PrisarixGhHelpers.GetUtmVector(inputCrs);
            crs = crsInfo.Item1;
            Transform invTrans = crsInfo.Item3;

            // Secondary polygons
            var size = 780 * 2;
            var entornos = new List<Curve>();
            var secondary = new List<Curve>();
            foreach (var p in points)
            {
                // Each origin gets an inner circle of radius 1560 that excludes grid points, and
                // an outer circle of radius 3120 that sets the study extent.
                entornos.Add(new ArcCurve(new Circle(p, size)));
                secondary.Add(new ArcCurve(new Circle(p, size * 2)));
            }

            Curve[] unionEntornos = Curve.CreateBooleanUnion(entornos, rq);

            // An empty origin list makes secondary[0] throw, so at least one origin point is
            // required.
            BoundingBox box = secondary[0].GetBoundingBox(true);
            for (int i = 1; i < secondary.Count; i++)
            {
                box.Union(secondary[i].GetBoundingBox(true));
            }

            Point3d[] pts = new Point3d[5];
            pts[0] = new Point3d(box.Min.X, box.Min.Y, 0);
            pts[1] = new Point3d(box.Max.X, box.Min.Y, 0);
            pts[2] = new Point3d(box.Max.X, box.Max.Y, 0);
            pts[3] = new Point3d(box.Min.X, box.Max.Y, 0);
            pts[4] = pts[0];

            var crv = new PolylineCurve(pts);


            var min = box.Min;
            var max = box.Max;

            var puntosButterfly = new List<Point3d>();

            // Get distances
            var dx = max.X - min.X;
            var dy = max.Y - min.Y;

            // Span covered by whole divisions
            var xn = Math.Floor(dx / S) * S;
            var yn = Math.Floor(dy / S) * S;

            // New mins
            var xm = ((max.X + min.X) - xn) / 2;
            var ym = ((max.Y + min.Y) - yn) / 2;

            // S must be positive and not NaN. Zero or a negative value is rejected here, and with
            // NaN no point is produced.
            if (S <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Grid size must be greater than zero.");
                return;
            }
            for (double x = xm; x <= max.X; x += S)
            {
                for (double y = ym; y <= max.Y; y += S)
                {
                    var pt = new Point3d(x, y, 0);

                    // Points on or near the box edge are rejected, because only strictly Inside
                    // counts.
                    if (crv.Contains(pt, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside)
                    {
                        // A grid point is kept only if it lies outside every inner circle, so the
                        // points fill the ring between the inner and outer areas.
                        if (!unionEntornos.Any(u => u.Contains(pt, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside))
                        {
                            puntosButterfly.Add(pt);
                        }

                    }
                }
            }

            // The box centre in model coordinates, then moved to UTM and projected to latitude and
            // longitude; each is rounded to six decimals.
            var center = box.Center;
            DA.SetDataList(0, unionEntornos);
            DA.SetDataList(1, puntosButterfly);
            DA.SetData(2, Math.Round(center.X, 6));
            DA.SetData(3, Math.Round(center.Y, 6));
            center.Transform(invTrans);
            var (centerLat, centerLon) = GeoProjector.UTMToLatLong(center.X, center.Y, crs);
            DA.SetData(4, Math.Round(centerLat, 6));
            DA.SetData(5, Math.Round(centerLon, 6));
        }

        /// <summary>
        /// Component icon.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("7ddc4ccb-934f-405b-8f4f-4fe5c815e501"); }
        }
    }
}
