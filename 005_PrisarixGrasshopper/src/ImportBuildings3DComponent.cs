/*
 * Imports building footprints for the project and extrudes them into 3D meshes, from either an
 * Overture GeoParquet file or an OSM file chosen by the Data Source input. Solve reads the project
 * settings, loads a protobuf elevation grid when a path is set, and passes both to shared helpers
 * that turn source features into ground-level polylines. Each polyline then gets a building type
 * and a height from its tags and is meshed, and one metadata dictionary is attached to the mesh
 * and to the footprint the mesh helper returns. Two static helpers sample the elevation grid at
 * its nearest node and build a translate-then-rotate transform to a world origin and back.
 */
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using GH_IO.Serialization;
using Microsoft.VisualBasic;
using static Prisarix.Core.Data.Key;
using Prisarix.Core.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using Prisarix.Core.Process;
using Grasshopper.GUI.Canvas;
using OsmSharp;
using static OsmSharp.Node;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Collections;
using Rhino.Geometry;
using Collection = System.Collections.Specialized.OrderedDictionary;
using System.IO;
using System.Threading.Tasks;
using ProtoBuf;

// <Custom using>
using SRTM;
using Parallel = System.Threading.Tasks.Parallel;
// </Custom using>

namespace Prisarix.Grasshopper;

public class ImportBuildings3DComponent : GH_BeautifulComponent
{
    public override GH_Exposure Exposure => GH_Exposure.tertiary;
    public ImportBuildings3DComponent()
      : base("Import Buildings", "Import Buildings",
          "Import Buildings",
          PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport)
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _ = pManager.AddParameter(new ProjectSettingParam());
        // The two dropdown strings are matched exactly in Solve; any other value skips both
        // branches and both outputs come out empty.
        _ = pManager.AddParameter(new GH_DropdownParam(new string[] { "osm", "overture" }, "Data Source", "Data Source", "Data Source", this));
        _ = pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain", "Terrain", this, false));

    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _ = pManager.AddCurveParameter("2D Footprints", "2D Footprints", "2D Footprints", GH_ParamAccess.list);
        _ = pManager.AddMeshParameter("3D Meshes", "3D Meshes", "3D Meshes", GH_ParamAccess.list);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        PrisarixProjectSetting settings = null;
        bool isTerrain = false;
        string dataSource = string.Empty;
        // Input indices 0, 1 and 2 follow the order registered above: project settings, data
        // source, terrain toggle.
        _ = DA.GetData(0, ref settings);
        _ = DA.GetData(1, ref dataSource);
        _ = DA.GetData(2, ref isTerrain);
        List<Mesh> outMeshes = new List<Mesh>();
        List<Curve> outCurves = new List<Curve>();
        int samplesX = 100;  
        int samplesY = 100;        
        ElevationGrid grid = null;
        string fileP = settings.ElevationFilePath;
        // A non-empty elevation path is read as a protobuf-net ElevationGrid; with an empty path
        // the grid stays null and the helpers receive null.
        if (fileP != System.String.Empty)
        {
            using (var file = File.OpenRead(fileP))
            {
                grid = Serializer.Deserialize<ElevationGrid>(file);
            }

        }

