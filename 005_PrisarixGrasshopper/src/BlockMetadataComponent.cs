/*
 * Collects one city block's attributes from nineteen positional inputs into a Metadata object
 * keyed by Key constants and emits it as a single item. RegisterInputParams fixes each input's
 * index, and Solve reads the same indices back, so the two lists must stay in step. Each integer
 * local starts at -1. The three optional inputs (land area, total jobs and rooms offered) are
 * written to the metadata only when a read replaced that sentinel, while every other key is
 * written unconditionally. Most other inputs carry defaults, so they normally arrive as 0, 1 or
 * the default cluster percent.
 */
using Grasshopper.Kernel;
using System;
using Grasshopper.Kernel.Parameters;
using Prisarix.Core.Data;


namespace Prisarix.Grasshopper
{
    public class BlockMetadataComponent : GH_BeautifulComponent
    {
        public BlockMetadataComponent()
          : base(Key.BLOCK_METADATA, Key.BLOCK_METADATA, Key.BLOCK_METADATA, PrisarixDefalut.Category, PrisarixDefalut.SubCateogryMetadata)
        {

        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Block id and residential population (indices 0 and 1) are neither optional nor given
            // a default, unlike every input after them.
            pManager.AddTextParameter(Key.BLOCK_ID, Key.BLOCK_ID, Key.BLOCK_ID, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Key.BLOCK_RESIDENTIAL_POPULATION, Key.BLOCK_RESIDENTIAL_POPULATION, Key.BLOCK_RESIDENTIAL_POPULATION, GH_ParamAccess.item);
            // Tourist population defaults to 0, so a block without tourists needs nothing wired
            // here.
            pManager.AddIntegerParameter(Key.BLOCK_TOURIST_POPULATION, Key.BLOCK_TOURIST_POPULATION, Key.BLOCK_TOURIST_POPULATION, GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter(Key.BLOCK_AREALANDSQM, Key.BLOCK_AREALANDSQM, Key.BLOCK_AREALANDSQM, GH_ParamAccess.item);
            // Index 3 is the land area input just added; making it optional lets Solve leave
            // BLOCK_AREALANDSQM out of the metadata entirely.
            pManager[3].Optional = true;
            pManager.AddIntegerParameter(Key.BLOCK_AREAPARKSQM, Key.BLOCK_AREAPARKSQM, Key.BLOCK_AREAPARKSQM, GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter(Key.BLOCK_TOTAL_JOBS, Key.BLOCK_TOTAL_JOBS, Key.BLOCK_TOTAL_JOBS, GH_ParamAccess.item);
            // Index 5 is total jobs, optional for the same reason as land area.
            pManager[5].Optional = true;
            // Job counts (indices 6 to 9) and POI counts (indices 10 to 15) all default to 1
            // rather than 0.
            pManager.AddIntegerParameter(Key.BLOCK_JOB_SHOP, Key.BLOCK_JOB_SHOP, Key.BLOCK_JOB_SHOP, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_JOB_LEISURE, Key.BLOCK_JOB_LEISURE, Key.BLOCK_JOB_LEISURE, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_JOB_FOOD, Key.BLOCK_JOB_FOOD, Key.BLOCK_JOB_FOOD, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_JOB_SCHOOL, Key.BLOCK_JOB_SCHOOL, Key.BLOCK_JOB_SCHOOL, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_POI_SHOP, Key.BLOCK_POI_SHOP, Key.BLOCK_POI_SHOP, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_POI_LEISURE, Key.BLOCK_POI_LEISURE, Key.BLOCK_POI_LEISURE, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_POI_FOOD, Key.BLOCK_POI_FOOD, Key.BLOCK_POI_FOOD, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_POI_SCHOOL, Key.BLOCK_POI_SCHOOL, Key.BLOCK_POI_SCHOOL, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_POI_HOTEL, Key.BLOCK_POI_HOTEL, Key.BLOCK_POI_HOTEL, GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(Key.BLOCK_POI_PARKING, Key.BLOCK_POI_PARKING, Key.BLOCK_POI_PARKING, GH_ParamAccess.item, 1);
            // Rooms and beds (inputs 16 and 17) are read in Solve and stored in the metadata;
            // later inputs are indexed by position, so keep this order.
            pManager.AddIntegerParameter(Key.BLOCK_ROOMS_OFFERED, Key.BLOCK_ROOMS_OFFERED, Key.BLOCK_ROOMS_OFFERED, GH_ParamAccess.item);
            // Rooms offered is optional like area and jobs, while beds (index 17) defaults to 1
            // and is always stored.
            pManager[16].Optional = true;
            pManager.AddIntegerParameter(Key.BLOCK_BEDS_OFFERED, Key.BLOCK_BEDS_OFFERED, Key.BLOCK_BEDS_OFFERED, GH_ParamAccess.item, 1);
            // Cluster percent is text rather than a number and falls back to
            // Key.DEFAULT_CLUSTER_PERCENT; Solve reads it last, at index 18.
            pManager.AddTextParameter(Key.BLOCK_CLUSTER_PERCENT, Key.BLOCK_CLUSTER_PERCENT, Key.BLOCK_CLUSTER_PERCENT, GH_ParamAccess.item, Key.DEFAULT_CLUSTER_PERCENT);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The single output uses MetadataParam as its parameter type, and Solve writes the
            // Metadata object to it at index 0.
            pManager.RegisterParam(new MetadataParam(), Key.METADATA, Key.METADATA, Key.METADATA, GH_ParamAccess.item);
        }
        protected override void Solve(IGH_DataAccess DA)
        {
            // Locals start at -1 so Solve can tell whether an optional input supplied a value; for
            // defaulted inputs the default replaces the -1.
            var metadata = new Metadata();
            string idstr = string.Empty;
            int popResidentialInt = -1;
            int popTouristInt = -1;
            int areaInt = -1;
            int areaParkInt = -1;
            string clusterPercent = string.Empty;
            int totalJobInt = -1;
            int jobShopInt = -1;
            int jobLeisureInt = -1;
            int jobFoodInt = -1;
            int jobSchoolInt = -1;
            int poiShopInt = -1;
            int poiLeisureInt = -1;
            int poiFoodInt = -1;
            int poiSchoolInt = -1;
            int poiHotelInt = -1;
            int poiParkingInt = -1;
            int roomsInt = -1;
            int bedsInt = -1;



            // Return values are ignored. When a read yields nothing, the local keeps -1 (or an
            // empty string for the id and cluster percent), and that value is stored as is
            // wherever the key is written unconditionally.
            DA.GetData<string>(0, ref idstr);
            DA.GetData<int>(1, ref popResidentialInt);
            DA.GetData<int>(2, ref popTouristInt);
            DA.GetData<int>(3, ref areaInt);
            DA.GetData<int>(4, ref areaParkInt);
            DA.GetData<int>(5, ref totalJobInt);
            DA.GetData<int>(6, ref jobShopInt);
            DA.GetData<int>(7, ref jobLeisureInt);
            DA.GetData<int>(8, ref jobFoodInt);
            DA.GetData<int>(9, ref jobSchoolInt);
            DA.GetData<int>(10, ref poiShopInt);
            DA.GetData<int>(11, ref poiLeisureInt);
            DA.GetData<int>(12, ref poiFoodInt);
            DA.GetData<int>(13, ref poiSchoolInt);
            DA.GetData<int>(14, ref poiHotelInt);
            DA.GetData<int>(15, ref poiParkingInt);
            DA.GetData<int>(16, ref roomsInt);
            DA.GetData<int>(17, ref bedsInt);
            // Index 18 is the cluster percent input.
            DA.GetData<string>(18, ref clusterPercent);
            metadata[Key.BLOCK_ID] = idstr;
            metadata[Key.BLOCK_RESIDENTIAL_POPULATION] = popResidentialInt;
            metadata[Key.BLOCK_TOURIST_POPULATION] = popTouristInt;
            // Keys are added only when a value arrived. Example: with nothing wired to land area,
            // areaInt stays -1 and BLOCK_AREALANDSQM is absent. An explicit input of -1 is treated
            // the same way.
            if (areaInt != -1)
            {
                metadata[Key.BLOCK_AREALANDSQM] = areaInt;
            }
            metadata[Key.BLOCK_AREAPARKSQM] = areaParkInt;
            // Total jobs uses the same -1 check as land area.
            if (totalJobInt != -1)
            {
                metadata[Key.BLOCK_TOTAL_JOBS] = totalJobInt;
            }
            metadata[Key.BLOCK_JOB_SHOP] = jobShopInt;
            metadata[Key.BLOCK_JOB_LEISURE] = jobLeisureInt;
            metadata[Key.BLOCK_JOB_FOOD] = jobFoodInt;
            metadata[Key.BLOCK_JOB_SCHOOL] = jobSchoolInt;
            metadata[Key.BLOCK_POI_SHOP] = poiShopInt;
            metadata[Key.BLOCK_POI_LEISURE] = poiLeisureInt;
            metadata[Key.BLOCK_POI_FOOD] = poiFoodInt;
            metadata[Key.BLOCK_POI_SCHOOL] = poiSchoolInt;
            metadata[Key.BLOCK_POI_HOTEL] = poiHotelInt;
            metadata[Key.BLOCK_POI_PARKING] = poiParkingInt;
            // Rooms use the same rule; beds on the next statement are stored unconditionally.
            if (roomsInt != -1)
            {
                metadata[Key.BLOCK_ROOMS_OFFERED] = roomsInt;
            }
            metadata[Key.BLOCK_BEDS_OFFERED] = bedsInt;
            metadata[Key.BLOCK_CLUSTER_PERCENT] = clusterPercent;
            // The finished metadata goes to output 0, the component's only output.
            DA.SetData(0, metadata);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return PrisarixIcons.BlcokMetadata;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("e90cdaf5-a670-4de7-bf79-6d7577fd874f"); }
        }
    }
}
