/*
 * Builds per-cluster samplers for trip counts and destination activity types. Initiate runs two
 * ONNX models over every input combination for one season and day type and stores the flattened
 * probabilities in static arrays; each PopulationCluster then slices its own cluster and time
 * period out of those arrays into weighted randomizers keyed by origin activity type and previous
 * trip count, so Initiate must run before any cluster is built. PopulationProfile separately
 * splits a total population across clusters by share.
 */
using DotSpatial.Projections;
using Microsoft.Data.Analysis;
using Weighted_Randomizer;

namespace Prisarix.Core.Data;

public class PopulationProfile
{
    public double[] ClusterPopulation;
    public double TotalPopulation
    {
        get
        {
            return ClusterPopulation.Sum();
        }
    }

    /// <summary>
    /// Entry i receives totalPopulation times share i, e.g. 1000 people with shares 0.2 and 0.8
    /// give 200 and 800; entries past the end of clusterDistribution stay 0, and a distribution
    /// longer than Key.COUNT_OF_CLUSTER throws IndexOutOfRangeException.
    /// </summary>
    public PopulationProfile(int totalPopulation, double[] clusterDistribution)
    {
        ClusterPopulation = new double[Key.COUNT_OF_CLUSTER];
        for (int i = 0; i < clusterDistribution.Length; i++)
        {
            ClusterPopulation[i] = totalPopulation * clusterDistribution[i];
        }
    }

    /// <summary>
    /// Labels are 1-based: label 1 reads entry 0, and label 0 throws.
    /// </summary>
    public double GetClusterPopulation(int clusterLabel)
    {
        return ClusterPopulation[clusterLabel - 1];
    }
}

public static class PopulationClusters
{
    public static float[] ClusterAverageTripCountProbs = new float[Key.COUNT_OF_ACTIVITY_TYPES * Key.COUNT_OF_TIME_PERIOD * Key.COUNT_OF_CLUSTER * Key.COUNT_OF_ACTIVITY_TYPES * Key.COUNT_OF_TRIPCOUNT_OPTIONS];
    public static float[] ClusterAverageDestinationActivityProbs = new float[Key.COUNT_OF_ACTIVITY_TYPES * Key.COUNT_OF_TIME_PERIOD * Key.COUNT_OF_CLUSTER * Key.COUNT_OF_ACTIVITY_TYPES * Key.COUNT_OF_TRIPCOUNT_OPTIONS];


    public static void Initiate(
        string tripCountOnnxModelPath,
        string activityOnnxModelPath,
        int season1Based,
        int isWeekday)
    {
        List<TripCountOnnxInput> inputs = OnnxExtensions.GenerateAllPossibleTripCountInputs(season1Based, isWeekday);
        List<TripCountActivityOnnxOutput> Outputs = OnnxExtensions.PredictFromOnnxModel(
            tripCountOnnxModelPath,
            inputs,
            Key.OnnxInputFeatures_TripCount);

        // Each output must carry exactly one probability map, since Single throws otherwise; its
        // values are appended in output order, and PopulationCluster reads the flat array with
        // origin activity type outermost, then cluster, time period, previous trip count and
        // option.
        List<float> probsTripCount = new List<float>();
        foreach (var output in Outputs)
        {
            probsTripCount.AddRange(output.OutputProbability.Single().Values);
        }
        ClusterAverageTripCountProbs = probsTripCount.ToArray();

        List<ActivityOnnxInput> inputs2 = OnnxExtensions.GenerateAllPossibleActivityInputs(season1Based, isWeekday);
        List<TripCountActivityOnnxOutput> Outputs2 = OnnxExtensions.PredictFromOnnxModel(
            activityOnnxModelPath,
            inputs2,
            Key.OnnxInputFeatures_Activity);

        // Same flattening for destination-activity probabilities, which the constructor reads back
        // in blocks of Key.COUNT_OF_ACTIVITY_TYPES.
        List<float> probsActivity = new List<float>();
        foreach (var output in Outputs2)
        {
            probsActivity.AddRange(output.OutputProbability.Single().Values);
        }
        ClusterAverageDestinationActivityProbs = probsActivity.ToArray();
    }
}

public class PopulationCluster
{
    public int Label { get; }
    public DataFrameColumn TripCountProb;
    public DataFrameColumn ActivityTypeProb;
    public DataFrameColumn JobProb;
    private Dictionary<(string OriginActivityType, int PreviousTripCount), StaticWeightedRandomizer<int>>
        TripCountRandomizer = new Dictionary<(string OriginActivityType, int PreviousTripCount), StaticWeightedRandomizer<int>>();
    private Dictionary<(string OriginActivityType, int PreviousTripCount), StaticWeightedRandomizer<string>>
        DestActivityTypeRandomizers = new Dictionary<(string OriginActivityType, int PreviousTripCount), StaticWeightedRandomizer<string>>();
    private IWeightedRandomizer<int> JobRandomizer = new StaticWeightedRandomizer<int>();