        if (dataSource == "overture")
        {
            var filePath = settings.OvertureFilePath;
            // The async reader runs on the thread pool and Solve blocks on its result, so the
            // component still finishes the whole import inside one synchronous solve.
            var logs = new List<string>();
            // 1) Get the app-level list of FeatureRecord
            List<FeatureRecord> recs =
                Task.Run(() => GeoParquetReader.ReadFeaturesAsync(
                    filePath,
                    s => logs.Add(s),          // progress sink
                    null
                )).GetAwaiter().GetResult();

            // 2) Convert FeatureRecord -> SimpleFeatureLL (the importer’s input)
            var simple = new List<SimpleFeatureLL>(recs.Count);
            foreach (var r in recs)
            {
                var f = new SimpleFeatureLL();

                if (r.Properties != null)
                {
                    foreach (var kv in r.Properties)
                    {
                        // Null property values are skipped; every other value is stored as its
                        // ToString text under the same key.
                        if (kv.Value is null) continue;
                        f.Meta[kv.Key] = kv.Value.ToString(); // keep as strings
                    }
                }

                if (r.Polylines != null)
                {
                    foreach (var ring in r.Polylines)
                    {
                        if (ring == null) continue;

                        var pts = new List<(double Lon, double Lat)>();
                        // Item1 of each coordinate is taken as longitude and Item2 as latitude.
                        foreach (var ll in ring) pts.Add((ll.Item1, ll.Item2));

                        // Rings with no points are dropped.
                        if (pts.Count > 0) f.Rings.Add(pts);
                    }
                }

                // Features left with neither rings nor points are not passed to the importer.
                if (f.Rings.Count > 0 || f.Points.Count > 0)
                    simple.Add(f);
            }


            var geoms = PrisarixGhHelpers.ImportGeometriesFromFeatures(
                settings,
                isTerrain,
                simple,                          // <-- simplified features
                grid,
                samplesX, samplesY
            );

            // Only polyline curves from the import become buildings; any other geometry type is
            // ignored.
            var lines = geoms.OfType<PolylineCurve>().ToList();

            foreach (var line in lines)
            {
                Metadata md = PrisarixGhHelpers.EnsureMetadata(line);

                // Without a building tag the type stays Other.
                var type = PrisarixBuildingType.Other;
                if (md.TryGetString(Key.META_KEY_BUILDING, out string bval))
                    type = Key.MapStringToBuildingType(bval);

                // Height parsed from the Overture height tag
                double height = PrisarixGhHelpers.ParseBuildingHeightMeters(
                    md,
                    new[] { Key.OVERTURE_KEY_BLDG_HEIGHT }, null, null);

                // The helper hands back, through out parameters, a dictionary and the footprint
                // curve lineOnNgon; that curve, not the input line, is what goes to the footprint
                // output.
                var mesh = PrisarixGhHelpers.BuildBuildingMesh(
                    line, grid, height,
                    out ArchivableDictionary outDict,
                    out PolylineCurve lineOnNgon);

                // A null mesh skips the building entirely, so no footprint is added either and
                // outMeshes and outCurves stay index-aligned.
                if (mesh == null) continue;

                outDict[Prisarix.Core.Data.Key.PRISARIX_METADATA_BUILDINGTYPE] = type.ToString();
                outDict[Prisarix.Core.Data.Key.PRISARIX_METADATA_DATASOURCE] = dataSource;

                // The same dictionary, stamped with type and source, goes onto curve and mesh so
                // both carry identical metadata.
                PrisarixGhHelpers.AttachMetadata(lineOnNgon, (Metadata)outDict);
                PrisarixGhHelpers.AttachMetadata(mesh, (Metadata)outDict);

                outMeshes.Add(mesh);
                outCurves.Add(lineOnNgon);
            }

        }
        else if(dataSource == "osm")
        {
            var filePath = settings.OsmFilePath;
            List<string> osmCategories = Key.OsmTags_Building;
            // The OSM import is limited to building tags and polyline geometry, with the same grid
            // and terrain flag as the Overture branch.
            var osmGeometries = PrisarixGhHelpers.ImportGeometriesFromOsm(settings, isTerrain, osmCategories, new List<string>() { "Polyline" }, grid, samplesX, samplesY);
            foreach (var line in osmGeometries.OfType<PolylineCurve>())
            {

            Metadata md = PrisarixGhHelpers.EnsureMetadata(line);

            var btype = PrisarixBuildingType.Other;
            if (md.TryGetString(Key.META_KEY_BUILDING, out string bval))
                btype = Key.MapStringToBuildingType(bval);

            // Unlike the Overture branch, height may also come from a levels tag, and a per-type
            // assumed level height is supplied as a delegate, so the ASSUMED_BUILDING_LEVEL_HEIGHT
            // lookup for btype happens only if the helper invokes it.
            double height = PrisarixGhHelpers.ParseBuildingHeightMeters(
               md,
               Key.OsmKey_Building_Height,
               Key.OsmKey_Building_Levels,
               () => Key.ASSUMED_BUILDING_LEVEL_HEIGHT[btype]);

            // input: a closed PolylineCurve on ground
            var mesh = PrisarixGhHelpers.BuildBuildingMesh(
                line, grid, height,
                out ArchivableDictionary outDict,
                out PolylineCurve lineOnNgon);

            if (mesh == null) continue;

            outDict[Prisarix.Core.Data.Key.PRISARIX_METADATA_BUILDINGTYPE]  = btype.ToString();
            outDict[Prisarix.Core.Data.Key.PRISARIX_METADATA_DATASOURCE]  = dataSource;

            // propagate the **same** metadata to both output geoms
            PrisarixGhHelpers.AttachMetadata(lineOnNgon, (Metadata)outDict);
            PrisarixGhHelpers.AttachMetadata(mesh, (Metadata)outDict);

            // Curve and mesh are added together, keeping the same one-to-one pairing as the
            // Overture branch.
            outCurves.Add(lineOnNgon);
            outMeshes.Add(mesh);
        }
        }
        DA.SetDataList(0, outCurves);
        DA.SetDataList(1, outMeshes);
    }
    /// <summary>
    /// Looks up the elevation at the nearest grid node by rounding each offset in cells; for X0 =
    /// 0, DX = 10 and x = 26 the index is Round(2.6) = 3. Returns false with z = NaN when the grid
    /// is null, the node lies outside NX by NY, or the stored value is NaN.
    /// </summary>
    public static bool SampleSafe(ElevationGrid grid, double x, double y, out double z)
    {
        z = double.NaN;
        if (grid == null) return false;
        // Math.Round uses banker's rounding by default, so an offset of exactly 2.5 cells maps to
        // node 2 and 3.5 to node 4.
        int i = (int)System.Math.Round((x - grid.X0) / grid.DX);
        int j = (int)System.Math.Round((y - grid.Y0) / grid.DY);
        if (i < 0 || j < 0 || i >= grid.NX || j >= grid.NY) return false;
        z = grid.Z[i, j];
        return !double.IsNaN(z);
    }

    /// <summary>
    /// Builds toOrigin, which moves the bottom-left UTM corner to the origin and turns the bottom
    /// edge onto +X, plus its inverse fromOrigin. Example: bl = (100, 200) and br = (100, 210) give
    /// a base line (0, 10), so br moves to (0, 10) and the rotation then takes it to (10, 0).
    /// </summary>
    private static void BuildOriginTransforms(WorldOrigin wo, out Transform toOrigin, out Transform fromOrigin)
    {
        if (wo == null || wo.BottomLeftUtm == null || wo.BottomRightUtm == null)
            throw new InvalidOperationException("WorldOrigin.BottomLeftUtm/BottomRightUtm not initialized.");

        var bl = new Point3d(wo.BottomLeftUtm.Item1, wo.BottomLeftUtm.Item2, 0);
        var br = new Point3d(wo.BottomRightUtm.Item1, wo.BottomRightUtm.Item2, 0);
        var baseLine = br - bl;

        var t1 = Transform.Translation(-bl.X, -bl.Y, 0);
        // A near-zero bottom edge has no usable direction, so rotation is skipped and only the
        // translation applies.
        var r = baseLine.IsTiny()
            ? Transform.Identity
            : Transform.Rotation(new Vector3d(baseLine.X, baseLine.Y, 0), Vector3d.XAxis, Point3d.Origin);

        // Swapping the operands would rotate about the world origin before translating, leaving
        // the corner off the origin.
        toOrigin = r * t1; // translate then rotate
        if (!toOrigin.TryGetInverse(out fromOrigin))
            throw new InvalidOperationException("Failed to invert origin transform.");
    }


    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ImportPrisarixBuilding3DComponent;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
        get { return new Guid("fd31699e-3ce6-4cca-8b24-e6bf5ac3d254"); }
    }
}
