using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Onnx;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Core.Data;

public static class OnnxExtensions
{
    /// <summary>
    /// Names anonymous locations using only project blocks (no shapefiles/temp).
    /// - Allowlist states: NY, CA, WI, IA, OK, GA, AZ
    /// - Majority county FIPS (ST+CNTY) parsed from the block ID prefix
    /// - Fallback: GENERAL_URBAN / GENERAL_RURAL by population density
    /// </summary>
    public static string OnnxNameFromBlocks(List<Location> blocks, out string stateName)
    {
        // An empty or null list has nothing to vote on, so it throws rather than returning a name.
        if (blocks == null || blocks.Count == 0)
            throw new ArgumentException("Need blocks in project setting.");

        // Only these state abbreviations return a county name; any other state goes to the density
        // fallback.
        var allowed = new HashSet<string>(new[] { "NY", "CA", "WI", "IA", "OK", "GA", "AZ" }, StringComparer.OrdinalIgnoreCase);

        // 1) County (ST+CNTY) from blocks
        var countyVotes = new Dictionary<string, int>(StringComparer.Ordinal);
        var stateVotes = new Dictionary<string, int>(StringComparer.Ordinal);
        int totalPop = 0;
        double totalAreaSqm = 0.0;

        foreach (var b in blocks)
        {
            if (b == null) continue;
            // A) County/state votes from block.ID (STCNTY+tract...)
            string bid = null;

            // skip blocks without an ID
            bid = b.ID;
            if (string.IsNullOrWhiteSpace(bid))
                continue;
            // IDs shorter than five characters are skipped for voting but still add population and
            // area below.
            if (!string.IsNullOrWhiteSpace(b.ID) && b.ID.Length >= 5)
            {
                var state2 = b.ID.Substring(0, 2);                  // first 2 = state FIPS
                var cnty = b.ID.Substring(0, 5);                  // first 5 = state+county
                // Each block counts once, so the majority is by block count, not by population.
                countyVotes[cnty] = countyVotes.TryGetValue(cnty, out var c) ? c + 1 : 1;
                stateVotes[state2] = stateVotes.TryGetValue(state2, out var s2) ? s2 + 1 : 1;
            }

            // B) Population & area for density fallback
            var uf = b.UrbanFeatures;
            if (uf != null)
            {
                // Negative population or area is clamped to zero so bad records cannot shrink the
                // totals.
                totalPop += Math.Max(0, uf.TotalPopulation);
                totalAreaSqm += Math.Max(0.0, uf.AreaLandSqm); // landArea_m2
            }
        }

        // 2) Majority county vote (may be null)
        string countyBest = countyVotes.Count > 0
            ? countyVotes.OrderByDescending(kv => kv.Value).First().Key  // 5-digit ST+CNTY
            : null;

        // 3) Majority state vote (fallback source for state)
        string stateFipsBest = stateVotes.Count > 0
            ? stateVotes.OrderByDescending(kv => kv.Value).First().Key   // 2-digit
            : null;

        string countyName = string.Empty;
        string stateName_ = string.Empty; // 2-letter USPS via Key.StateFips_ShortName
        if (!string.IsNullOrWhiteSpace(countyBest))
        {
            // FirstOrDefault on a dictionary returns a default pair with a null Key when nothing
            // matches, and the check below depends on that. The table holds county names (Item3),
            // not FIPS codes, so a FIPS code finds no entry.
            var pair = Key.CountyFIPSDict.FirstOrDefault(kv => string.Equals(kv.Value.Item3, countyBest, System.StringComparison.Ordinal));
            // Map state FIPS -> USPS via dictionary
            foreach (var kv in Key.StateFips_ShortName)
            {
                var (stAbbrev, usps) = kv.Value;
                // The state comes from the majority state vote, which can differ from the state
                // prefix of the majority county.
                if (stAbbrev == stateFipsBest)
                {
                    stateName_ = usps.ToUpperInvariant();
                    break;
                }
            }

            // Prefer the county entry name when found
            if (!string.IsNullOrEmpty(pair.Key))
            {

                countyName = pair.Key.ToUpperInvariant();
            }
            else
            {
                // With no county entry, the returned name is the state abbreviation.
                countyName = stateName_; // county not found; fall back to the state abbreviation
            }
        }


        // 4) Allowlist state => use full Onnx name
        if (allowed.Contains(stateName_))
        {
            stateName = stateName_;
            return countyName;
        }

        // 5) Density fallback: compute from block population & area (no temp/shapes)
        double areaKm2 = totalAreaSqm / 1_000_000.0;
        // The floor of 1e-9 km² stops division by zero when no block has land area; zero
        // population then gives density 0, which is rural.
        double den = Math.Max(1e-9, areaKm2);
        double densityPerKm2 = totalPop / den;

        // Worked example: 50,000 people on 40,000,000 m² (40 km²) is 1,250 per km², so the result
        // is GENERAL_URBAN. Exactly 1000 counts as rural.
        var fallback = (densityPerKm2 > 1000.0) ? "GENERAL_URBAN" : "GENERAL_RURAL";
        // In the fallback, the out state name and the return value are both the category label.
        stateName = fallback;
        return fallback;
    }

