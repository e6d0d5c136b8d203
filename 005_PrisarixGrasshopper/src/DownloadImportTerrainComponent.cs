using System;

using Grasshopper.Kernel;
using SRTM;

using Rhino.Geometry;

using RhinoMesh = Rhino.Geometry.Mesh;
using ElevationExtensions = Prisarix.Core.Process.ElevationExtensions;
using GeoProjector = Prisarix.Core.Process.GeoProjector;
using Point3f = Rhino.Geometry.Point3f;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Builds a terrain mesh over the project rectangle, with each vertex raised to its SRTM
    /// elevation.
    /// </summary>
    public class DownloadImportTerrainComponent : GH_BeautifulComponent
    {
        public DownloadImportTerrainComponent()
          : base(DictionaryEn.Terrain, DictionaryEn.Terrain, DictionaryEn.Terrain, PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        { }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The ProjectSetting is needed for the folder for the SRTM cache and lat-long of the terrain rectangle
            pManager.AddParameter(new ProjectSettingParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // One output parameter of the terrain
            pManager.Register_MeshParam(DictionaryEn.TerrainMesh, DictionaryEn.TerrainMeshNickName, DictionaryEn.TerrainMeshDescription, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // First we pull in the project setting
            PrisarixProjectSetting setting = null;
            // If no setting arrives, the reads below dereference null.
            DA.GetData(0, ref setting);
            var folder = setting.Folder;
            var north = setting.Top;
            var south = setting.Bottom;
            var east = setting.Right;
            var west = setting.Left;

            // Get the UTM and transforms from the project setting
            (string epsg, Transform toUTM, Transform toRhino) = PrisarixGhHelpers.GetUtmVector(setting.CoordinateReference);

            // Find the UTM bounding rectangle of the downloaded files

            (double xMin, double yMin) = GeoProjector.LatLongToUTM(south, west, epsg);
            var pMin = new Point3d(xMin, yMin, 0);

            pMin.Transform(toUTM);

            var (xMax, yMax) = GeoProjector.LatLongToUTM(north, east, epsg);
            var pMax = new Point3d(xMax, yMax, 0);
            
            pMax.Transform(toUTM);

            //  Set up the initial rectangle
            var ptsMesh = RhinoMesh.CreateFromPlane(Plane.WorldXY, new Interval(pMin.X, pMax.X), new Interval(pMin.Y, pMax.Y), 100, 100);

            //  Then we change all points to match the SRTM terrain data

            // load SRTM data
            SRTMData srtm = ElevationExtensions.DownloadSrtmData(folder);

            // The vertices are in Rhino space, so QueryElevation receives toRhino and the EPSG
            // code to map each one back for the lookup.
            for (var i = 0; i < ptsMesh.Vertices.Count; i++)
            {
                var pt = ptsMesh.Vertices[i];
                var pt3 = new Point3d(pt.X, pt.Y, pt.Z);
                pt3.Z = PrisarixGhHelpers.QueryElevation(srtm, pt3, toRhino, epsg);
                // Mesh vertices store single precision, so coordinates are cast back to float
                // after the lookup.
                ptsMesh.Vertices[i] = new Point3f((float)pt3.X, (float)pt3.Y, (float)pt3.Z);
            }


            DA.SetData(0, ptsMesh);
        }

        protected override System.Drawing.Bitmap Icon => DownloadImportIcons.DownloadTerrain;


        public override Guid ComponentGuid => new Guid(DictionaryEn.TerrainDownloaderGuid);
    }
}
