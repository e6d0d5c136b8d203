/*
 * Loads census-block records from the project's protobuf block file and turns each block into
 * Grasshopper geometry that carries its data. Solve runs only when the run toggle is set. It takes
 * the UTM zone and transforms from the project setting, then projects each block's point and
 * polygon into model space. When the elevation toggle is on, it lifts the point and polygon using
 * the setting's SRTM data. A metadata record of population, area, job, point-of-interest and
 * cluster values is attached to both the point and the polygon. The setting, the raw blocks, the
 * polygons and the points are passed on as outputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using ProtoBuf;
using Rhino.Geometry;
using SRTM;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    public class ImportBlocksComponent : GH_BeautifulComponent
    {
        public ImportBlocksComponent()
            : base(Key.COMPONENT_IMPORT_BLOCKS,
                Key.COMPONENT_IMPORT_BLOCKS,
                Key.COMPONENT_IMPORT_BLOCKS,
                    PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        {
        }
        /// <summary>
        /// Sets the component's tier within its ribbon subcategory.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input order matters: Solve reads the setting at index 0, the elevation toggle at 1
            // and the run toggle at 2.
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new GH_ToggleParam(Key.TOGGLE_ADD_ELEVATION, Key.TOGGLE_ADD_ELEVATION, Key.TOGGLE_ADD_ELEVATION, this, false));
            pManager.AddParameter(new GH_ToggleParam(Key.TOGGLE_RUN, Key.TOGGLE_RUN, Key.TOGGLE_RUN, this, false));
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Outputs 1 to 3 are parallel lists with one entry per block, in file order.
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new BlockParam(), Key.BLOCKS, Key.BLOCKS, Key.BLOCKS, GH_ParamAccess.list);
            pManager.AddCurveParameter(Key.BLOCK_POLYGONS, Key.BLOCK_POLYGONS, Key.BLOCK_POLYGONS, GH_ParamAccess.list);
            pManager.AddParameter(new PrisarixPointParam(), Key.POINTS, Key.POINTS, Key.POINTS, GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess DA)
        {

            var run = false;
            DA.GetData(2, ref run);
            if (!run)
            {
                return;
            }
            var toggleElevation = false;
            DA.GetData(1, ref toggleElevation);
            PrisarixProjectSetting setting = null;
            // The setting must be supplied: its coordinate reference, block file path and SRTM
            // data are all read without a null check.
            DA.GetData(0, ref setting);

            // Both transforms are needed: toUtmXForm places projected points in model space, and
            // fromUtmXForm is passed to the elevation query for the reverse mapping.
            var (utmZone, toUtmXForm, fromUtmXForm) = PrisarixGhHelpers.GetUtmVector(setting.CoordinateReference);

            var blocks = new List<Location>();
            using (var file = File.OpenRead(setting.BlockFilePath))
            {
                // Reads the whole file as one protobuf-encoded list of Location records.
                blocks = ProtoBuf.Serializer.Deserialize<List<Location>>(file);
            }

            var points = new List<GH_MetaPoint>();
            var polygons = new List<PolylineCurve>();

            foreach (var block in blocks)
            {
                // Projects latitude and longitude into the project's UTM zone; Z stays 0 until the
                // elevation step.
                var pt = GeoProjector.LatLongToUTM(block.Pt, utmZone);
                var pt3d = new Point3d(pt.X, pt.Y, 0);
                pt3d.Transform(toUtmXForm);
                // JobCounts is read at indices 0, 1, 2 and 6, so every block needs at least seven
                // job counts.
                var metadata = new Metadata()
                {
                    [Key.BLOCK_ID] = block.ID,
                    [Key.BLOCK_RESIDENTIAL_POPULATION] = block.UrbanFeatures.TotalPopulation,
                    [Key.BLOCK_TOURIST_POPULATION] = block.UrbanFeatures.TouristPopulation,
                    [Key.BLOCK_AREALANDSQM] = block.UrbanFeatures.AreaLandSqm,
                    [Key.BLOCK_AREAPARKSQM] = block.UrbanFeatures.AreaLeisureParkSqm,
                    [Key.BLOCK_TOTAL_JOBS] = block.UrbanFeatures.TotalJobCount,
                    [Key.BLOCK_JOB_SHOP] = block.UrbanFeatures.JobCounts[0],
                    [Key.BLOCK_JOB_LEISURE] = block.UrbanFeatures.JobCounts[1],
                    [Key.BLOCK_JOB_FOOD] = block.UrbanFeatures.JobCounts[2],
                    [Key.BLOCK_JOB_SCHOOL] = block.UrbanFeatures.JobCounts[6],

                    [Key.BLOCK_POI_SHOP] = block.UrbanFeatures.PoiCount_Shop,
                    [Key.BLOCK_POI_LEISURE] = block.UrbanFeatures.PoiCount_Leisure,
                    [Key.BLOCK_POI_FOOD] = block.UrbanFeatures.PoiCount_Food,

                    [Key.BLOCK_POI_SCHOOL] = block.UrbanFeatures.PoiCount_School,
                    [Key.BLOCK_POI_HOTEL] = block.UrbanFeatures.PoiCount_Hotel,
                    [Key.BLOCK_POI_PARKING] = block.UrbanFeatures.PoiCount_Parking,
                    [Key.BLOCK_POI_AMENITY] = block.UrbanFeatures.TotalPoiCount,

                    [Key.BLOCK_CLUSTER_PERCENT] = String.Join(";", block.UrbanFeatures.ClusterDistribution.Select(p => p.ToString())),

                };

                var geom = new Point(pt3d);
                // Built flat first; it is rebuilt with heights only when elevation is on.
                var pls = PrisarixGhHelpers.ToRhinoCurve(block.Polygon, utmZone, toUtmXForm);
                if (toggleElevation)
                {
                    var srtm = setting.SrtmData;
                    pls = PrisarixGhHelpers.ToRhinoCurve(block.Polygon, utmZone, toUtmXForm, srtm);
                    var center = geom.Location;
                    // Point3d is a struct, so the Z change goes into a copy that is then written
                    // back to geom.Location.
                    center.Z = PrisarixGhHelpers.QueryElevation(srtm, geom.Location, fromUtmXForm, utmZone);
                    geom.Location = center;
                }

                // The same metadata is attached to both the curve and the point, so either can be
                // traced back to its block.
                pls.UserDictionary.Set(Key.METADATA_GH, metadata);
                geom.UserDictionary.Set(Key.METADATA_GH, metadata);

                points.Add(new GH_MetaPoint(geom));
                polygons.Add(pls);
            }

            DA.SetData(0, setting);
            // Passes on the deserialized Location records unchanged, in the same order as the
            // polygons and points.
            DA.SetDataList(1, blocks);
            DA.SetDataList(2, polygons);
            DA.SetDataList(3, points);
        }
        protected override System.Drawing.Bitmap Icon => PrisarixIcon.IconImportBlocks;
        public override Guid ComponentGuid => new Guid(Key.COMPONENT_GUID_IMPORT_BLOCKS);
    }
}
