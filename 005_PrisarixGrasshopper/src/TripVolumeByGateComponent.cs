/*
 * Works out how much road volume passes through each gate point. Road curves go into an RTree
 * keyed by their list index. For each gate, the roads whose bounding boxes meet a 300-unit sphere
 * are gathered, and the nearest of them sets the direction for a straight gate curve drawn across
 * it, perpendicular in plan. Each gathered road that the gate curve crosses, and that runs within
 * 40 degrees of parallel or antiparallel to that nearest road, adds its volume to the gate. Gate
 * curves and volumes come out in gate order, and the counted road curves are grouped into one
 * branch per gate index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Eto.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Grasshopper component that fills gate curves, counted road curves and summed volumes in a
    /// single Solve pass.
    /// </summary>
    public class TripVolumeByGateComponent : GH_BeautifulComponent
    {
        // Constructor
        public TripVolumeByGateComponent() : base(
               "Trip Volumes By Gate",
               "Trip Volumes By Gate",
               "Trip Volumes By Gate",
               PrisarixDefalut.Category,
               PrisarixDefalut.SubCategoryMobility)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Road Centerlines", "Roads", "Road Centerlines", GH_ParamAccess.list);
            // Volumes are read by the same index as the road centerlines, so this list must follow
            // the road order and be at least as long as the road list.
            pManager.AddNumberParameter("Road Volumes", "Road Volumes", "Road Volumes", GH_ParamAccess.list);
            pManager.AddPointParameter("Gates", "Gates", "Gates", GH_ParamAccess.list);
            // Half the gate length: the gate curve reaches this far on each side of the gate
            // point.
            pManager.AddNumberParameter("Orthoganlity (m)", "Orthoganlity (m)", "Orthoganlity (m)", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Gate Curves", "Gate Curves", "Gate Curves", GH_ParamAccess.list);
            // Tree output: branch {i} holds the roads counted for gate i.
            pManager.AddCurveParameter("Gate Trips", "Roads", "Gate Trips", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Gate Flow Volumes", "Gate Flow Volumes", "Gate Flow Volumes", GH_ParamAccess.list);

        }

        protected override void Solve(IGH_DataAccess DA)
        {
            List<Rhino.Geometry.Curve> roadLines = new List<Rhino.Geometry.Curve>();
            List<double> flowUnits = new List<double>();
            List<Rhino.Geometry.Point3d> testSectionPoints = new List<Rhino.Geometry.Point3d>();

            // Used below as the gate half-length; it starts as NaN until input 3 supplies a value.
            double xxx = double.NaN;

            DA.GetDataList(0, roadLines);
            DA.GetDataList(1, flowUnits);
            DA.GetDataList(2, testSectionPoints);
            DA.GetData(3, ref xxx);

            // create rTree of road bounding boxes, data orgnize in list
            Rhino.Geometry.RTree tree = new Rhino.Geometry.RTree();
            // Each box is stored with the road's list index as its id, so search hits map straight
            // back into roadLines and flowUnits.
            for (int i = 0; i < roadLines.Count; i++)
            {
                tree.Insert(roadLines[i].GetBoundingBox(true), i);
            }

            List<Rhino.Geometry.Curve> testSection = new List<Rhino.Geometry.Curve>();
            DataTree<Rhino.Geometry.Curve> trips = new DataTree<Rhino.Geometry.Curve>();
            List<double> flowVolume = new List<double>();

            for (int i = 0; i < testSectionPoints.Count; i++)
            {
                List<int> indexes = new List<int>();

                Rhino.Geometry.Point3d testPt = testSectionPoints[i];
                Rhino.Geometry.Vector3d thisVector;
                // The 300-unit search radius is measured against the roads' bounding boxes.
                Rhino.Geometry.Sphere BSphere = new Rhino.Geometry.Sphere(testPt, 300);

                // The callback collects every road id whose box meets the sphere, in the order the
                // tree reports them.
                tree.Search(BSphere, (sender, args) =>
                {
                    {
                        indexes.Add(args.Id);
                    }
                    ;
                });

                //closest as initial

                if (indexes.Count == 0)
                {
                    // No road is near this gate. No branch is added to the trips tree for it, so
                    // branch paths can skip gate indices.
                    testSection.Add(null);
                    flowVolume.Add(0);
                    continue;
                }
                // Starting from MaxValue means the first candidate always becomes the closest.
                // Later ties keep the earlier road.
                double tempDis = double.MaxValue;
                int closestIndex = -1;

                foreach (var item in indexes)
                {
                    Rhino.Geometry.Polyline polylineItem;
                    // Roads that convert to a polyline use it; other curves use their own
                    // closest point.
                    Rhino.Geometry.Point3d result;
                    if (roadLines[item].TryGetPolyline(out polylineItem))
                    {
                        result = polylineItem.ClosestPoint(testPt);
                    }
                    else
                    {
                        double tParam;
                        roadLines[item].ClosestPoint(testPt, out tParam);
                        result = roadLines[item].PointAt(tParam);
                    }
                    double m = testPt.DistanceTo(result);

                    if (m < tempDis)
                    {
                        tempDis = m;
                        closestIndex = item;
                    }
                }

                // The direction comes from the road's start-to-end chord, not its local tangent,
                // so a curved road is judged by its overall heading.
                Rhino.Geometry.Vector3d refLine = roadLines[closestIndex].PointAtEnd - roadLines[closestIndex].PointAtStart;
                // Rotating the chord 90 degrees in plan drops Z. For example, a chord (3,4,0)
                // gives (4,-3,0), which unitizes to (0.8,-0.6,0).
                Rhino.Geometry.Vector3d refVertical = new Rhino.Geometry.Vector3d(refLine.Y, -refLine.X, 0);
                if (!refVertical.Unitize())
                {
                    // A road with a vertical or zero-length chord cannot be unitized. A null
                    // curve and a zero volume keep the outputs aligned with the gate inputs.
                    testSection.Add(null);
                    flowVolume.Add(0);
                    continue;
                }

                Rhino.Geometry.Point3d point1 = testPt + refVertical * xxx;
                Rhino.Geometry.Point3d point2 = testPt - refVertical * xxx;
                // With that unit vector and a half-length of 10, the gate runs from
                // testPt+(8,-6,0) to testPt-(8,-6,0), a 20-unit line centred on the gate.
                PolylineCurve cuver = new PolylineCurve(new List<Rhino.Geometry.Point3d>() { point1, point2 });
                testSection.Add(cuver);

                double testSectionVol = 0;

                for (int j = 0; j < indexes.Count; j++)
                {
                    // Only roads from this gate's sphere search are tested, so a longer gate never
                    // picks up roads outside that search. The crossing test uses the active
                    // document's absolute tolerance.
                    if (Rhino.Geometry.Intersect.Intersection.CurveCurve(cuver, roadLines[indexes[j]], RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance).Count > 0)
                    {
                        Rhino.Geometry.Vector3d loopRefLine = roadLines[indexes[j]].PointAtEnd - roadLines[indexes[j]].PointAtStart;
                        thisVector = loopRefLine;
                        // The angle is taken against the nearest road's chord. Because the closest
                        // road matches itself at 0 degrees, it is counted whenever the gate
                        // crosses it.
                        double degree = GetVectorAngle(thisVector, refLine, true);

                        // Both near-parallel and near-antiparallel roads count, so road direction
                        // does not matter. For example, 174 degrees passes and 90 degrees does
                        // not.
                        if (degree < 40 || degree > 140)
                        {
                            trips.Add(roadLines[indexes[j]], new global::Grasshopper.Kernel.Data.GH_Path(i));
                            testSectionVol += flowUnits[indexes[j]];
                        }
                    }
                }

                // One volume per gate, so flowVolume stays index-aligned with testSection and with
                // the gate input.
                flowVolume.Add(testSectionVol);
            }

            // The gate curve list may contain nulls for gates that were skipped.
            DA.SetDataList(0, testSection);
            DA.SetDataTree(1, trips);
            DA.SetDataList(2, flowVolume);
        }

        //Get Vector Degree
        private double GetVectorAngle(Rhino.Geometry.Vector3d a, Rhino.Geometry.Vector3d b, bool degree)
        {
            int col;
            // Accumulates the dot product of a and b, then their squared lengths, over the X, Y
            // and Z components.
            double c = 0;
            for (col = 0; col < 3; col++)
            {
                c += a[col] * b[col];
            }
            double d_a = 0, d_b = 0;
            for (col = 0; col < 3; col++)
            {
                d_a += a[col] * a[col];
                d_b += b[col] * b[col];
            }
            double sita;
            double dis = 0;
            dis = Math.Sqrt(d_a * d_b);
            // c/dis is the cosine of the angle, and Acos returns 0 to π. For example, a=(1,0,0)
            // and b=(1,1,0) give 1/√2, which is 45 degrees.
            sita = Math.Acos(c / dis); //计算夹角
            if (degree)
            {
                // The constant is 180/π, so the degree result ranges from 0 to 180.
                sita *= 57.29577951308232;//弧度转化为角度
            }
            return sita;
        }

        /// <summary>
        /// The icon is fetched by resource name from the project's resource manager.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => ((System.Drawing.Bitmap)(Prisarix.Grasshopper.Properties.Resources.ResourceManager.GetObject("icon_trip_volume_by_gate")));

        public override Guid ComponentGuid
        {
            // This fixed GUID identifies the component type in saved Grasshopper definitions.
            get { return new Guid("{A220CC6B-03EB-4621-A968-8D3C6B99A602}"); }
        }
    }
}
