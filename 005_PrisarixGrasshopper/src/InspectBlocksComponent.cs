/*
 * Turns a list of urban blocks into Grasshopper geometry and metadata in the Rhino world frame set
 * by a WorldOrigin. SolveInstance reads the blocks and, if IDs are given, keeps only the listed
 * blocks. For each remaining block it projects the lat/long point and the polygon into UTM with
 * the EPSG code from the origin, then moves them by the origin's transform. Centroid, polygon and
 * metadata go into three parallel lists, so the i-th entry of each output belongs to the same
 * block. The origin is passed through as the fourth output.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Inspect blocks 
    /// </summary>
    public class InspectBlocksComponent : GH_BeautifulComponent
    {
        public InspectBlocksComponent()
            : base("Inspect Blocks", "Inspect Blocks",
                  "Prisarix inspect urban blocks.",
                  PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Blocks come in as a list so that one solve handles the whole set, and each per-block
            // output is a list of the same length.
            pManager.AddParameter(new BlockParam(), "Block", "Block", "Prisarix Urban Block", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam(), "WorldOrigin", "WorldOrigin", "Prisarix WorldOrigin", GH_ParamAccess.item);
            pManager.AddTextParameter("BlockId", "BlockId", "BlockId", GH_ParamAccess.list);
            // Only BlockId is optional. When it is empty, no filtering happens and every block is
            // output.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Centroid", "Centroid", "Block Centroid", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polygon", "Polygon", "Block Polygon", GH_ParamAccess.list);
            pManager.RegisterParam(new MetadataParam(), "Metadata", "Metadata", "Block Metadata", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Location> blocks = new List<Location>();
            DA.GetDataList<Location>(0, blocks);

            WorldOrigin wo = new WorldOrigin();
            DA.GetData(1, ref wo);
            // GetUtmVector gives the UTM EPSG code used for projection and a transform into the
            // world frame; the third value is not used here. The centroid and the polygon both
            // reuse these two values, so they line up.
            var (utmEpsg, utmInv, _) = wo.GetUtmVector();
            // The origin goes to output 3 before any block work, so downstream components still
            // get it when the block list is empty.
            DA.SetData(3, wo);

            List<string> blockIds = new List<string>();
            DA.GetDataList<string>(2, blockIds);
            if (blockIds.Count > 0)
            {
                // Keeps the blocks whose ID appears in the list, in input order. A repeated ID in
                // the filter does not duplicate a block. For example, blocks A, B, C with the
                // filter [C, A] give A, then C.
                blocks = blocks.Where(x => blockIds.Contains(x.ID)).ToList();
            }

            List<Point3d> pts = new List<Point3d>();
            List<PolylineCurve> crvs = new List<PolylineCurve>();
            List<Metadata> mds = new List<Metadata>();

            foreach (var block in blocks)
            {
                // Centroid
                var ptUtm = GeoProjector.LatLongToUTM(block.Pt, utmEpsg);
                // The projected point is flattened to z = 0 before the world transform, so every
                // centroid starts in the UTM plane that the transform maps.
                Point3d utmPt3 = new Point3d(ptUtm.X, ptUtm.Y, 0);
                utmPt3.Transform(utmInv);
                var uf = block.UrbanFeatures;


                var jobCounts = uf.JobCounts;
                Metadata metaDict = new Metadata();
                // Each cluster share is rounded to two decimals and all shares are joined into one
                // string. For example, 0.3333 and 0.6667 become "0.33" and "0.67" with the
                // separator between them, in the invariant culture.
                string clusterPercent = string.Join(Key.LIST_SEPERATOR, uf.ClusterDistribution.Select(x =>
                {
                    return Math.Round(x, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }).ToArray());

                metaDict[Key.BLOCK_ID] = block.ID;
                metaDict[Key.BLOCK_RESIDENTIAL_POPULATION] = uf.TotalPopulation;
                metaDict[Key.BLOCK_TOURIST_POPULATION] = uf.TouristPopulation;
                metaDict[Key.BLOCK_AREALANDSQM] = uf.AreaLandSqm;
                metaDict[Key.BLOCK_AREAPARKSQM] = uf.AreaLeisureParkSqm;
                metaDict[Key.BLOCK_TOTAL_JOBS] = uf.TotalJobCount;
                // Job counts are read by casting the urban-function enum value to an array index,
                // so the JobCounts array has to be ordered like OSM.UrbanFunc.
                metaDict[Key.BLOCK_JOB_SHOP] = jobCounts[(int)OSM.UrbanFunc.Shop];
                metaDict[Key.BLOCK_JOB_LEISURE] = jobCounts[(int)OSM.UrbanFunc.Leisure];
                metaDict[Key.BLOCK_JOB_FOOD] = jobCounts[(int)OSM.UrbanFunc.Food];
                metaDict[Key.BLOCK_JOB_SCHOOL] = jobCounts[(int)OSM.UrbanFunc.School];

                metaDict[Key.BLOCK_POI_SHOP] = uf.PoiCount_Shop;
                metaDict[Key.BLOCK_POI_LEISURE] = uf.PoiCount_Leisure;
                metaDict[Key.BLOCK_POI_FOOD] = uf.PoiCount_Food;
                metaDict[Key.BLOCK_POI_SCHOOL] = uf.PoiCount_School;
                metaDict[Key.BLOCK_POI_HOTEL] = uf.PoiCount_Hotel;
                metaDict[Key.BLOCK_POI_PARKING] = uf.PoiCount_Parking;

                metaDict[Key.BLOCK_CLUSTER_PERCENT] = clusterPercent;
                // Add to output
                pts.Add(utmPt3);
                // The polygon goes through the same EPSG code and transform as the centroid, so
                // both land in the same world coordinates.
                crvs.Add(PrisarixGhHelpers.ToRhinoCurve(block.Polygon, utmEpsg, utmInv));
                mds.Add(metaDict);
            }
            
            // Each output gets one entry per kept block, in the same order.
            DA.SetDataList(0, pts);
            DA.SetDataList(1, crvs);
            DA.SetDataList(2, mds);

        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.InspectBlock;

        public override Guid ComponentGuid => new Guid("E71CAE7F-E598-46DB-A5FE-C01E17318B0E");
    }

}
