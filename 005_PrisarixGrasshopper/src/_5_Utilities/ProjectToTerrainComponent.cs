/*
 * Drops points, curves and meshes onto SRTM terrain elevation around a UTM world origin. Solve
 * takes the zone and the origin transform from the coordinate input and passes both, with the
 * terrain data, to QueryElevation for every sampled location. Points take the terrain height
 * directly. Curves are either moved as a whole or rebuilt vertex by vertex, depending on the
 * Floating toggle. Meshes are moved so their lowest vertices meet the terrain. The output keeps
 * one entry per input, null where an item is invalid or cannot be handled, so list positions still
 * match.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using SRTM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Prisarix.Core.Process;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper._5_Utilities
{
    public class ProjectToTerrainComponent : GH_BeautifulComponent
    {
        public ProjectToTerrainComponent() : base(
            "Project To Terrain (WIP)",
            "Project To Terrain (WIP)",
            "Project To Terrain (WIP)",
            PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geometry", "Geometry", GH_ParamAccess.list);
            pManager.AddParameter(new TerrainDataParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddParameter(new GH_ToggleParam("Floating", "Floating", "Floating", this, true));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geometry", "Geometry", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var wrappers = new List<GH_GeometricGooWrapper>();
            SRTMData terrainData = null;

            DA.GetDataList(0, wrappers);
            DA.GetData(1, ref terrainData);

            // The origin defaults to a new WorldOrigin when the input is missing, and it is passed
            // straight to output 1.
            WorldOrigin worldOrigin = new WorldOrigin();
            DA.GetData(2, ref worldOrigin);
            var utm = PrisarixGhHelpers.GetUtmVector(worldOrigin);
            string utmZone = utm.Item1;
            Transform vectorFromOrigin = utm.Item3;

            DA.SetData(1, worldOrigin);

            bool floating = true;
            DA.GetData(3, ref floating);

            // --- Fast path: nothing valid at all ---
            int invalidCount = wrappers.Count(w => w == null || !w.IsValid);
            // An empty geometry list also stops here, since zero invalid items equals zero items.
            if (invalidCount == wrappers.Count)
            {
                Warning("Please input Prisarix Terrain first.");
                return;
            }

            var projected = new List<GeometryBase>();

            foreach (var wrapper in wrappers)
            {
                if (wrapper == null || !wrapper.IsValid)
                {
                    projected.Add(null);
                    continue;
                }

                // --- Point (Point, Location, PointOnCurve, any GH_Point wrapper) ---
                if (PrisarixGhHelpers.TryGetPoint3dFromWrapper(wrapper, out Point3d p))
                {
                    float z = PrisarixGhHelpers.QueryElevation(terrainData, p, vectorFromOrigin, utmZone);
                    p.Z = z;
                    projected.Add(new Point(p));
                    continue;
                }

                // --- Curve ---
                if (PrisarixGhHelpers.TryGetCurveFromWrapper(wrapper, out Curve c))
                {
                    Curve temp = c.DuplicateCurve();
                    // Only curves that convert to a polyline are projected; any other curve gives
                    // null.
                    if (!temp.TryGetPolyline(out Polyline pl))
                    {
                        projected.Add(null);
                        continue;
                    }
                    List<float> zValue = pl.Select(pt => PrisarixGhHelpers.QueryElevation(terrainData, pt, vectorFromOrigin, utmZone)).ToList();

                    // Floating keeps the shape and moves the whole curve so its first vertex sits
                    // at the lowest terrain sample. Example: a first vertex at z 5 with samples
                    // 12, 9 and 15 moves up by 4, to z 9.
                    if (floating)
                    {
                        float minZ = zValue.Min();
                        temp.Translate(new Vector3d(0, 0, minZ - pl[0].Z));
                    }
                    else
                    {
                        // Otherwise each vertex takes the terrain height below it, and the result
                        // is a polyline curve.
                        for (int i = 0; i < zValue.Count; i++)
                        {
                            Point3d newP = pl[i];
                            newP.Z = zValue[i];
                            pl[i] = newP;
                        }
                        temp = pl.ToPolylineCurve();
                    }
                    projected.Add(temp);
                    continue;
                }

                // --- Mesh ---
                if (PrisarixGhHelpers.TryGetMeshFromWrapper(wrapper, out Mesh m))
                {
                    Mesh temp = m.DuplicateMesh();
                    // Vertices with NaN height are left out of the lowest-vertex search.
                    var validVertices = temp.Vertices.Where(v => !float.IsNaN(v.Z));
                    float lowestZ = validVertices.Select(v => v.Z).Min();

                    // Terrain is sampled only under the vertices at the lowest height, and the
                    // lowest sample wins. Example: a lowest z of 2 with samples 10 and 8 moves the
                    // mesh up by 6.
                    var value = validVertices.Where(v => lowestZ == v.Z).Select(v => PrisarixGhHelpers.QueryElevation(terrainData, new Point3d(v.X, v.Y, v.Z), vectorFromOrigin, utmZone)).Min();
                    temp.Translate(new Vector3d(0, 0, value - lowestZ));
                    projected.Add(temp);
                    continue;
                }

                // Unknown cast - preserve position in output list
                projected.Add(null);
            }

            DA.SetDataList(0, projected);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ProjectToTerrain;

        public override Guid ComponentGuid => new Guid("52C9F21B-D2C4-4B46-8BC0-A31EF4F0CFE8");
    }
}
