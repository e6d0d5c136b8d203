/*
 * Writes a list of block locations to a CSV file at a given path, with no outputs. Solve reads the
 * blocks and the path, turns each block's urban features into one PrisarixCsvClass record and,
 * where a block has a travel-time matrix, packs four of its rows into comma-separated "index_time"
 * strings. GetRow pulls one row out of that two-dimensional matrix. CsvHelper then writes all
 * records at once with invariant culture, so numbers use a dot as the decimal separator whatever
 * the machine locale.
 */
using Grasshopper.Kernel;
using System.Drawing;
using System;
using Prisarix.Core;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using CsvHelper;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class SaveDataToCsvComponent : GH_BeautifulComponent
    {
        public SaveDataToCsvComponent()
          : base(Constants.Save, Constants.Save, Constants.Save, PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), Constants.Blocks, Constants.Blocks, Constants.Blocks, GH_ParamAccess.list);
            pManager.AddTextParameter(Constants.FilePath, Constants.FilePath, Constants.FilePath, GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        /// <summary>
        /// CsvHelper takes the header from the PrisarixCsvClass properties, so renaming them changes
        /// the column names.
        /// </summary>
        protected override void Solve(IGH_DataAccess DA)
        {
            List<Location> blocks = new List<Location>();
            _ = DA.GetDataList(0, blocks);
            string path = string.Empty;
            // If no path arrives, path stays an empty string and the StreamWriter constructor
            // below throws.
            _ = DA.GetData(1, ref path);
            List<PrisarixCsvClass> records = new List<PrisarixCsvClass>();
            foreach(var b in blocks)
            {
                // JobCounts is read at indices 0 to 6, so each block's JobCounts needs at least
                // seven entries or this initializer throws. TravelerDistribution becomes one text
                // field, e.g. [0.25, 0.75] gives "0.25,0.75", which CsvHelper quotes because it
                // holds the delimiter.
                var record = new PrisarixCsvClass()
                {
                    Index = b.Index,
                    Id = b.ID,
                    JobCount_0 = b.UrbanFeatures.JobCounts[0],
                    JobCount_1 = b.UrbanFeatures.JobCounts[1],
                    JobCount_2 = b.UrbanFeatures.JobCounts[2],
                    JobCount_3 = b.UrbanFeatures.JobCounts[3],
                    JobCount_4 = b.UrbanFeatures.JobCounts[4],
                    JobCount_5 = b.UrbanFeatures.JobCounts[5],
                    JobCount_6 = b.UrbanFeatures.JobCounts[6],
                    TotalPopulation = b.UrbanFeatures.TotalPopulation,
                    AreaLandSqm = b.UrbanFeatures.AreaLandSqm,
                    AreaLeisureParkSqm = b.UrbanFeatures.AreaLeisureParkSqm,
                    PoiCount_Food = b.UrbanFeatures.PoiCount_Food,
                    PoiCount_Hotel = b.UrbanFeatures.PoiCount_Hotel,
                    PoiCount_Leisure = b.UrbanFeatures.PoiCount_Leisure,
                    PoiCount_Parking = b.UrbanFeatures.PoiCount_Parking,
                    PoiCount_School = b.UrbanFeatures.PoiCount_School,
                    PoiCount_Shop = b.UrbanFeatures.PoiCount_Shop,
                    TotalPoiCount = b.UrbanFeatures.TotalPoiCount,
                    TravelerDistribution = String.Join(",", b.UrbanFeatures.ClusterDistribution.Select(x => x.ToString(CultureInfo.InvariantCulture)))
                };
                // When a block has no matrix, the four time columns keep whatever PrisarixCsvClass
                // gives them by default.
                if(b.TravelTimeToOtherBlocks != null)
                {
                    List<string> walkTime = new List<string>();
                    List<string> bikeTime = new List<string>();
                    List<string> vehicleTime = new List<string>();
                    List<string> transitTime = new List<string>();
                    // Rows 0 to 3 are read as walk, bike, vehicle and transit, so the matrix needs
                    // at least four rows; each column is the index of a target block.
                    var walks = GetRow(b.TravelTimeToOtherBlocks, 0);
                    var bikes = GetRow(b.TravelTimeToOtherBlocks, 1);
                    var vehicles = GetRow(b.TravelTimeToOtherBlocks, 2);
                    var transits = GetRow(b.TravelTimeToOtherBlocks, 3);
                    // All four rows come from one matrix, so they share the length of walks.
                    for(int i = 0; i < walks.Length; i++)
                    {
                        // Only positive times are kept, which is why each entry carries its column
                        // index: walks [0, 12.5, 0, 3] gives "1_12.5,3_3".
                        if(walks[i] > 0)
                        {
                            walkTime.Add(String.Join("_", i, walks[i].ToString(CultureInfo.InvariantCulture)));
                        }
                        if (bikes[i] > 0)
                        {
                            bikeTime.Add(String.Join("_", i, bikes[i].ToString(CultureInfo.InvariantCulture)));
                        }
                        if (vehicles[i] > 0)
                        {
                            vehicleTime.Add(String.Join("_", i, vehicles[i].ToString(CultureInfo.InvariantCulture)));
                        }
                        if (transits[i] > 0)
                        {
                            transitTime.Add(String.Join("_", i, transits[i].ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                    record.WalkTimeToOthers = String.Join(",", walkTime);
                    record.BikeTimeToOthers = String.Join(",", bikeTime);
                    record.VehicleTimeToOthers = String.Join(",", vehicleTime);
                    record.TransitTimeToOthers = String.Join(",", transitTime);
                }
                records.Add(record);
            }
            // StreamWriter creates or overwrites the file, and disposing both writers flushes the
            // records to disk.
            using (var writer = new StreamWriter(path))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csv.WriteRecords(records);
            }
        }
        /// <summary>
        /// Copies row rowNumber into a new array of matrix.GetLength(1) items, column by column; a
        /// row number outside the matrix throws IndexOutOfRangeException.
        /// </summary>
        public static T[] GetRow<T>(T[,] matrix, int rowNumber)
        {
            return Enumerable.Range(0, matrix.GetLength(1))
                             .Select(x => matrix[rowNumber, x])
                             .ToArray();
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override Bitmap Icon => null;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid(Constants.SaveDataToCsvGuid);
    }
}
