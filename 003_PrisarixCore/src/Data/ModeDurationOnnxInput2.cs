/*
 * Packs one record of integer codes and a fixed-length float array into a flat object whose
 * properties carry ML.NET column names, so the object can be fed to a model whose inputs are
 * looked up by those names. The constructor copies eight integer codes into 64-bit integer columns
 * and spreads exactly eighty floats from the array across eighty named columns in a fixed order.
 * Each property is matched to its column by its ColumnName attribute, so the order of properties
 * in the class does not matter, but the array index read for each property does.
 */
using Microsoft.ML.Data;

namespace Prisarix.Core.Data {
	public class ModeDurationOnnxInput2 {
		/// <summary>
		/// The array must hold at least 80 elements. A null array throws NullReferenceException at
		/// the first read, and a shorter one throws IndexOutOfRangeException at the first missing
		/// index, so no instance is produced. Elements past index 79 are ignored. No range check or
		/// base shift is applied to the integer arguments despite their parameter names, so a value
		/// passed as 3 is stored as 3.
		/// </summary>
		public ModeDurationOnnxInput2(int cluster0based, int timeOfDay1based, int season1based, int isweekday, int originActivity0based, int destActivity0based, int preModeIndex, int preDurationLevelIndex, float[] ACC) {
			// Each int widens implicitly to long without loss. The parameter order differs from
			// the order of the assignments and of the columns, so callers must match arguments by
			// their position in the signature.
			Cluster = cluster0based;
			TimeOfDay = timeOfDay1based;
			Season = season1based;
			Weekday = isweekday;
			OriginActivity = originActivity0based;
			DestinationActivity = destActivity0based;
			PreviousMode = preModeIndex;
			PreviousDurationLevel = preDurationLevelIndex;
			// The array is read in blocks of eight, laid out as job0, job1, job2, jobo, poi0,
			// poi1, poi2, poio. The m0 prefix spans four blocks, d0 to d3, at indices 0 through
			// 31. Within any prefix the index is start + d*8 + slot, so m0_d3_poi1 reads 0 + 3*8 +
			// 5 = 29.
			m0_d0_job0 = ACC[0];
			m0_d0_job1 = ACC[1];
			m0_d0_job2 = ACC[2];
			m0_d0_jobo = ACC[3];
			m0_d0_poi0 = ACC[4];
			m0_d0_poi1 = ACC[5];
			m0_d0_poi2 = ACC[6];
			m0_d0_poio = ACC[7];
			m0_d1_job0 = ACC[8];
			m0_d1_job1 = ACC[9];
			m0_d1_job2 = ACC[10];
			m0_d1_jobo = ACC[11];
			m0_d1_poi0 = ACC[12];
			m0_d1_poi1 = ACC[13];
			m0_d1_poi2 = ACC[14];
			m0_d1_poio = ACC[15];
			m0_d2_job0 = ACC[16];
			m0_d2_job1 = ACC[17];
			m0_d2_job2 = ACC[18];
			m0_d2_jobo = ACC[19];
			m0_d2_poi0 = ACC[20];
			m0_d2_poi1 = ACC[21];
			m0_d2_poi2 = ACC[22];
			m0_d2_poio = ACC[23];
			m0_d3_job0 = ACC[24];
			m0_d3_job1 = ACC[25];
			m0_d3_job2 = ACC[26];
			m0_d3_jobo = ACC[27];
			m0_d3_poi0 = ACC[28];
			m0_d3_poi1 = ACC[29];
			m0_d3_poi2 = ACC[30];
			m0_d3_poio = ACC[31];
			// The m2 prefix has only three blocks, d0 to d2, at indices 32 through 55. For
			// example, m2_d1_poi0 reads 32 + 1*8 + 4 = 44.
			m2_d0_job0 = ACC[32];
			m2_d0_job1 = ACC[33];
			m2_d0_job2 = ACC[34];
			m2_d0_jobo = ACC[35];
			m2_d0_poi0 = ACC[36];
			m2_d0_poi1 = ACC[37];
			m2_d0_poi2 = ACC[38];
			m2_d0_poio = ACC[39];
			m2_d1_job0 = ACC[40];
			m2_d1_job1 = ACC[41];
			m2_d1_job2 = ACC[42];
			m2_d1_jobo = ACC[43];
			m2_d1_poi0 = ACC[44];
			m2_d1_poi1 = ACC[45];
			m2_d1_poi2 = ACC[46];
			m2_d1_poio = ACC[47];
			m2_d2_job0 = ACC[48];
			m2_d2_job1 = ACC[49];
			m2_d2_job2 = ACC[50];
			m2_d2_jobo = ACC[51];
			m2_d2_poi0 = ACC[52];
			m2_d2_poi1 = ACC[53];
			m2_d2_poi2 = ACC[54];
			m2_d2_poio = ACC[55];
			// The m3 prefix also has three blocks, at indices 56 through 79, so the last read is
			// ACC[79] and the array needs eighty entries. For example, m3_d2_job0 reads 56 + 2*8 +
			// 0 = 72.
			m3_d0_job0 = ACC[56];
			m3_d0_job1 = ACC[57];
			m3_d0_job2 = ACC[58];
			m3_d0_jobo = ACC[59];
			m3_d0_poi0 = ACC[60];
			m3_d0_poi1 = ACC[61];
			m3_d0_poi2 = ACC[62];
			m3_d0_poio = ACC[63];
			m3_d1_job0 = ACC[64];
			m3_d1_job1 = ACC[65];
			m3_d1_job2 = ACC[66];
			m3_d1_jobo = ACC[67];
			m3_d1_poi0 = ACC[68];
			m3_d1_poi1 = ACC[69];
			m3_d1_poi2 = ACC[70];
			m3_d1_poio = ACC[71];
			m3_d2_job0 = ACC[72];
			m3_d2_job1 = ACC[73];
			m3_d2_job2 = ACC[74];
			m3_d2_jobo = ACC[75];
			m3_d2_poi0 = ACC[76];
			m3_d2_poi1 = ACC[77];
			m3_d2_poi2 = ACC[78];
			m3_d2_poio = ACC[79];

		}
		

