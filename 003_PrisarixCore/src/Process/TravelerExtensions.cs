/*
 * Fills in the person attributes of simulated travelers by drawing rows from per-cluster tables
 * stored as embedded CSV resources. EnrichTravelers groups travelers by ClusterLabel and reads the
 * matching table through CsvHelper, with DataMap mapping column names to PersonData properties. It
 * then shuffles the rows and copies one row into each traveler through PersonData.EnrichTraveler.
 * The values written are household size, age, education, vehicle count, child flag and occupation
 * index, which DestinationModel.CalculateWeight later reads. Private helpers for reflection-based
 * attribute access, cumulative random choice and conditional frequency tables sit alongside.
 */
using System.Globalization;
using Prisarix.Core;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process
{
    public static class TravelerExtensions
    {
        /// <summary>
        /// One generator shared by RandomChoice, created once when the class is first used.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Cumulative sampling. Example: with probabilities 0.2, 0.5 and 0.3 and a draw of 0.6, the
        /// running sum is 0.2 and then 0.7, so categories[1] is returned.
        /// </summary>
        private static int RandomChoice(int[] categories, float[] probabilities)
        {
            float randomValue = (float)random.NextDouble();
            float cumulativeProbability = 0;

            for (int i = 0; i < categories.Length; i++)
            {
                cumulativeProbability += probabilities[i];
                if (randomValue <= cumulativeProbability)
                {
                    return categories[i];
                }
            }

            // Reached when the probabilities sum to less than the draw, as when float rounding
            // leaves the total just under 1; the last category is returned.
            return categories[categories.Length - 1];
        }

        /// <summary>
        /// Looks up a public property by exact name on the runtime type. A name with no such
        /// property leaves property null, and the call then throws NullReferenceException.
        /// </summary>
        private static object GetPropertyValue(object person, string propertyName)
        {
            var property = person.GetType().GetProperty(propertyName);
            return property.GetValue(person, null);
        }

        private static void SetPropertyValue(object person, string propertyName, object value)
        {
            var property = person.GetType().GetProperty(propertyName);
            property.SetValue(person, value);
        }

        /// <summary>
        /// Keys are the upper-case PersonData property names, which are the form GetPropertyValue
        /// needs when such a dictionary is used as a state.
        /// </summary>
        private static Dictionary<string, int> PersonToDictionary(PersonData person)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>
            {
                { "HHSIZE", person.HHSIZE },
                { "AGE", person.AGE },
                { "EDUC", person.EDUC },
                { "OCCAT", person.OCCAT },
                { "HHVEHCNT", person.HHVEHCNT },
                { "HHCHILD", person.HHCHILD }
            };

            return dictionary;
        }

        private static PersonData DictionaryToPerson(Dictionary<string, int> dictionary)
        {
            return new PersonData(dictionary["HHSIZE"],
                dictionary["AGE"],
                dictionary["EDUC"],
                dictionary["OCCAT"],
                dictionary["HHVEHCNT"],
                dictionary["HHCHILD"]);
        }

        // Function to calculate the conditional probability distribution for a target variable given a state
        private static float[] ConditionalDistribution(List<PersonData> data, string targetVar, Dictionary<string, int> state)
        {
            // Keeps only people whose every attribute named in state equals the given value; an
            // empty state keeps everyone.
            var filteredData = data.Where(x =>
            {
                bool condition = true;
                foreach (var kvp in state)
                {
                    if (((int)GetPropertyValue(x, kvp.Key)) != kvp.Value) condition = false;
                }
                return condition;
            }).ToList();

            // Each target value is used directly as an array index, so values must lie between 0
            // and the length of its Key.PERSON_ATTRIBUTES entry minus 1.
            float[] targetCounts = new float[Key.PERSON_ATTRIBUTES[targetVar].Length];

            foreach (var person in filteredData)
            {
                int targetValue = (int)GetPropertyValue(person, targetVar);
                targetCounts[targetValue]++;
            }

            // With no matching people, an all-zero array is returned instead of dividing by zero.
            // Otherwise counts become shares, e.g. counts 3 and 1 over 4 people give 0.75 and
            // 0.25.
            var totalCount = filteredData.Count();
            return totalCount == 0 ? new float[Key.PERSON_ATTRIBUTES[targetVar].Length] : totalCount > 0 ? targetCounts.Select(x => x / totalCount).ToArray() : targetCounts;
        }

        public static void EnrichTravelers(this List<Traveler> travelers)
        {
            Console.WriteLine("Enrich travelers for destination model");
            // Creates a list for every cluster up front, so clusters with no travelers still have
            // an entry and are visited by the loop below.
            Dictionary<int, List<Traveler>> clusterMap = new();
            for (int cId = 0; cId < Key.COUNT_OF_CLUSTER; cId++) clusterMap[cId] = new List<Traveler>();
            // A ClusterLabel below 1 or above COUNT_OF_CLUSTER has no key in the map and throws
            // KeyNotFoundException.
            foreach (var traveler in travelers)
            {
                //Note that clusterLabel start from 1 but Dictionary key start from 0
                clusterMap[traveler.ClusterLabel - 1].Add(traveler);
            }

            for (int cId = 0; cId < Key.COUNT_OF_CLUSTER; cId++)
            {
                var clusterTravelers = clusterMap[cId];
                var sampleCount = clusterTravelers.Count();
                // Cluster label 1 reads Label_0.csv, label 2 reads Label_1.csv, and so on, because
                // cId is the 0-based key.
                string labelFileName = string.Format("Label_{0}.csv", cId);

                var personDataList = new List<PersonData>();
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var resourceName = string.Format("Prisarix.Core.Resources.LabelCsv.{0}", labelFileName);
                // The resource must be embedded under exactly this name. A missing one yields a
                // null stream, and the StreamReader constructor then throws.
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    var config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        HasHeaderRecord = true
                    };
                    using (var reader = new StreamReader(stream))
                    using (var csv = new CsvHelper.CsvReader(reader, config))
                    {
                        // Needed because the CSV headers are lower-case column names that differ
                        // from the PersonData property names.
                        csv.Context.RegisterClassMap<DataMap>();
                        personDataList = csv.GetRecords<PersonData>().ToList();
                    }
                }
                Random rng = new Random();
                // Orders the rows by random keys. If the table has fewer rows than the cluster has
                // travelers, the rows are taken again in the same order, so every traveler
                // receives values.
                var shuffledPersonList = personDataList.OrderBy(_ => rng.Next()).ToList();
                // A table with no rows makes i % Count divide by zero and throw whenever the
                // cluster has travelers; a cluster with no travelers skips the loop.
                for (int i = 0; i < sampleCount; i++)
                {
                    shuffledPersonList[i % shuffledPersonList.Count].EnrichTraveler(clusterTravelers[i]);
                }
            }
        }
    }

    /// <summary>
    /// Binds each PersonData property to its CSV header, e.g. AGE to r_age_imp and OCCAT to occat.
    /// These are the same suffixes used in DestinationModel's interaction coefficient names.
    /// </summary>
    internal class DataMap : CsvHelper.Configuration.ClassMap<PersonData>
    {
        public DataMap()
        {
            Map(m => m.HHSIZE, true).Name("hhsize");
            Map(m => m.AGE, true).Name("r_age_imp");
            Map(m => m.EDUC, true).Name("educ");
            Map(m => m.HHVEHCNT, true).Name("hhvehcnt");
            Map(m => m.HHCHILD, true).Name("hhchild");
            Map(m => m.OCCAT, true).Name("occat");
        }
    }

    /// <summary>
    /// Holds one table row as plain integers, which are copied unchanged into a Traveler.
    /// </summary>
    public class PersonData
    {
        public int HHSIZE { get; set; }

        public int AGE { get; set; }

        public int EDUC { get; set; }

        public int HHVEHCNT { get; set; }

        public int HHCHILD { get; set; }

        public int OCCAT { get; set; }

        public PersonData() { }

        public PersonData(int hhsize, int age, int educ, int veh, int hhchild, int occat)
        {
            HHSIZE = hhsize;
            AGE = age;
            EDUC = educ;
            HHVEHCNT = veh;
            HHCHILD = hhchild;
            OCCAT = occat;
        }

        /// <summary>
        /// Overwrites the six traveler fields. OCCAT becomes OccupationIndex, which CalculateWeight
        /// uses as an array index, so table values must be 0-based and below the occupation count.
        /// </summary>
        public void EnrichTraveler(Traveler traveler)
        {
            traveler.HouseholdSize = HHSIZE;
            traveler.Age = AGE;
            traveler.Education = EDUC;
            traveler.VehicleCount = HHVEHCNT;
            traveler.HaveChild = HHCHILD;
            traveler.OccupationIndex = OCCAT;
        }
    }
}