    /// <summary>
    /// Builds one trip-count and one destination-activity randomizer for every pair of origin
    /// activity type and previous trip count, reading the static arrays Initiate filled;
    /// clusterLabel and timeOfDay1Based are both 1-based.
    /// </summary>
    public PopulationCluster(int clusterLabel, int timeOfDay1Based)
    {
        Label = clusterLabel;

        int options;
        int idx;
        for (int originActivityType = 0; originActivityType < Key.COUNT_OF_ACTIVITY_TYPES;
             originActivityType++)
        {
            for (int previousTripCount = 0; previousTripCount < Key.COUNT_OF_TRIPCOUNT_OPTIONS; previousTripCount++)
            {
                // trip count
                options = Key.COUNT_OF_TRIPCOUNT_OPTIONS;
                StaticWeightedRandomizer<int> randomizerTripCount = new StaticWeightedRandomizer<int>();
                // Offset of the block for this origin type, cluster, time period and previous trip
                // count, each block holding options entries; e.g. origin 0, cluster 1, period 1
                // and previous count 2 give idx 2 * options.
                idx =
                    (originActivityType * Key.COUNT_OF_CLUSTER * Key.COUNT_OF_TIME_PERIOD * Key.COUNT_OF_TRIPCOUNT_OPTIONS * options) +
                    ((clusterLabel - 1) * Key.COUNT_OF_TIME_PERIOD * Key.COUNT_OF_TRIPCOUNT_OPTIONS * options) +
                    ((timeOfDay1Based - 1) * Key.COUNT_OF_TRIPCOUNT_OPTIONS * options) +
                    previousTripCount * options;

                var probs = new List<float>();
                foreach (var i in Enumerable.Range(idx, options))
                {
                    probs.Add(PopulationClusters.ClusterAverageTripCountProbs[i]);
                }

                for (int tripCount = 0; tripCount < options; tripCount++)
                {
                    // Probabilities are capped at 1 and scaled to integer weights over
                    // int.MaxValue, e.g. 0.25 becomes Math.Round(536870911.75) = 536870912; the
                    // cap keeps the product within int range.
                    double p = probs[tripCount] > 1f ? 1f : probs[tripCount];
                    randomizerTripCount.Add(tripCount, (int)Math.Round(p * int.MaxValue));
                }

                // Keys use the string form of the origin type from Key.ParseActiviyType, so
                // callers must pass that same string.
                TripCountRandomizer[(Key.ParseActiviyType(originActivityType), previousTripCount)] =
                    randomizerTripCount;

                // destination activity type
                options = Key.COUNT_OF_ACTIVITY_TYPES;
                StaticWeightedRandomizer<string> randomizerDestActivity = new StaticWeightedRandomizer<string>();
                idx =
                    (originActivityType * Key.COUNT_OF_CLUSTER * Key.COUNT_OF_TIME_PERIOD * Key.COUNT_OF_TRIPCOUNT_OPTIONS * options) +
                    ((clusterLabel - 1) * Key.COUNT_OF_TIME_PERIOD * Key.COUNT_OF_TRIPCOUNT_OPTIONS * options) +
                    ((timeOfDay1Based - 1) * Key.COUNT_OF_TRIPCOUNT_OPTIONS * options) +
                    previousTripCount * options;
                probs = new List<float>();
                foreach (var i in Enumerable.Range(idx, options))
                {
                    probs.Add(PopulationClusters.ClusterAverageDestinationActivityProbs[i]);
                }

                for (int activityType = 0; activityType < options; activityType++)
                {
                    double p = probs[activityType] > 1f ? 1f : probs[activityType];
                    // Here the weight is rounded up with Math.Ceiling, so 0.25 also gives
                    // 536870912 while any positive probability gets at least weight 1.
                    randomizerDestActivity.Add(Key.ParseActiviyType(activityType), (int)Math.Ceiling(p * int.MaxValue));
                }

                DestActivityTypeRandomizers[(Key.ParseActiviyType(originActivityType), previousTripCount)] =
                    randomizerDestActivity;
            }
        }
    }

    public int SampleTripCount(string originActivityType, int previousTripCount)
    {
        // An origin type or previous trip count that the constructor did not build throws
        // KeyNotFoundException from the dictionary indexer.
        return TripCountRandomizer[(originActivityType, previousTripCount)].NextWithReplacement();
    }

    public int SampleJob()
    {
        return JobRandomizer.NextWithReplacement();
    }

    public string SampleDestinationActivityType(string originActivityType, int tripCount)
    {
        // tripCount fills the previous-trip-count slot of the key built by the constructor.
        var helper = DestActivityTypeRandomizers[(originActivityType, tripCount)];
        string result = helper.NextWithReplacement();
        return result;
    }

    private int LocateIndex(int options, int clusterLabel, int season1based, int isWeekday, int timeOfDay1based)
    {
        int result = ((season1based - 1) * 2 * Key.COUNT_OF_CLUSTER * Key.COUNT_OF_TIME_PERIOD * options) +
                     (isWeekday * Key.COUNT_OF_CLUSTER * Key.COUNT_OF_TIME_PERIOD * options) +
                     ((clusterLabel - 1) * Key.COUNT_OF_TIME_PERIOD * options) +
                     ((timeOfDay1based - 1) * options);
        return result;
    }

    private static int test = 1;
}
