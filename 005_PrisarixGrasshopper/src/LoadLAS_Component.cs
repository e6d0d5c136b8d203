/*
 * Reads one or more LAS point-cloud files with laszip.net and sorts every point by its LAS
 * classification code into a tree, where each branch becomes one point cloud. Per file, it also
 * outputs the header's bounding box and a text block with header details and load time. An
 * optional translation moves both the clouds and the boxes. Points from all files share the
 * classification branches, while boxes and messages stay in file order.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Prisarix.Core.Data;
using PointCloud = Rhino.Geometry.PointCloud;

namespace Prisarix.Grasshopper
{
    public class LoadLAS_Component : GH_BeautifulComponent
    {
        private Dictionary<int, string> LASPointClassifications = new Dictionary<int, string> {
            { 0, "Created, Never Classified" },
            { 1, "Unclassified" },
            { 2, "Ground" },
            { 3, "Low Vegetation"  },
            { 4, "Medium Vegetation" },
            { 5, "High Vegetation" },
            { 6, "Building" },
            { 7, "Low Point" },
            { 9, "Water" },
            { 10, "Rail" },
            { 11, "Road Surface"},
        };
        public LoadLAS_Component()
          : base("Load LAS", "Load LAS", "Load LAS", PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            _ = pManager.AddTextParameter("File Path", "File", "File Path for Region Download. Point Clouds must be in LAS format.", GH_ParamAccess.list);
            // The input defaults to Vector3d.Zero. If GetData still fails, SolveInstance returns
            // before producing any output.
            _ = pManager.AddVectorParameter("Translate", "Trans", "The optional translate for the building Point Cloud to be loaded into the model space", GH_ParamAccess.item, Vector3d.Zero);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            _ = pManager.AddParameter(new GH_PointCloudParam(), "Point Cloud (classified)", "PC", "Point Cloud using the LAS classification codes: " + Key.lascodesstring, GH_ParamAccess.tree);
            _ = pManager.AddBoxParameter("Bbox", "Bbox", "Bbox", GH_ParamAccess.list);
            _ = pManager.AddTextParameter("Metadata", "Metadata", "Metadata", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var paths = new List<string>();
            if (!DA.GetDataList(0, paths))
            {
                return;
            }
            var translate = Vector3d.Zero;
            if (!DA.GetData(1, ref translate))
            {
                return;
            }

            // These arrays are indexed by file. A file that fails to open leaves its stringResults
            // slot null and its bbox slot at the BoundingBox default.
            var stringResults = new string[paths.Count];
            var stringError = new string[paths.Count];
            var pointResults = new DataTree<Point3d>();
            var intensityResults = new DataTree<double>();
            var returnResults = new DataTree<double>();
            var bbox = new BoundingBox[paths.Count];
            for (int i = 0; i < paths.Count; i++)
            {
                var timer = new Stopwatch();
                timer.Start();
                var path = paths[i];
                var f = new laszip.net.laszip_dll();
                bool deflate = true;
                // A nonzero return means the reader did not open. The file gets an error line, and
                // its points and header are skipped.
                if (f.laszip_open_reader(path, ref deflate) != 0)
                {
                    stringError[i] = "Could not open " + path + "\n";
                    continue;
                }
                long point_count11 = (long)f.header.number_of_point_records;
                long point_count14 = (long)f.header.extended_number_of_point_records;
                // If the legacy point count is zero, the extended 64-bit count from the LAS 1.4
                // header is used instead.
                long point = point_count11 == 0 ? point_count14 : point_count11;
                var metaOutput = new StringBuilder();
                _ = metaOutput.AppendLine("LAS " + f.header.version_major.ToString() + "." + f.header.version_minor.ToString());
                // Despite its "Version" label, this line holds the point count chosen above.
                _ = metaOutput.AppendLine("Version " + point.ToString());
                _ = metaOutput.AppendLine("Offset " + f.header.x_offset.ToString() + "," + f.header.y_offset.ToString() + "," + f.header.z_offset.ToString());
                _ = metaOutput.AppendLine("Scale " + f.header.x_scale_factor.ToString() + "," + f.header.y_scale_factor.ToString() + "," + f.header.z_scale_factor.ToString());
                // The box comes from the header's min and max values, not from the points that are
                // read.
                var boundBox = new BoundingBox(f.header.min_x, f.header.min_y, f.header.min_z, f.header.max_x, f.header.max_y, f.header.max_z);
                bbox[i] = boundBox;
                stringResults[i] = metaOutput.ToString();

                double[] coordinates;
                // Each laszip_read_point call moves to the next record, so exactly the point count
                // from the header is read in sequence.
                for (int j = 0; j < point; j++)
                {
                    coordinates = new double[3];
                    _ = f.laszip_read_point();
                    _ = f.laszip_get_coordinates(coordinates);
                    byte classification = f.point.classification;
                    int number_of_returns = f.point.extended_return_number;
                    int number_of_returns_pulse = f.point.number_of_returns_of_given_pulse;
                    double intensity = f.point.intensity;
                    var pt3d = new Point3d
                    {
                        X = coordinates[0],
                        Y = coordinates[1],
                        Z = coordinates[2]
                    };

                    // The branch path is the classification byte alone. For example, ground points
                    // (code 2) from two different files both land in branch {2}.
                    var path3d = new GH_Path(classification);
                    pointResults.Add(pt3d, path3d);
                    intensityResults.Add(intensity, path3d);
                    returnResults.Add(number_of_returns, path3d);
                }
                _ = f.laszip_close_reader();
                timer.Stop();
                // Integer division truncates to whole seconds, so 2999 ms is reported as "2
                // seconds". On success this status replaces the error slot for the file.
                stringError[i] = "Loaded " + path + "\n" + "Elapsed Time " + (timer.ElapsedMilliseconds / 1000).ToString() + " seconds" + "\n";

            }
            var outputPoints = new GH_Structure<GH_PointCloud>();
            // One PointCloud is built per classification branch that received at least one point.
            foreach (var path in pointResults.Paths)
            {
                _ = intensityResults.Branch(path);
                var pointCloud = new PointCloud(pointResults.Branch(path));

                // The translation is applied to the finished cloud, so the points stored in the
                // tree stay at file coordinates.
                if (translate != Vector3d.Zero)
                {
                    _ = pointCloud.Translate(translate);
                }
                outputPoints.Append(new GH_PointCloud(pointCloud), path);
            }
            var errorMessage = new StringBuilder();
            // For each file, its status or error line comes first, then its header text. For a
            // file that failed, the null header entry appends only a line break.
            for (int i = 0; i < paths.Count; i++)
            {
                _ = errorMessage.AppendLine(stringError[i]);
                _ = errorMessage.AppendLine(stringResults[i]);
            }

            var bboxOutputs = new List<Box>();
            // One Box is made per input file, including files that failed to open.
            foreach (var box in bbox)
            {
                var bound = new Box(box);
                if (translate != Vector3d.Zero)
                {
                    _ = bound.Transform(Transform.Translation(translate));
                }
                bboxOutputs.Add(bound);
            }

            DA.SetDataTree(0, outputPoints);
            DA.SetDataList(1, bboxOutputs);
            // All files' messages go out together as a single text item.
            DA.SetData(2, errorMessage.ToString());
        }
        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("D12DB38F-58B8-4C93-B963-EFE4662D3040");
    }
}
