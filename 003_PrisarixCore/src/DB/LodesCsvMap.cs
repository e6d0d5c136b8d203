/*
 * Tells CsvHelper how to turn one CSV row into a Tile. Fips is read from the w_geocode column and
 * Point is never read. The twenty columns CNS01 to CNS20 are parsed as integers and folded into a
 * seven-element JobCounts array.
 */
using System;
using System.Reflection;
using System.Text;
using CsvHelper.Configuration;
using MongoDB.Driver.GeoJsonObjectModel;
using MongoDB.Driver.GeoJsonObjectModel.Serializers;
using Prisarix.Core.Data;

namespace Prisarix.Core.DB
{
	public class LodesCsvMap:ClassMap<Tile>
	{
		 public LodesCsvMap(){
			Map(m=>m.Fips).Name("w_geocode");
			Map(m=>m.Point).Ignore();
			// Each CNS column is used exactly once. Slots 0, 3, 4 and 5 sum several columns, and
			// slots 1, 2 and 6 hold CNS17, CNS18 and CNS15 alone. Reordering these entries changes
			// which slot every later reader sees. A field that is not an integer makes
			// Convert.ToInt32 throw, and the whole row fails.
			Map(m=>m.JobCounts).Convert(args=>new int[]{ //In the same order as the tile file.
				(
					Convert.ToInt32(args.Row.GetField("CNS06")) + //7
					Convert.ToInt32(args.Row.GetField("CNS07")) + //6
					Convert.ToInt32(args.Row.GetField("CNS08")) + //13
					Convert.ToInt32(args.Row.GetField("CNS11")) + //20
					Convert.ToInt32(args.Row.GetField("CNS19"))//8
				),//36
				Convert.ToInt32(args.Row.GetField("CNS17")), //25
				Convert.ToInt32(args.Row.GetField("CNS18")), //26 
				(
					Convert.ToInt32(args.Row.GetField("CNS14")) +//16
					Convert.ToInt32(args.Row.GetField("CNS20"))//21
				),//31
				(
					Convert.ToInt32(args.Row.GetField("CNS01")) +//19
					Convert.ToInt32(args.Row.GetField("CNS02")) +//2
					Convert.ToInt32(args.Row.GetField("CNS03")) +//10
					Convert.ToInt32(args.Row.GetField("CNS04")) +//12
					Convert.ToInt32(args.Row.GetField("CNS05"))//17
				),
				(
					Convert.ToInt32(args.Row.GetField("CNS09")) + //10
					Convert.ToInt32(args.Row.GetField("CNS10")) + //1
					Convert.ToInt32(args.Row.GetField("CNS12")) + //15
					Convert.ToInt32(args.Row.GetField("CNS13"))+ //18
					Convert.ToInt32(args.Row.GetField("CNS16"))//24
				),
					Convert.ToInt32(args.Row.GetField("CNS15"))//14
			});

		 }
	}
}