		/// <summary>
		/// The column binding uses the ColumnName strings, not the property names. Renaming a
		/// property is harmless, while changing a string here changes which input the value feeds.
		/// </summary>
		[ColumnName("pre_mode")]
		public long PreviousMode { get; set; }
		[ColumnName("pre_duration_level")]
		public long PreviousDurationLevel { get; set; }
		[ColumnName("cluster")]
		public long Cluster { get; set; }
		[ColumnName("time_period")]
		public long TimeOfDay { get; set; }
		[ColumnName("season")]
		public long Season { get; set; }
		/// <summary>
		/// Stores whatever was passed as isweekday, with no conversion to a flag. The column name
		/// differs from the property name.
		/// </summary>
		[ColumnName("tdwknd")]
		public long Weekday { get; set; }
		[ColumnName("origin")]
		public long OriginActivity { get; set; }
		[ColumnName("dest")]
		public long DestinationActivity { get; set; }
		/// <summary>
		/// These float columns mirror the array layout in the constructor. Adding or removing one
		/// means changing both the attribute list and the index mapping, so that the indices stay
		/// contiguous from 0 to 79.
		/// </summary>
		[ColumnName("m0_d0_job0")]
		public float m0_d0_job0 { get; set; }
		[ColumnName("m0_d0_job1")]
		public float m0_d0_job1 { get; set; }
		[ColumnName("m0_d0_job2")]
		public float m0_d0_job2 { get; set; }
		[ColumnName("m0_d0_jobo")]
		public float m0_d0_jobo { get; set; }
		[ColumnName("m0_d0_poi0")]
		public float m0_d0_poi0 { get; set; }
		[ColumnName("m0_d0_poi1")]
		public float m0_d0_poi1 { get; set; }
		[ColumnName("m0_d0_poi2")]
		public float m0_d0_poi2 { get; set; }
		[ColumnName("m0_d0_poio")]
		public float m0_d0_poio { get; set; }
		[ColumnName("m0_d1_job0")]
		public float m0_d1_job0 { get; set; }
		[ColumnName("m0_d1_job1")]
		public float m0_d1_job1 { get; set; }
		[ColumnName("m0_d1_job2")]
		public float m0_d1_job2 { get; set; }
		[ColumnName("m0_d1_jobo")]
		public float m0_d1_jobo { get; set; }
		[ColumnName("m0_d1_poi0")]
		public float m0_d1_poi0 { get; set; }
		[ColumnName("m0_d1_poi1")]
		public float m0_d1_poi1 { get; set; }
		[ColumnName("m0_d1_poi2")]
		public float m0_d1_poi2 { get; set; }
		[ColumnName("m0_d1_poio")]
		public float m0_d1_poio { get; set; }
		[ColumnName("m0_d2_job0")]
		public float m0_d2_job0 { get; set; }
		[ColumnName("m0_d2_job1")]
		public float m0_d2_job1 { get; set; }
		[ColumnName("m0_d2_job2")]
		public float m0_d2_job2 { get; set; }
		[ColumnName("m0_d2_jobo")]
		public float m0_d2_jobo { get; set; }
		[ColumnName("m0_d2_poi0")]
		public float m0_d2_poi0 { get; set; }
		[ColumnName("m0_d2_poi1")]
		public float m0_d2_poi1 { get; set; }
		[ColumnName("m0_d2_poi2")]
		public float m0_d2_poi2 { get; set; }
		[ColumnName("m0_d2_poio")]
		public float m0_d2_poio { get; set; }
		[ColumnName("m0_d3_job0")]
		public float m0_d3_job0 { get; set; }
		[ColumnName("m0_d3_job1")]
		public float m0_d3_job1 { get; set; }
		[ColumnName("m0_d3_job2")]
		public float m0_d3_job2 { get; set; }
		[ColumnName("m0_d3_jobo")]
		public float m0_d3_jobo { get; set; }
		[ColumnName("m0_d3_poi0")]
		public float m0_d3_poi0 { get; set; }
		[ColumnName("m0_d3_poi1")]
		public float m0_d3_poi1 { get; set; }
		[ColumnName("m0_d3_poi2")]
		public float m0_d3_poi2 { get; set; }
		[ColumnName("m0_d3_poio")]
		public float m0_d3_poio { get; set; }
		[ColumnName("m2_d0_job0")]
		public float m2_d0_job0 { get; set; }
		[ColumnName("m2_d0_job1")]
		public float m2_d0_job1 { get; set; }
		[ColumnName("m2_d0_job2")]
		public float m2_d0_job2 { get; set; }
		[ColumnName("m2_d0_jobo")]
		public float m2_d0_jobo { get; set; }
		[ColumnName("m2_d0_poi0")]
		public float m2_d0_poi0 { get; set; }
		[ColumnName("m2_d0_poi1")]
		public float m2_d0_poi1 { get; set; }
		[ColumnName("m2_d0_poi2")]
		public float m2_d0_poi2 { get; set; }
		[ColumnName("m2_d0_poio")]
		public float m2_d0_poio { get; set; }
		[ColumnName("m2_d1_job0")]
		public float m2_d1_job0 { get; set; }
		[ColumnName("m2_d1_job1")]
		public float m2_d1_job1 { get; set; }
		[ColumnName("m2_d1_job2")]
		public float m2_d1_job2 { get; set; }
		[ColumnName("m2_d1_jobo")]
		public float m2_d1_jobo { get; set; }
		[ColumnName("m2_d1_poi0")]
		public float m2_d1_poi0 { get; set; }
		[ColumnName("m2_d1_poi1")]
		public float m2_d1_poi1 { get; set; }
		[ColumnName("m2_d1_poi2")]
		public float m2_d1_poi2 { get; set; }
		[ColumnName("m2_d1_poio")]
		public float m2_d1_poio { get; set; }
		[ColumnName("m2_d2_job0")]
		public float m2_d2_job0 { get; set; }
		[ColumnName("m2_d2_job1")]
		public float m2_d2_job1 { get; set; }
		[ColumnName("m2_d2_job2")]
		public float m2_d2_job2 { get; set; }
		[ColumnName("m2_d2_jobo")]
		public float m2_d2_jobo { get; set; }
		[ColumnName("m2_d2_poi0")]
		public float m2_d2_poi0 { get; set; }
		[ColumnName("m2_d2_poi1")]
		public float m2_d2_poi1 { get; set; }
		[ColumnName("m2_d2_poi2")]
		public float m2_d2_poi2 { get; set; }
		[ColumnName("m2_d2_poio")]
		public float m2_d2_poio { get; set; }
		[ColumnName("m3_d0_job0")]
		public float m3_d0_job0 { get; set; }
		[ColumnName("m3_d0_job1")]
		public float m3_d0_job1 { get; set; }
		[ColumnName("m3_d0_job2")]
		public float m3_d0_job2 { get; set; }
		[ColumnName("m3_d0_jobo")]
		public float m3_d0_jobo { get; set; }
		[ColumnName("m3_d0_poi0")]
		public float m3_d0_poi0 { get; set; }
		[ColumnName("m3_d0_poi1")]
		public float m3_d0_poi1 { get; set; }
		[ColumnName("m3_d0_poi2")]
		public float m3_d0_poi2 { get; set; }
		[ColumnName("m3_d0_poio")]
		public float m3_d0_poio { get; set; }
		[ColumnName("m3_d1_job0")]
		public float m3_d1_job0 { get; set; }
		[ColumnName("m3_d1_job1")]
		public float m3_d1_job1 { get; set; }
		[ColumnName("m3_d1_job2")]
		public float m3_d1_job2 { get; set; }
		[ColumnName("m3_d1_jobo")]
		public float m3_d1_jobo { get; set; }
		[ColumnName("m3_d1_poi0")]
		public float m3_d1_poi0 { get; set; }
		[ColumnName("m3_d1_poi1")]
		public float m3_d1_poi1 { get; set; }
		[ColumnName("m3_d1_poi2")]
		public float m3_d1_poi2 { get; set; }
		[ColumnName("m3_d1_poio")]
		public float m3_d1_poio { get; set; }
		[ColumnName("m3_d2_job0")]
		public float m3_d2_job0 { get; set; }
		[ColumnName("m3_d2_job1")]
		public float m3_d2_job1 { get; set; }
		[ColumnName("m3_d2_job2")]
		public float m3_d2_job2 { get; set; }
		[ColumnName("m3_d2_jobo")]
		public float m3_d2_jobo { get; set; }
		[ColumnName("m3_d2_poi0")]
		public float m3_d2_poi0 { get; set; }
		[ColumnName("m3_d2_poi1")]
		public float m3_d2_poi1 { get; set; }
		[ColumnName("m3_d2_poi2")]
		public float m3_d2_poi2 { get; set; }
		/// <summary>
		/// This is the last column, filled from ACC[79]. The public setters let a caller overwrite
		/// any value after construction, before the object is passed on.
		/// </summary>
		[ColumnName("m3_d2_poio")]
		public float m3_d2_poio { get; set; }
	}
}
