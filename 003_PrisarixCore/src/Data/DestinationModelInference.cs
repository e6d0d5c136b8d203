using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Onnx;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Builds inputs for the mode-duration ONNX model and runs it, one prediction per input, in
    /// input order.
    /// </summary>
    public static class ModeChoice
    {

        /// <summary>
        /// A new MLContext, pipeline and prediction engine are built on every call, so batch inputs
        /// into one call rather than calling per item. An empty list still loads the model and
        /// returns an empty list.
        /// </summary>
        public static List<OnnxOutput> PredictModeDuration(string onnxFilePath, List<ModeDurationOnnxInput> inputList)
        {
            // 1. Load ONNX
            var mlContext = new MLContext();
            var pipeline = mlContext.GetModeDurationPredictionPipeline(onnxFilePath);

            // 2. Create prediction engine
            var predictionEngine = mlContext.Model.CreatePredictionEngine<ModeDurationOnnxInput, OnnxOutput>(pipeline);

            return inputList.Select(i => predictionEngine.Predict(i)).ToList();
        }

        /// <summary>
        /// One input per TAZ, all sharing the same time, season, weekday, activity pair and
        /// traveler cluster; only ACC and weather vary by zone. Output order matches the TAZ list.
        /// </summary>
        public static List<ModeDurationOnnxInput> GenerateModeDurationInputs(List<Location> TAZs, 
            int timeOfDay1based,
            int season1based,
            int weekday,
            int startAct0based,
            int destAct0based,
            int travelerCluster0based)
        {
            var result = new List<ModeDurationOnnxInput>();

            // The model has no density column; with no previous trip (-1, -1) it reads the zone's
            // weather at the season and time of day instead.
            int w = Key.ParseWeatherDataIndex(Key.SeasonOptions[season1based - 1], Key.TimeOfDayOptions[timeOfDay1based - 1]);
            foreach (var taz in TAZs)
            {
                var input = new ModeDurationOnnxInput(
                    travelerCluster0based,
                    timeOfDay1based,
                    season1based,
                    weekday,
                    startAct0based,
                    destAct0based,
                    -1, -1,
                    taz.UrbanFeatures.ACC.Select(x => Convert.ToSingle(x)).ToArray(),
                    (float)taz.Temperature[w], (float)taz.WindSpeed[w], (float)taz.RelativeHumidity[w],
                    (float)taz.GHI[w], (float)taz.DHI[w], (float)taz.DNI[w]
                );

                result.Add(input);
            }

            return result;
        }

        public static List<ModeDurationOnnxInput> GenerateModeDurationInputs(List<Trip> trips, List<Location> TAZs)
        {
            var result = new List<ModeDurationOnnxInput>();

            foreach (var trip in trips)
            {
                // ClusterLabel is stored 1-based while the model takes a 0-based cluster, hence
                // the minus one. ACC and weather come from the trip origin, not the destination.
                int w = Key.ParseWeatherDataIndex(Key.SeasonOptions[trip.Season1Based - 1], Key.TimeOfDayOptions[trip.TimeOfDay1Based - 1]);
                var origin = trip.OriginLocation;
                var input = new ModeDurationOnnxInput(
                    trip.Traveler.ClusterLabel-1,
                    trip.TimeOfDay1Based,
                    trip.Season1Based,
                    trip.IsWeekday,
                    Key.ParseActiviyTypeIndex(trip.OriginActivity),
                    Key.ParseActiviyTypeIndex(trip.DestinationActivity),
                    -1, -1,
                    origin.UrbanFeatures.ACC.Select(x => Convert.ToSingle(x)).ToArray(),
                    (float)origin.Temperature[w], (float)origin.WindSpeed[w], (float)origin.RelativeHumidity[w],
                    (float)origin.GHI[w], (float)origin.DHI[w], (float)origin.DNI[w]
                );

                result.Add(input);
            }

            return result;
        }
    }

    public class OnnxOutput
    {
        /// <summary>
        /// Column names must match the ONNX graph outputs exactly, or ML.NET fails to bind them.
        /// </summary>
        [ColumnName("output_label")]
        public string[] OutputLabel { get; set; }

        [ColumnName("output_probability")]
        [OnnxSequenceType(typeof(IDictionary<string, float>))]
        public IEnumerable<IDictionary<string, float>> OutputProbability { get; set; }
    }
}
