/*
 * Builds a Location block for output 0 from a point and a polygon curve, both moved by the
 * coordinate reference's fromOrigin transform and converted from UTM to latitude/longitude. When
 * the optional metadata input is connected, fourteen keys must all be present, or the solve stops
 * with an error and outputs no block. Their values fill the block's urban features. Land area and
 * tourist population are computed when their own keys are absent. The coordinate reference goes to
 * output 1 unchanged before any other work.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    public class CreateBlockComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public CreateBlockComponent()
          : base("Create Block", "Create Block", "Create Block", PrisarixDefault.Category, PrisarixDefault.SubCateogryCreateEdit)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "Point", "Point", GH_ParamAccess.item);
            pManager.AddCurveParameter("Polygon", "Polygon", "Polygon", GH_ParamAccess.item);
            pManager.AddParameter(new MetadataParam(), "Block Meta", "Meta", "Block Meta", GH_ParamAccess.item);
            // Only the metadata input is optional; without it the block carries just its point and
            // polygon.
            pManager[2].Optional = true;
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), "Block", "Block", "Block", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WorldOrigin wo = new WorldOrigin();
            DA.GetData(3, ref wo);

            var (utm, toMeter, fromOrigin) = PrisarixGhHelpers.GetUtmVector(wo);
            DA.SetData(1, wo); // output original unchanged; client must do fromOriginTranslation matrix (like point transform)

            Point3d pt = Point3d.Unset;
            Curve polygon = null;

            DA.GetData(0, ref pt);
            DA.GetData(1, ref polygon);

            pt.Transform(fromOrigin);

            Location location = new Location();

            var poiPt = pt.ToPoint3f();
            // The point is projected after the fromOrigin shift above, the same order each polygon
            // vertex follows below.
            location.Pt = GeoProjector.UTMToLatLong(poiPt, utm);

            // Any polyline-shaped curve is read as its polyline.
            polygon.TryGetPolyline(out Rhino.Geometry.Polyline polygonPolyline);
            var polylineCurve = polygonPolyline.ToPolylineCurve();

            // Each vertex is shifted and projected inside the lambda; Point3d is a struct, so
            // polylineCurve itself keeps the untransformed model coordinates.
            location.Polygon = new Rhino.Geometry.Polyline(polylineCurve.ToPolyline().Select(x => {
                x.Transform(fromOrigin);
                var a = x.ToPoint3f().UTMToLatLong(utm).ToPoint3d();
                return a;
            })).ToPrisarixPolyline();


            var meta = new Metadata();

            // GetData returns false when the optional metadata input has no data, which leaves the
            // block without urban features.
            if (DA.GetData(2, ref meta))
            {
                if (!(meta.TryGetValue(Key.BLOCK_ID, out var indexString) &&
                meta.TryGetValue(Key.BLOCK_RESIDENTIAL_POPULATION, out var residentialPopString) &&
                meta.TryGetValue(Key.BLOCK_AREAPARKSQM, out var areaParkString) &&
                meta.TryGetValue(Key.BLOCK_CLUSTER_PERCENT, out var clusterLevelString) &&
                meta.TryGetValue(Key.BLOCK_JOB_SHOP, out var jobshopString) &&
                meta.TryGetValue(Key.BLOCK_JOB_LEISURE, out var joblesiureString) &&
                meta.TryGetValue(Key.BLOCK_JOB_FOOD, out var jobfoodString) &&
                meta.TryGetValue(Key.BLOCK_JOB_SCHOOL, out var jobschoolString) &&
                meta.TryGetValue(Key.BLOCK_POI_SHOP, out var poishopString) &&
                meta.TryGetValue(Key.BLOCK_POI_LEISURE, out var poileisureString) &&
                meta.TryGetValue(Key.BLOCK_POI_FOOD, out var poifoodString) &&
                meta.TryGetValue(Key.BLOCK_POI_SCHOOL, out var poischoolString) &&
                meta.TryGetValue(Key.BLOCK_POI_HOTEL, out var poihotelString) &&
                meta.TryGetValue(Key.BLOCK_POI_PARKING, out var poiparkingString)))
                {
                    Error("Invalid meta");
                    return;
                }

                location.ID = indexString.ToString();
                location.UrbanFeatures.TotalPopulation = Convert.ToInt32(residentialPopString);

                // Without an explicit land area, the block uses the area of the untransformed
                // polygon curve in model units, rounded by Convert.ToInt32 to the nearest integer
                // with halves going to even.
                if (meta.TryGetValue(Key.BLOCK_AREALANDSQM, out var arealandsqmString))
                    location.UrbanFeatures.AreaLandSqm = Convert.ToInt32(arealandsqmString);
                else
                    location.UrbanFeatures.AreaLandSqm = (Convert.ToInt32(AreaMassProperties.Compute(polylineCurve).Area));


                location.UrbanFeatures.AreaLeisureParkSqm = Convert.ToInt32(areaParkString);
                // The cluster value is a comma-separated list of numbers parsed with the invariant
                // culture; for example "0.2,0.5,0.3" gives [0.2, 0.5, 0.3].
                location.UrbanFeatures.ClusterDistribution = clusterLevelString.ToString().Split(',').Select(x => Convert.ToDouble(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

                // Job counts have seven slots: shop, leisure, food, two fixed zeros, a sixth slot
                // that stays 0 unless a total is given, and school.
                var jobCountString = String.Join(",", jobshopString, joblesiureString, jobfoodString, 0, 0, 0, jobschoolString);
                if (meta.TryGetValue(Key.BLOCK_TOTAL_JOBS, out var totalJobsString))
                {
                    // Jobs outside the four named categories go into the sixth slot. For example,
                    // a total of 100 with shop 10, leisure 5, food 20 and school 15 gives
                    // remaining 50 and "10,5,20,0,0,50,15". A total smaller than the sum makes
                    // this value negative.
                    int remaining = Convert.ToInt32(totalJobsString) - Convert.ToInt32(jobshopString) - Convert.ToInt32(joblesiureString) - Convert.ToInt32(jobfoodString) - Convert.ToInt32(jobschoolString);
                    jobCountString = String.Join(",", jobshopString, joblesiureString, jobfoodString, 0, 0, remaining, jobschoolString);
                }

                // The joined string is split back and parsed so that every slot becomes an int.
                location.UrbanFeatures.JobCounts = (jobCountString).Split(',').Select(x => Convert.ToInt32(x)).ToArray();

                location.UrbanFeatures.PoiCount_Shop = Convert.ToInt32(poishopString);
                location.UrbanFeatures.PoiCount_Leisure = Convert.ToInt32(poileisureString);
                location.UrbanFeatures.PoiCount_Food = Convert.ToInt32(poifoodString);
                location.UrbanFeatures.PoiCount_School = Convert.ToInt32(poischoolString);
                location.UrbanFeatures.PoiCount_Hotel = Convert.ToInt32(poihotelString);
                location.UrbanFeatures.PoiCount_Parking = Convert.ToInt32(poiparkingString);

                // Without a tourist figure, the population is estimated as the hotel POI count
                // times Key.ESTIMATED_TOURIST_POPULATION_PER_HOTEL.
                if (meta.TryGetValue(Key.BLOCK_TOURIST_POPULATION, out var touristpopString))
                    location.UrbanFeatures.TouristPopulation = Convert.ToInt32(touristpopString);
                else
                    location.UrbanFeatures.TouristPopulation = location.UrbanFeatures.PoiCount_Hotel * Key.ESTIMATED_TOURIST_POPULATION_PER_HOTEL;
            }


            // A Location is output even without metadata; only an incomplete metadata set returns
            // early without one.
            DA.SetData(0, location);
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_CreateBlockComponent;

        public override Guid ComponentGuid => new Guid("2F105672-D06E-4A94-93BA-175296A5FBA8");
    }
}
