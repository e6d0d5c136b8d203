/*
 * Turns one geometry input into a routing bias. A point, the center of a polyline curve, or the
 * area centroid of a mesh is moved by the coordinate reference's fromOrigin transform and
 * projected from UTM to longitude/latitude. The result is packed with the distance change and mode
 * into a BiasedRoutingElement. The coordinate reference is passed to output 2 unchanged before any
 * geometry check, so it arrives even when the geometry is missing or invalid. The three geometry
 * cases are tested one after another, not as alternatives, and each writes the same outputs 0 and
 * 1.
 */
using Rhino.UI;
using ProjectSetup;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Core.Process;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Prisarix.UserAuth;
using System.Buffers;
using Point3f = Prisarix.Core.Data.Point3f;

namespace Prisarix.Grasshopper
{
    public class BiasedRoutingElementsComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quinary;

        public BiasedRoutingElementsComponent()
          : base("Route Biases", "Route Biases", "Route Biases", PrisarixDefault.Category, PrisarixDefault.SubCateogryCreateEdit)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "Geometries", "Geometries", GH_ParamAccess.item);
            pManager.AddNumberParameter("Equivalent Distance Change", "Equivalent Distance Change", "Equivalent change in the perceived distance (+/- meter) for each element on the street segment.", GH_ParamAccess.item);

            // The mode list offers only the first two entries of Key.ModeOptions; SolveInstance
            // maps the chosen text back to its index in the full list.
            pManager.AddParameter(new ModeParam(this, null, null, false, Key.ModeOptions.Take(2).ToList(), false));
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new RoutingBiasParam());
            pManager.AddPointParameter("Point", "Point", "Point", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_GeometricGooWrapper geometryWrapper = null;
            // NaN stays as the distance change when input 1 yields nothing, because a failed
            // GetData leaves the variable as it was.
            double deltaDistance = Double.NaN;
            string inputModeString = string.Empty;

            DA.GetData(0, ref geometryWrapper);
            DA.GetData(1, ref deltaDistance);
            DA.GetData(2, ref inputModeString);
            // IndexOf gives -1 for text that is not in Key.ModeOptions, and that -1 is passed on
            // as the mode unchanged.
            int mode = Key.ModeOptions.IndexOf(inputModeString);

            WorldOrigin wo = new WorldOrigin();
            DA.GetData(3, ref wo);

            // utm, toMeter and fromOrigin all come from the same coordinate reference and are used
            // together in every branch below.
            var (utm, toMeter, fromOrigin) = PrisarixGhHelpers.GetUtmVector(wo);

            DA.SetData(2, wo); // output original unchanged; client must do fromOriginTranslation matrix (like point transform)

            if (geometryWrapper is null || !geometryWrapper.IsValid) return;

            // ---------- POINT ----------
            if (PrisarixGhHelpers.TryGetPoint3dFromWrapper(geometryWrapper, out var pt))
            {
                pt.Transform(fromOrigin);
                var latLong = GeoProjector.UTMToLatLong(pt.X, pt.Y, utm);
                // Longitude goes to X and latitude to Y, both narrowed to float.
                var point = new Point3f
                {
                    X = (float)latLong.longitude,
                    Y = (float)latLong.latitude,
                };

                DA.SetData(0, new BiasedRoutingElement(point, deltaDistance, mode));

                // The point was taken to UTM by fromOrigin and toMeter takes it back, so the point
                // output is the model point.
                pt.Transform(toMeter);
                DA.SetData(1, pt);
            }

            // ---------- CURVE ----------
            if (PrisarixGhHelpers.TryGetCurveFromWrapper(geometryWrapper, out var curve))
            {
                // Only curves that are exactly a polyline are accepted; any other curve stops the
                // solve with a warning, so the mesh case below is not reached either.
                if (!curve.TryGetPolyline(out var poly))
                {
                    this.Warning("Input curve must be polyline!");
                    return;
                }

                // The polyline's center point stands for the whole curve in the bias element and
                // in the point output.
                pt = poly.CenterPoint();
                pt.Transform(fromOrigin);
                var latLong = GeoProjector.UTMToLatLong(pt.X, pt.Y, utm);
                var point = new Point3f
                {
                    X = (float)latLong.longitude,
                    Y = (float)latLong.latitude,
                };
                DA.SetData(0, new BiasedRoutingElement(point, deltaDistance, mode));

                pt.Transform(toMeter);
                DA.SetData(1, pt);
            }

            // ---------- MESH ----------
            if (PrisarixGhHelpers.TryGetMeshFromWrapper(geometryWrapper, out var mesh))
            {
                // A mesh is reduced to its area centroid, which then follows the same projection
                // steps as the point case.
                pt = AreaMassProperties.Compute(mesh).Centroid;
                pt.Transform(fromOrigin);
                var latLong = GeoProjector.UTMToLatLong(pt.X, pt.Y, utm);
                var point = new Point3f
                {
                    X = (float)latLong.longitude,
                    Y = (float)latLong.latitude,
                };
                DA.SetData(0, new BiasedRoutingElement(point, deltaDistance, mode));

                pt.Transform(toMeter);
                DA.SetData(1, pt);
            }
        }


        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_BiasElementComponent;

        public override Guid ComponentGuid => new Guid("D1D75B0F-B37D-4E2C-BB77-BBF5ACE6E8B9");
    }
}
