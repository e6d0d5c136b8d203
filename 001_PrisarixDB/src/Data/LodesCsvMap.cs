using CsvHelper.Configuration;
using MongoDB.Driver.GeoJsonObjectModel;
using System;
using System.Text;
using Prisarix.Core.CSVHelperX;
using Prisarix.Core.Data;

namespace Prisarix.DB.Data
{
    /// <summary>
    /// define how to translate a csv row to Tile
    /// </summary>
    public class LodesCsvMap : ClassMap<Prisarix.Core.Data.Tile>//this is a fluent api, basically define the mapping between each item
    {
        public LodesCsvMap()
        {
            // The Fips column name comes from a shared constant, while JobCounts is read by a
            // fixed header.
            Map(m => m.Fips).Name(Prisarix.Core.Data.Key.CSV_COLUMN_1_NAME);
            // The point is not in the CSV and stays unset after mapping.
            Map(m => m.Point).Ignore();
            Map(m => m.JobCounts).Convert(c => TileRow.JobCounts(c.Row.GetField("JobCounts")));
        }
    }
}
