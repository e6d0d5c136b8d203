/*
 * Maps each CSV row to a TravelerClusterTile by reading columns by name; the polygon is never read
 * from the file.
 */
using CsvHelper.Configuration;
using System;
using System.Text;
using Prisarix.Core.Data;

namespace Prisarix.DB.Data
{
    public class ClusterCsvMap : ClassMap<TravelerClusterTile>
    {
        public ClusterCsvMap()
        {
            // int.Parse throws on an empty or non-numeric field, which fails that row.
            Map(m => m.PumaFips).Convert(x => int.Parse(x.Row.GetField("PumaFips")));
            Map(m => m.Polygon).Ignore();
            Map(m => m.ClusterDistribution).Convert(c => Prisarix.Core.CSVHelperX.TravelerClusterRow.ClusterDistribution(c.Row.GetField("ClusterDistribution")));
        }
    }
}
