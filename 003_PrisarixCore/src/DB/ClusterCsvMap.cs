/*
 * Tells CsvHelper how to turn one CSV row into a TravelerClusterTile. The puma column becomes
 * PumaFips, Polygon is never read, and the columns headed 0 to 7 become ClusterDistribution.
 */
using System;
using System.Reflection;
using System.Text;
using CsvHelper.Configuration;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver.GeoJsonObjectModel;
using MongoDB.Driver.GeoJsonObjectModel.Serializers;
using Prisarix.Core.Data;
using Prisarix.DB.Data;

namespace Prisarix.Core.DB
{
	public class ClusterCsvMap:ClassMap<TravelerClusterTile>
	{
		 public ClusterCsvMap(){
			Map(m=>m.PumaFips).Convert(args=>Convert.ToInt32(args.Row.GetField("puma")));
			Map(m=>m.Polygon).Ignore();
			// Element k comes from the column named "k", so the array order follows the headers,
			// not their position in the file.
			Map(m=>m.ClusterDistribution).Convert(args=>new double[]{
				Convert.ToDouble(args.Row.GetField("0")),
				Convert.ToDouble(args.Row.GetField("1")),
				Convert.ToDouble(args.Row.GetField("2")),
				Convert.ToDouble(args.Row.GetField("3")),
				Convert.ToDouble(args.Row.GetField("4")),
				Convert.ToDouble(args.Row.GetField("5")),
				Convert.ToDouble(args.Row.GetField("6")),
				Convert.ToDouble(args.Row.GetField("7"))
			});
		 }
	}
	
}