    /// <summary>
    /// Builds the full grid for the trip-count model: activity types × clusters × 6 time periods ×
    /// COUNT_OF_TRIPCOUNT_OPTIONS previous counts. The season and weekday arguments are the same for
    /// every row.
    /// </summary>
    public static List<TripCountOnnxInput> GenerateAllPossibleTripCountInputs(int season1Based, int isWeekday)
    {
        var results = new List<TripCountOnnxInput>();

        // Loop over all major dimensions
        for (int activityIdx = 0; activityIdx < Key.COUNT_OF_ACTIVITY_TYPES; activityIdx++)
        {
            for (int clusterIdx = 0; clusterIdx < Key.COUNT_OF_CLUSTER; clusterIdx++)
            {
                // This loop variable is passed as the time-of-day argument, so it ranges over time
                // periods 1–6.
                foreach (int season in new[] { 1, 2, 3, 4, 5, 6 })
                {
                    // The previous-trip-count values are 0 to COUNT_OF_TRIPCOUNT_OPTIONS - 1, the
                    // layout PopulationCluster reads.
                    foreach (int dayNight in Enumerable.Range(0, Key.COUNT_OF_TRIPCOUNT_OPTIONS))
                    {
                        results.Add(new TripCountOnnxInput(
                            clusterIdx,      // Cluster 0-based
                            season,     // TimeOfDayIndex 1-based
                            season1Based,    // Season 1-based
                            isWeekday,       // IsWeekday 0 or 1
                            activityIdx,     // OriginActivity 0-based
                            dayNight         // PreviousTripCount
                        ));
                    }
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Same grid as the trip-count inputs, with the trip count in the last position.
    /// </summary>
    public static List<ActivityOnnxInput> GenerateAllPossibleActivityInputs(int season1Based, int isWeekday)
    {
        var results = new List<ActivityOnnxInput>();

        // Loop over all major dimensions
        for (int activityIdx = 0; activityIdx < Key.COUNT_OF_ACTIVITY_TYPES; activityIdx++)
        {
            for (int clusterIdx = 0; clusterIdx < Key.COUNT_OF_CLUSTER; clusterIdx++)
            {
                foreach (int season in new[] { 1, 2, 3, 4, 5, 6 })
                {
                    foreach (int tripCount in Enumerable.Range(0, Key.COUNT_OF_TRIPCOUNT_OPTIONS))
                    {
                        results.Add(new ActivityOnnxInput(
                            clusterIdx,      // Cluster 0-based
                            season,     // TimeOfDayIndex 1-based
                            season1Based,    // Season 1-based
                            isWeekday,       // IsWeekday 0 or 1
                            activityIdx,     // OriginActivity 0-based
                            tripCount
                        ));
                    }
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Each pair holds the previous trip at [0], which may be null, and the target trip at [1].
    /// </summary>
    public static List<ModeDurationOnnxInput> GenerateModeDurationInputs(List<Trip[]> trip_PreviousTrip)
    {
        var inputs = new List<ModeDurationOnnxInput>();

        foreach (var tripPair in trip_PreviousTrip)
        {
            // tripPair[0] = prev (may be null), tripPair[1] = target
            var target = tripPair[1];

            // -1 marks that there is no previous trip for both the mode and the duration features.
            int prevModeIndex = -1;
            int prevDurationLevelIndex = -1;
            if (tripPair[0] != null)
            {
                prevModeIndex = tripPair[0].ModeIndex;
                prevDurationLevelIndex = tripPair[0].DurationLevelIndex;
            }

            // Convert 1-based to 0-based for Season and TimePeriod:
            int season0based = target.Season1Based - 1;
            int tod0based = target.TimeOfDay1Based - 1;
            // Season and time of day are 1-based on trips, so they are shifted down by one to
            // index the option arrays; a value of 0 would go out of range.
            int WeatherDataIndex = Key.ParseWeatherDataIndex(Key.SeasonOptions[season0based], Key.TimeOfDayOptions[tod0based]); // Weather data index for the season and time of day

            // Build the input item
            var item = new ModeDurationOnnxInput(
                cluster0based: target.Traveler.ClusterLabel - 1,
                timeOfDay1based: target.TimeOfDay1Based,
                season1based: target.Season1Based,
                isweekday: target.IsWeekday,
                originActivity0based: Key.ParseActiviyTypeIndex(target.OriginActivity),
                destActivity0based: Key.ParseActiviyTypeIndex(target.DestinationActivity),
                preModeIndex: prevModeIndex,
                preDurationLevelIndex: prevDurationLevelIndex,
                ACC: target.OriginLocation.UrbanFeatures.ACC.Select(x => (float)x).ToArray(),
                temperature: (float)target.OriginLocation.Temperature[WeatherDataIndex],
                wind_speed: (float)target.OriginLocation.WindSpeed[WeatherDataIndex],
                relative_humidity: (float)target.OriginLocation.RelativeHumidity[WeatherDataIndex],
                ghi: (float)target.OriginLocation.GHI[WeatherDataIndex],
                dhi: (float)target.OriginLocation.DHI[WeatherDataIndex],
                dni: (float)target.OriginLocation.DNI[WeatherDataIndex]
            );

            inputs.Add(item);
        }

        return inputs;
    }

    /// <summary>
    /// The mode-duration model's pipeline, with the input columns of Key.OnnxInputFeatures_ModeDuration.
    /// </summary>
    public static ITransformer GetModeDurationPredictionPipeline(this MLContext mlContext, string onnxFilePath)
    {
        return GetPredictionPipeline<ModeDurationOnnxInput>(mlContext, onnxFilePath, Key.OnnxInputFeatures_ModeDuration);
    }

    /// <summary>
    /// Builds a fitted transformer for the given ONNX model and input column names.
    /// </summary>
    public static ITransformer GetPredictionPipeline<T>(MLContext mlContext, string onnxFilePath, string[] inputColumns)
    {
          // The ONNX model must expose exactly these output names to fill the output classes.
          string[] outputColumns = new[] { "output_label", "output_probability" };

        // Build the transform pipeline
        var pipeline = mlContext.Transforms
            .ApplyOnnxModel(outputColumns, inputColumns, onnxFilePath);

        // Fit on empty data of the input type just to get a transformer
        IDataView dataView = null;


        // Fitting needs only the schema, so an empty view of the input type is enough. Any type
        // not in this list leaves dataView null.
        if (typeof(T) == typeof(TripCountOnnxInput))
            dataView = mlContext.Data.LoadFromEnumerable(new List<TripCountOnnxInput>());
        else if (typeof(T) == typeof(ActivityOnnxInput))
            dataView = mlContext.Data.LoadFromEnumerable(new List<ActivityOnnxInput>());
        else if (typeof(T) == typeof(ModeDurationOnnxInput))
            dataView = mlContext.Data.LoadFromEnumerable(new List<ModeDurationOnnxInput>());
        else if (typeof(T) == typeof(StartTimeOnnxInput))
            dataView = mlContext.Data.LoadFromEnumerable(new List<StartTimeOnnxInput>());
        else if (typeof(T) == typeof(TravelerClassificationOnnxInput))
            dataView = mlContext.Data.LoadFromEnumerable(new List<TravelerClassificationOnnxInput>());

        var model = pipeline.Fit(dataView);
        return model;
    }


    /// <summary>
    /// Runs the specified ONNX model for each input in inputList.
    /// All ONNX input features must be in the given inputFeatureNames.
    /// Returns a list of output objects.
    /// </summary>
    public static List<TripCountActivityOnnxOutput> PredictFromOnnxModel(
       string onnxFilePath,
       List<TripCountOnnxInput> inputList,
       string[] inputFeatureNames
   )
    {
        // Each call loads the ONNX model again; a PredictionEngine is not thread-safe, so these
        // calls run predictions one after another.
        var mlContext = new MLContext();


        var onnxPredictionPipeline = GetPredictionPipeline<TripCountOnnxInput>(mlContext, onnxFilePath, inputFeatureNames);
        using var pipelineResources = onnxPredictionPipeline as IDisposable;
        using var onnxPredictionEngine = mlContext.Model.CreatePredictionEngine<TripCountOnnxInput, TripCountActivityOnnxOutput>(onnxPredictionPipeline);

        return inputList.Select(x => onnxPredictionEngine.Predict(x)).ToList();
    }

    public static List<TravelerClassificationOnnxOutput> PredictFromOnnxModel(
        string onnxFilePath,
        List<TravelerClassificationOnnxInput> inputList,
        string[] inputFeatureNames)
    {
        var mlContext = new MLContext();

        var onnxPredictionPipeline = GetPredictionPipeline<TravelerClassificationOnnxInput>(mlContext, onnxFilePath, inputFeatureNames);
        using var pipelineResources = onnxPredictionPipeline as IDisposable;

        using var onnxPredictionEngine = mlContext.Model
            .CreatePredictionEngine<TravelerClassificationOnnxInput, TravelerClassificationOnnxOutput>(onnxPredictionPipeline);

        return inputList.Select(x => onnxPredictionEngine.Predict(x)).ToList();
    }



    public static List<TripCountActivityOnnxOutput> PredictFromOnnxModel(
        string onnxFilePath,
        List<ActivityOnnxInput> inputList,
        string[] inputFeatureNames
        )
    {
        var mlContext = new MLContext();


        var onnxPredictionPipeline = GetPredictionPipeline<ActivityOnnxInput>( mlContext, onnxFilePath, inputFeatureNames);
        using var pipelineResources = onnxPredictionPipeline as IDisposable;
        using var onnxPredictionEngine = mlContext.Model.CreatePredictionEngine<ActivityOnnxInput, TripCountActivityOnnxOutput>(onnxPredictionPipeline);

        return inputList.Select(x => onnxPredictionEngine.Predict(x)).ToList();
    }


    public static List<TripCountActivityOnnxOutput> PredictFromOnnxModel(
        string onnxFilePath,
        List<StartTimeOnnxInput> inputList,
        string[] inputFeatureNames
        )
    {
        var mlContext = new MLContext();
        var onnxPredictionPipeline = GetPredictionPipeline<StartTimeOnnxInput>(mlContext, onnxFilePath, inputFeatureNames);
        using var pipelineResources = onnxPredictionPipeline as IDisposable;
        using var onnxPredictionEngine = mlContext.Model.CreatePredictionEngine<StartTimeOnnxInput, TripCountActivityOnnxOutput>(onnxPredictionPipeline);

        return inputList.Select(x => onnxPredictionEngine.Predict(x)).ToList();
    }

    public static List<ModeDurationOnnxOutput> PredictFromOnnxModel(
        string onnxFilePath,
        List<ModeDurationOnnxInput> inputList,
        string[] inputFeatureNames
    )
    {
        var mlContext = new MLContext();
        var onnxPredictionPipeline = GetPredictionPipeline<ModeDurationOnnxInput>(mlContext, onnxFilePath, inputFeatureNames);
        using var pipelineResources = onnxPredictionPipeline as IDisposable;
        using var onnxPredictionEngine = mlContext.Model.CreatePredictionEngine<ModeDurationOnnxInput, ModeDurationOnnxOutput>(onnxPredictionPipeline);

        return inputList.Select(x => onnxPredictionEngine.Predict(x)).ToList();
    }


    // Version that reuses an already built pipeline (use for batching)
    public static List<ModeDurationOnnxOutput> PredictFromOnnxModel(
        ITransformer onnxPredictionPipeline,
        List<ModeDurationOnnxInput> inputList
    )
    {
        // The pipeline passed in is reused, so only the engine is created on each call.
        var mlContext = new MLContext();
        var onnxPredictionEngine = mlContext.Model.CreatePredictionEngine<ModeDurationOnnxInput, ModeDurationOnnxOutput>(onnxPredictionPipeline);

        return inputList.Select(x => onnxPredictionEngine.Predict(x)).ToList();
    }
}
