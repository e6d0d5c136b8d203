/*
 * Converts classified lidar point clouds into a SparseVoxelGrid and also returns the voxel centres
 * as point clouds grouped by class. The input tree's branch path carries the class: each point in
 * a branch becomes a Voxel tagged with that path's first index. After voxelisation, voxel centres
 * are regrouped into branches by their stored classification and rebuilt as one point cloud per
 * branch. The grid goes to output 0 and the regrouped clouds to output 1.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using Prisarix.Core.Data;
using PointCloud = Rhino.Geometry.PointCloud;

namespace Lorsalix {
    public class VGComponent : GH_Component {
        public VGComponent() :
            base(Key.VG_COMPONENT_NAME, Key.VG_COMPONENT_NAME, Key.VG_COMPONENT_NAME, Prisarix.Grasshopper.PrisarixDefalut.Category, Prisarix.Grasshopper.PrisarixDefalut.SubCategoryDownloadImport) {
                   
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddParameter(new Prisarix.Grasshopper.GH_PointCloudParam(), Key.LIDAR, Key.LIDAR, Key.LIDAR + Key.lascodesstring, GH_ParamAccess.tree);
           
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter(Key.VG_COMPONENT_NAME, Key.VG_COMPONENT_NAME, Key.VG_COMPONENT_NAME, GH_ParamAccess.item);
            pManager.AddParameter(new Prisarix.Grasshopper.GH_PointCloudParam(), Key.LIDAR, Key.LIDAR, Key.LIDAR + Key.lascodesstring, GH_ParamAccess.tree);
        }
        protected override void SolveInstance(IGH_DataAccess DA) {
            
            GH_Structure<Prisarix.Grasshopper.GH_PointCloud> ptree = new GH_Structure<Prisarix.Grasshopper.GH_PointCloud>();
            var readCheck = DA.GetDataTree(0, out ptree);
            List<Voxel> voxels = new List<Voxel>();
            var totalPointsFound = 0;
            foreach (var path in ptree.Paths) {
                // Single() requires each branch to hold exactly one cloud; an empty branch or one
                // with several items throws.
                foreach(var point in ptree.get_DataList(path).Single().Value.GetPoints()) {
                    Vector3 vector;
                    // Coordinates are narrowed to float for Vector3, which keeps only about seven
                    // significant digits; large world coordinates lose precision here.
                    vector.X = (float)point.X;
                    vector.Y = (float)point.Y;
                    vector.Z = (float)point.Z;


                    // The first path index is cast to LidarClassification without a range check,
                    // so path {2} tags its points as class 2.
                    var voxel = new Voxel { Center = vector, Classification = (LidarClassification)path.Indices[0] };
                    voxels.Add(voxel);
                    totalPointsFound++;
                }
               
            }

            var svg = new SparseVoxelGrid();
            svg.PointCloudToVoxelGrid(voxels.ToArray(), 1.0f);
            var log = "Point count in 3.0s: ";
            // The voxel count is written only to the console, not to any output.
            var count = svg.Voxels.Values.Count;
            System.Console.WriteLine(log + count);


            var li = svg.Voxels.Values.ToList();

            DataTree<Point3d> flatOctree = new DataTree<Point3d>();


            foreach (Voxel voxel in li) {
                Point3d point = new Point3d(voxel.Center.X, voxel.Center.Y, voxel.Center.Z);
               
                // Branches are rebuilt from each voxel's classification, so class-2 voxels land in
                // branch {2} again.
                GH_Path path = new GH_Path((int)voxel.Classification);
                flatOctree.Add(point, path);
            }

      

            GH_Structure<Prisarix.Grasshopper.GH_PointCloud> cloudTree = new GH_Structure<Prisarix.Grasshopper.GH_PointCloud>();
            foreach (var path in flatOctree.Paths) {
                // Each classification branch becomes one PointCloud of its voxel centres, appended
                // under the same path.
                PointCloud cloud = new PointCloud(flatOctree.Branch(path));
                cloudTree.Append(new Prisarix.Grasshopper.GH_PointCloud(cloud), path);
                
            }
            // Output 0 carries the grid object itself through a generic parameter.
            DA.SetData(0, svg);
            DA.SetDataTree(1, cloudTree);
        }
        protected override Bitmap Icon {
            get { return null; }
        }
        public override Guid ComponentGuid {
            get { return new Guid("{985B1661-E636-48FA-AEF7-A1B3F3A3A3B2}"); }
        }
    }
}
