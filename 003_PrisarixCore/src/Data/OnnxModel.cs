/*
 * Input row types for ONNX models run through ML.NET. Each ColumnName attribute binds a property
 * to the model input of that name, and every value is a long. Each constructor takes ints and
 * shifts the 0/1 weekday flag to 1/2. The three types share the label, time_period, season, tdwknd
 * and origin columns and differ only in their trailing columns, so a pipeline built with a list of
 * input names needs a row type that has every one of those names.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.ML.Data;

namespace Prisarix.Core.Data
{
    #region Trip Target
    /// <summary>
    /// Inputs for predicting trips count
    /// </summary>
    public class TripCountOnnxInput
    {

        /// <summary>
        /// The cluster goes in a column named label, which here is an input feature, not a
        /// prediction target.
        /// </summary>
        [ColumnName("label")] // Matches Python map="label"
        public long Cluster { get; set; }                // 0-based

        [ColumnName("time_period")] // Matches Python map="time_period"
        public long TimeOfDay { get; set; }             // 1-based

        [ColumnName("season")] // Matches Python map="season"
        public long Season { get; set; }                // 1-based

        [ColumnName("tdwknd")] // Matches Python map="tdwknd"
        public long Tdwknd { get; set; }              // 1 or 2

        [ColumnName("origin")] // Matches Python map="origin"
        public long OriginActivity { get; set; }       // 0-based

        /// <summary>
        /// The last input feature of the trip-count model; its name differs from the activity
        /// model's trip_count column.
        /// </summary>
        [ColumnName("previous_trip_count")]
        public long PreviousTripCount { get; set; }

        // Constructor for convenience
        public TripCountOnnxInput(
            int cluster0based,
            int timeOfDay1based,
            int season1based,
            int isweekday,
            int originActivity0based,
            int previousTripCount)
        {
            // Each int argument widens to long without loss.
            Cluster = cluster0based;
            TimeOfDay = timeOfDay1based;
            Season = season1based;
            // 0 becomes 1 and 1 becomes 2; nothing checks the range, so an argument of 2 would
            // give 3.
            Tdwknd = isweekday + 1;
            OriginActivity = originActivity0based;
            PreviousTripCount = previousTripCount;
        }

    }

    #endregion
    #region Activity Target
    /// <summary>
    /// Inputs for predicting activity count
    /// </summary>
    public class ActivityOnnxInput
    {
        [ColumnName("label")]    public long Cluster { get; set; }
        [ColumnName("time_period")] public long TimeOfDay { get; set; }
        [ColumnName("season")]   public long Season { get; set; }
        [ColumnName("tdwknd")]   public long Tdwknd { get; set; }
        [ColumnName("origin")]   public long OriginActivity { get; set; }
        /// <summary>
        /// trip_count takes the place of the trip-count model's previous_trip_count column.
        /// </summary>
        [ColumnName("trip_count")] public long TripCount { get; set; }

        public ActivityOnnxInput(
            int cluster0based,
            int timeOfDay1based,
            int season1based,
            int isweekday,
            int originActivity0based,
            int tripCount)
        {
            Cluster = cluster0based;
            TimeOfDay = timeOfDay1based;
            Season = season1based;
            Tdwknd = isweekday + 1;
            OriginActivity = originActivity0based;
            TripCount = tripCount;
        }

    }
    #endregion


    #region Start Time Target

    /// <summary>
    /// Inputs for predicting start time.
    /// </summary>
    public class StartTimeOnnxInput
    {
        [ColumnName("label")] // cluster
        public long Cluster { get; set; }               // 0-based

        [ColumnName("time_period")]
        public long TimeOfDay { get; set; }             // 1-based

        [ColumnName("season")]
        public long Season { get; set; }                // 1-based

        [ColumnName("tdwknd")]
        public long Weekday { get; set; }               // 1 or 2

        [ColumnName("origin")]
        public long OriginActivity { get; set; }        // 0-based

        /// <summary>
        /// Only this row type adds the destination activity as an input.
        /// </summary>
        [ColumnName("dest")]
        public long DestActivity { get; set; }          // 0-based

        [ColumnName("trip_count")]
        public long TripCount { get; set; }             // count as long

        public StartTimeOnnxInput(
            int cluster0based,
            int timeOfDay1based,
            int season1based,
            int isweekday,              // 0 or 1
            int originActivity0based,
            int destActivity0based,
            int tripCount)
        {
            // Same mapping as the other constructors: cluster, time period and season are passed
            // through unchanged.
            Cluster = cluster0based;
            TimeOfDay = timeOfDay1based;
            Season = season1based;
            Weekday = isweekday + 1;    // convert 0/1 to 1/2
            OriginActivity = originActivity0based;
            DestActivity = destActivity0based;
            TripCount = tripCount;
        }
    }
    #endregion

}
