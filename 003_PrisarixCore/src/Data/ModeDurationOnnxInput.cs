using Microsoft.ML.Data;
using System;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Values reach the model by column name, so the order the properties are declared in has no
    /// effect. What must match the caller's array layout is the sequence of ACC indices in the
    /// constructor.
    /// </summary>
    public class ModeDurationOnnxInput
    {
        /// <summary>
        /// The constructor builds this from the previous mode index plus one, an underscore, then
        /// the previous duration level index unchanged. The mode part is therefore 1-based, while
        /// the level part keeps whatever base the caller passes. It reaches the model as a string
        /// tensor.
        /// </summary>
        [ColumnName("pre_mode_duration_level")]
        public string PreviousModeDurationLevel { get; set; }

        /// <summary>
        /// Bound to the column name label but holding the cluster index. The index is copied
        /// without a shift, so it stays 0-based, unlike the weekday field.
        /// </summary>
        [ColumnName("label")]
        public long Cluster { get; set; }

        [ColumnName("time_period")]
        public long TimeOfDay { get; set; } // 1-based

        [ColumnName("season")]
        public long Season { get; set; } // 1-based

        /// <summary>
        /// Set from the weekday flag plus one, so a 0/1 flag arrives here as 1/2.
        /// </summary>
        [ColumnName("tdwknd")]
        public long Tdwknd { get; set; } // 1-based

        /// <summary>
        /// Origin and destination are copied as given and stay 0-based. Only the previous mode
        /// inside the combined key gets shifted.
        /// </summary>
        [ColumnName("origin")]
        public long OriginActivity { get; set; }

        [ColumnName("dest")]
        public long DestinationActivity { get; set; }

        /// <summary>
        /// First of six 17-value blocks taken from the constructor's array; this m0_d0 block reads
        /// indices 0 to 16. Within every block the order is JobCount_0 to JobCount_6 at offsets
        /// 0-6, TotalPopulation at 7, AreaLandSqm at 8 and AreaLeisureParkSqm at 9. PoiCount
        /// Leisure, Shop, Food, Parking, Hotel and School follow at 10-15, and TotalPoiCount is at
        /// 16.
        /// </summary>
        [ColumnName("m0_d0_JobCount_0")]
        public float m0_d0_JobCount_0 { get; set; }

        [ColumnName("m0_d0_JobCount_1")]
        public float m0_d0_JobCount_1 { get; set; }

        [ColumnName("m0_d0_JobCount_2")]
        public float m0_d0_JobCount_2 { get; set; }

        [ColumnName("m0_d0_JobCount_3")]
        public float m0_d0_JobCount_3 { get; set; }

        [ColumnName("m0_d0_JobCount_4")]
        public float m0_d0_JobCount_4 { get; set; }

        [ColumnName("m0_d0_JobCount_5")]
        public float m0_d0_JobCount_5 { get; set; }

        [ColumnName("m0_d0_JobCount_6")]
        public float m0_d0_JobCount_6 { get; set; }

        /// <summary>
        /// Offset 7 in its block: index 7 here, then 24 in m0_d4, 41 in m1_d0, and so on in steps
        /// of 17.
        /// </summary>
        [ColumnName("m0_d0_TotalPopulation")]
        public float m0_d0_TotalPopulation { get; set; }

        [ColumnName("m0_d0_AreaLandSqm")]
        public float m0_d0_AreaLandSqm { get; set; }

        [ColumnName("m0_d0_AreaLeisureParkSqm")]
        public float m0_d0_AreaLeisureParkSqm { get; set; }

        [ColumnName("m0_d0_PoiCount_Leisure")]
        public float m0_d0_PoiCount_Leisure { get; set; }

        [ColumnName("m0_d0_PoiCount_Shop")]
        public float m0_d0_PoiCount_Shop { get; set; }

        [ColumnName("m0_d0_PoiCount_Food")]
        public float m0_d0_PoiCount_Food { get; set; }

        [ColumnName("m0_d0_PoiCount_Parking")]
        public float m0_d0_PoiCount_Parking { get; set; }

        [ColumnName("m0_d0_PoiCount_Hotel")]
        public float m0_d0_PoiCount_Hotel { get; set; }

        [ColumnName("m0_d0_PoiCount_School")]
        public float m0_d0_PoiCount_School { get; set; }

        /// <summary>
        /// Offset 16 is the last slot of a block. The next block begins straight after it, at index
        /// 17.
        /// </summary>
        [ColumnName("m0_d0_TotalPoiCount")]
        public float m0_d0_TotalPoiCount { get; set; }

        /// <summary>
        /// Second block, m0_d4, reads indices 17 to 33 in the same inner order.
        /// </summary>
        [ColumnName("m0_d4_JobCount_0")]
        public float m0_d4_JobCount_0 { get; set; }
        [ColumnName("m0_d4_JobCount_1")]
        public float m0_d4_JobCount_1 { get; set; }
        [ColumnName("m0_d4_JobCount_2")]
        public float m0_d4_JobCount_2 { get; set; }
        [ColumnName("m0_d4_JobCount_3")]
        public float m0_d4_JobCount_3 { get; set; }
        [ColumnName("m0_d4_JobCount_4")]
        public float m0_d4_JobCount_4 { get; set; }
        [ColumnName("m0_d4_JobCount_5")]
        public float m0_d4_JobCount_5 { get; set; }
        [ColumnName("m0_d4_JobCount_6")]
        public float m0_d4_JobCount_6 { get; set; }
        [ColumnName("m0_d4_TotalPopulation")]
        public float m0_d4_TotalPopulation { get; set; }
        [ColumnName("m0_d4_AreaLandSqm")]
        public float m0_d4_AreaLandSqm { get; set; }
        [ColumnName("m0_d4_AreaLeisureParkSqm")]
        public float m0_d4_AreaLeisureParkSqm { get; set; }
        [ColumnName("m0_d4_PoiCount_Leisure")]
        public float m0_d4_PoiCount_Leisure { get; set; }
        [ColumnName("m0_d4_PoiCount_Shop")]
        public float m0_d4_PoiCount_Shop { get; set; }
        [ColumnName("m0_d4_PoiCount_Food")]
        public float m0_d4_PoiCount_Food { get; set; }
        [ColumnName("m0_d4_PoiCount_Parking")]
        public float m0_d4_PoiCount_Parking { get; set; }
        [ColumnName("m0_d4_PoiCount_Hotel")]
        public float m0_d4_PoiCount_Hotel { get; set; }
        [ColumnName("m0_d4_PoiCount_School")]
        public float m0_d4_PoiCount_School { get; set; }
        [ColumnName("m0_d4_TotalPoiCount")]
        public float m0_d4_TotalPoiCount { get; set; }

        /// <summary>
        /// Third block, m1_d0, reads indices 34 to 50.
        /// </summary>
        [ColumnName("m1_d0_JobCount_0")]
        public float m1_d0_JobCount_0 { get; set; }
        [ColumnName("m1_d0_JobCount_1")]
        public float m1_d0_JobCount_1 { get; set; }
        [ColumnName("m1_d0_JobCount_2")]
        public float m1_d0_JobCount_2 { get; set; }
        [ColumnName("m1_d0_JobCount_3")]
        public float m1_d0_JobCount_3 { get; set; }
        [ColumnName("m1_d0_JobCount_4")]
        public float m1_d0_JobCount_4 { get; set; }
        [ColumnName("m1_d0_JobCount_5")]
        public float m1_d0_JobCount_5 { get; set; }
        [ColumnName("m1_d0_JobCount_6")]
        public float m1_d0_JobCount_6 { get; set; }
        [ColumnName("m1_d0_TotalPopulation")]
        public float m1_d0_TotalPopulation { get; set; }
        [ColumnName("m1_d0_AreaLandSqm")]
        public float m1_d0_AreaLandSqm { get; set; }
        [ColumnName("m1_d0_AreaLeisureParkSqm")]
        public float m1_d0_AreaLeisureParkSqm { get; set; }
        [ColumnName("m1_d0_PoiCount_Leisure")]
        public float m1_d0_PoiCount_Leisure { get; set; }
        [ColumnName("m1_d0_PoiCount_Shop")]
        public float m1_d0_PoiCount_Shop { get; set; }
        [ColumnName("m1_d0_PoiCount_Food")]
        public float m1_d0_PoiCount_Food { get; set; }
        [ColumnName("m1_d0_PoiCount_Parking")]
        public float m1_d0_PoiCount_Parking { get; set; }
        [ColumnName("m1_d0_PoiCount_Hotel")]
        public float m1_d0_PoiCount_Hotel { get; set; }
        [ColumnName("m1_d0_PoiCount_School")]
        public float m1_d0_PoiCount_School { get; set; }
        [ColumnName("m1_d0_TotalPoiCount")]
        public float m1_d0_TotalPoiCount { get; set; }

        /// <summary>
        /// Fourth block, m1_d4, reads indices 51 to 67.
        /// </summary>
        [ColumnName("m1_d4_JobCount_0")]
        public float m1_d4_JobCount_0 { get; set; }
        [ColumnName("m1_d4_JobCount_1")]
        public float m1_d4_JobCount_1 { get; set; }
        [ColumnName("m1_d4_JobCount_2")]
        public float m1_d4_JobCount_2 { get; set; }
        [ColumnName("m1_d4_JobCount_3")]
        public float m1_d4_JobCount_3 { get; set; }
        [ColumnName("m1_d4_JobCount_4")]
        public float m1_d4_JobCount_4 { get; set; }
        [ColumnName("m1_d4_JobCount_5")]
        public float m1_d4_JobCount_5 { get; set; }
        [ColumnName("m1_d4_JobCount_6")]
        public float m1_d4_JobCount_6 { get; set; }
        [ColumnName("m1_d4_TotalPopulation")]
        public float m1_d4_TotalPopulation { get; set; }
        [ColumnName("m1_d4_AreaLandSqm")]
        public float m1_d4_AreaLandSqm { get; set; }
        [ColumnName("m1_d4_AreaLeisureParkSqm")]
        public float m1_d4_AreaLeisureParkSqm { get; set; }
        [ColumnName("m1_d4_PoiCount_Leisure")]
        public float m1_d4_PoiCount_Leisure { get; set; }
        [ColumnName("m1_d4_PoiCount_Shop")]
        public float m1_d4_PoiCount_Shop { get; set; }
        [ColumnName("m1_d4_PoiCount_Food")]
        public float m1_d4_PoiCount_Food { get; set; }
        [ColumnName("m1_d4_PoiCount_Parking")]
        public float m1_d4_PoiCount_Parking { get; set; }
        [ColumnName("m1_d4_PoiCount_Hotel")]
        public float m1_d4_PoiCount_Hotel { get; set; }
        [ColumnName("m1_d4_PoiCount_School")]
        public float m1_d4_PoiCount_School { get; set; }
        [ColumnName("m1_d4_TotalPoiCount")]
        public float m1_d4_TotalPoiCount { get; set; }


        /// <summary>
        /// Fifth block, m3_d0, reads indices 68 to 84. The prefixes go from m1 straight to m3,
        /// while the array indices stay contiguous.
        /// </summary>
        [ColumnName("m3_d0_JobCount_0")]
        public float m3_d0_JobCount_0 { get; set; }
        [ColumnName("m3_d0_JobCount_1")]
        public float m3_d0_JobCount_1 { get; set; }
        [ColumnName("m3_d0_JobCount_2")]
        public float m3_d0_JobCount_2 { get; set; }
        [ColumnName("m3_d0_JobCount_3")]
        public float m3_d0_JobCount_3 { get; set; }
        [ColumnName("m3_d0_JobCount_4")]
        public float m3_d0_JobCount_4 { get; set; }
        [ColumnName("m3_d0_JobCount_5")]
        public float m3_d0_JobCount_5 { get; set; }
        [ColumnName("m3_d0_JobCount_6")]
        public float m3_d0_JobCount_6 { get; set; }
        [ColumnName("m3_d0_TotalPopulation")]
        public float m3_d0_TotalPopulation { get; set; }
        [ColumnName("m3_d0_AreaLandSqm")]
        public float m3_d0_AreaLandSqm { get; set; }
        [ColumnName("m3_d0_AreaLeisureParkSqm")]
        public float m3_d0_AreaLeisureParkSqm { get; set; }
        [ColumnName("m3_d0_PoiCount_Leisure")]
        public float m3_d0_PoiCount_Leisure { get; set; }
        [ColumnName("m3_d0_PoiCount_Shop")]
        public float m3_d0_PoiCount_Shop { get; set; }
        [ColumnName("m3_d0_PoiCount_Food")]
        public float m3_d0_PoiCount_Food { get; set; }
        [ColumnName("m3_d0_PoiCount_Parking")]
        public float m3_d0_PoiCount_Parking { get; set; }
        [ColumnName("m3_d0_PoiCount_Hotel")]
        public float m3_d0_PoiCount_Hotel { get; set; }
        [ColumnName("m3_d0_PoiCount_School")]
        public float m3_d0_PoiCount_School { get; set; }
        [ColumnName("m3_d0_TotalPoiCount")]
        public float m3_d0_TotalPoiCount { get; set; }

        /// <summary>
        /// Sixth and last block, m3_d4, reads indices 85 to 101, which makes 102 the smallest array
        /// length the constructor accepts.
        /// </summary>
        [ColumnName("m3_d4_JobCount_0")]
        public float m3_d4_JobCount_0 { get; set; }
        [ColumnName("m3_d4_JobCount_1")]
        public float m3_d4_JobCount_1 { get; set; }
        [ColumnName("m3_d4_JobCount_2")]
        public float m3_d4_JobCount_2 { get; set; }
        [ColumnName("m3_d4_JobCount_3")]
        public float m3_d4_JobCount_3 { get; set; }
        [ColumnName("m3_d4_JobCount_4")]
        public float m3_d4_JobCount_4 { get; set; }
        [ColumnName("m3_d4_JobCount_5")]
        public float m3_d4_JobCount_5 { get; set; }
        [ColumnName("m3_d4_JobCount_6")]
        public float m3_d4_JobCount_6 { get; set; }
        [ColumnName("m3_d4_TotalPopulation")]
        public float m3_d4_TotalPopulation { get; set; }
        [ColumnName("m3_d4_AreaLandSqm")]
        public float m3_d4_AreaLandSqm { get; set; }
        [ColumnName("m3_d4_AreaLeisureParkSqm")]
        public float m3_d4_AreaLeisureParkSqm { get; set; }
        [ColumnName("m3_d4_PoiCount_Leisure")]
        public float m3_d4_PoiCount_Leisure { get; set; }
        [ColumnName("m3_d4_PoiCount_Shop")]
        public float m3_d4_PoiCount_Shop { get; set; }
        [ColumnName("m3_d4_PoiCount_Food")]
        public float m3_d4_PoiCount_Food { get; set; }
        [ColumnName("m3_d4_PoiCount_Parking")]
        public float m3_d4_PoiCount_Parking { get; set; }
        [ColumnName("m3_d4_PoiCount_Hotel")]
        public float m3_d4_PoiCount_Hotel { get; set; }
        [ColumnName("m3_d4_PoiCount_School")]
        public float m3_d4_PoiCount_School { get; set; }
        [ColumnName("m3_d4_TotalPoiCount")]
        public float m3_d4_TotalPoiCount { get; set; }

        /// <summary>
        /// The six weather features are copied from the constructor's arguments with no scaling or
        /// range check. They reach the model in whatever units the caller supplies.
        /// </summary>
        [ColumnName("temperature")]
        public float Temperature { get; set; }
        [ColumnName("wind_speed")]
        public float WindSpeed { get; set; }
        [ColumnName("relative_humidity")]
        public float RelativeHumidity { get; set; }
        [ColumnName("ghi")]
        public float Ghi { get; set; }
        [ColumnName("dhi")]
        public float Dhi { get; set; }
        [ColumnName("dni")]
        public float Dni { get; set; }

        /// <summary>
        /// Copies every argument into its property, widening int to long without loss. ACC must
        /// hold at least 102 values. A null array throws NullReferenceException at the first read,
        /// and a shorter one throws IndexOutOfRangeException part way through. Values past index
        /// 101 are ignored.
        /// </summary>
        public ModeDurationOnnxInput(int cluster0based, 
            int timeOfDay1based, 
            int season1based,
            int isweekday, 
            int originActivity0based,
            int destActivity0based, 
            int preModeIndex,
            int preDurationLevelIndex,
            float[] ACC, 
            float temperature,
            float wind_speed,
            float relative_humidity,
            float ghi,
            float dhi,
            float dni)
        {
            // Stored as given, still 0-based; unlike the weekday flag, no offset is applied.
            Cluster = cluster0based;
            // Time and season are expected to be 1-based already and pass through unchanged;
            // nothing checks their range.
            TimeOfDay = timeOfDay1based;
            Season = season1based;
            // Maps the 0/1 flag onto codes 1/2: isweekday 0 becomes 1, and 1 becomes 2.
            Tdwknd = isweekday + 1;
            // No shift here, so a 0-based origin index of 3 reaches the model as 3.
            OriginActivity = originActivity0based;
            DestinationActivity = destActivity0based;
            // Example: preModeIndex 2 with preDurationLevelIndex 0 gives "3_0", and preModeIndex 0
            // with level 4 gives "1_4". Only the mode part is incremented, so changing the base of
            // either index changes the key string the model receives.
            PreviousModeDurationLevel = string.Join("_", [
                Convert.ToString(preModeIndex + 1),
                Convert.ToString(preDurationLevelIndex)
            ]);
            // Weather values are assigned before any array read and copied as given.
            Temperature = temperature;
            WindSpeed = wind_speed;
            RelativeHumidity = relative_humidity;
            Ghi = ghi;
            Dhi = dhi;
            Dni = dni;
            // Worked offset: block b starts at index 17 * b. So m1_d4_PoiCount_Shop (block 3,
            // offset 11) reads ACC[51 + 11] = ACC[62].
            m0_d0_JobCount_0 = ACC[0];
            m0_d0_JobCount_1 = ACC[1];
            m0_d0_JobCount_2 = ACC[2];
            m0_d0_JobCount_3 = ACC[3];
            m0_d0_JobCount_4 = ACC[4];
            m0_d0_JobCount_5 = ACC[5];
            m0_d0_JobCount_6 = ACC[6];
            m0_d0_TotalPopulation = ACC[7];
            m0_d0_AreaLandSqm = ACC[8];
            m0_d0_AreaLeisureParkSqm = ACC[9];
            m0_d0_PoiCount_Leisure = ACC[10];
            m0_d0_PoiCount_Shop = ACC[11];
            m0_d0_PoiCount_Food = ACC[12];
            m0_d0_PoiCount_Parking = ACC[13];
            m0_d0_PoiCount_Hotel = ACC[14];
            m0_d0_PoiCount_School = ACC[15];
            m0_d0_TotalPoiCount = ACC[16];
            m0_d4_JobCount_0 = ACC[17];
            m0_d4_JobCount_1 = ACC[18];
            m0_d4_JobCount_2 = ACC[19];
            m0_d4_JobCount_3 = ACC[20];
            m0_d4_JobCount_4 = ACC[21];
            m0_d4_JobCount_5 = ACC[22];
            m0_d4_JobCount_6 = ACC[23];
            m0_d4_TotalPopulation = ACC[24];
            m0_d4_AreaLandSqm = ACC[25];
            m0_d4_AreaLeisureParkSqm = ACC[26];
            m0_d4_PoiCount_Leisure = ACC[27];
            m0_d4_PoiCount_Shop = ACC[28];
            m0_d4_PoiCount_Food = ACC[29];
            m0_d4_PoiCount_Parking = ACC[30];
            m0_d4_PoiCount_Hotel = ACC[31];
            m0_d4_PoiCount_School = ACC[32];
            m0_d4_TotalPoiCount = ACC[33];
            // Index 34 = 2 * 17 opens the m1_d0 block, right after m0_d4's TotalPoiCount at 33.
            m1_d0_JobCount_0 = ACC[34];
            m1_d0_JobCount_1 = ACC[35];
            m1_d0_JobCount_2 = ACC[36];
            m1_d0_JobCount_3 = ACC[37];
            m1_d0_JobCount_4 = ACC[38];
            m1_d0_JobCount_5 = ACC[39];
            m1_d0_JobCount_6 = ACC[40];
            m1_d0_TotalPopulation = ACC[41];
            m1_d0_AreaLandSqm = ACC[42];
            m1_d0_AreaLeisureParkSqm = ACC[43];
            m1_d0_PoiCount_Leisure = ACC[44];
            m1_d0_PoiCount_Shop = ACC[45];
            m1_d0_PoiCount_Food = ACC[46];
            m1_d0_PoiCount_Parking = ACC[47];
            m1_d0_PoiCount_Hotel = ACC[48];
            m1_d0_PoiCount_School = ACC[49];
            m1_d0_TotalPoiCount = ACC[50];
            m1_d4_JobCount_0 = ACC[51];
            m1_d4_JobCount_1 = ACC[52];
            m1_d4_JobCount_2 = ACC[53];
            m1_d4_JobCount_3 = ACC[54];
            m1_d4_JobCount_4 = ACC[55];
            m1_d4_JobCount_5 = ACC[56];
            m1_d4_JobCount_6 = ACC[57];
            m1_d4_TotalPopulation = ACC[58];
            m1_d4_AreaLandSqm = ACC[59];
            m1_d4_AreaLeisureParkSqm = ACC[60];
            m1_d4_PoiCount_Leisure = ACC[61];
            m1_d4_PoiCount_Shop = ACC[62];
            m1_d4_PoiCount_Food = ACC[63];
            m1_d4_PoiCount_Parking = ACC[64];
            m1_d4_PoiCount_Hotel = ACC[65];
            m1_d4_PoiCount_School = ACC[66];
            m1_d4_TotalPoiCount = ACC[67];
            // The indices run on from 67 without a gap, so m3_d0 occupies the array slots right
            // after m1_d4.
            m3_d0_JobCount_0 = ACC[68];
            m3_d0_JobCount_1 = ACC[69];
            m3_d0_JobCount_2 = ACC[70];
            m3_d0_JobCount_3 = ACC[71];
            m3_d0_JobCount_4 = ACC[72];
            m3_d0_JobCount_5 = ACC[73];
            m3_d0_JobCount_6 = ACC[74];
            m3_d0_TotalPopulation = ACC[75];
            m3_d0_AreaLandSqm = ACC[76];
            m3_d0_AreaLeisureParkSqm = ACC[77];
            m3_d0_PoiCount_Leisure = ACC[78];
            m3_d0_PoiCount_Shop = ACC[79];
            m3_d0_PoiCount_Food = ACC[80];
            m3_d0_PoiCount_Parking = ACC[81];
            m3_d0_PoiCount_Hotel = ACC[82];
            m3_d0_PoiCount_School = ACC[83];
            m3_d0_TotalPoiCount = ACC[84];
            m3_d4_JobCount_0 = ACC[85];
            m3_d4_JobCount_1 = ACC[86];
            m3_d4_JobCount_2 = ACC[87];
            m3_d4_JobCount_3 = ACC[88];
            m3_d4_JobCount_4 = ACC[89];
            m3_d4_JobCount_5 = ACC[90];
            m3_d4_JobCount_6 = ACC[91];
            m3_d4_TotalPopulation = ACC[92];
            m3_d4_AreaLandSqm = ACC[93];
            m3_d4_AreaLeisureParkSqm = ACC[94];
            m3_d4_PoiCount_Leisure = ACC[95];
            m3_d4_PoiCount_Shop = ACC[96];
            m3_d4_PoiCount_Food = ACC[97];
            m3_d4_PoiCount_Parking = ACC[98];
            m3_d4_PoiCount_Hotel = ACC[99];
            m3_d4_PoiCount_School = ACC[100];
            // ACC[101] is the highest index read, so any array shorter than 102 fails here or
            // earlier.
            m3_d4_TotalPoiCount = ACC[101];
        }
    }
}
