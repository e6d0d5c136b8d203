/*
 * Draws synthetic person records with a Gibbs sampler over six categorical household attributes,
 * using survey records from a CSV file chosen by the seed input. When the run toggle is on,
 * SolveInstance reads the records through DataMap into PersonData. For each person it resamples
 * every attribute in turn: ConditionalDistribution counts the records that match the other
 * attributes of the current state, and RandomChoice picks a category from those frequencies. The
 * state carries over from one person to the next, and it goes back to a fixed starting state
 * whenever a conditional finds no matching records. The first tenth of the chain is dropped as
 * burn-in, and the rest is output as comma-separated strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;


using Grasshopper.Kernel;
using Rhino.Geometry;

using CsvHelper;
using CsvHelper.Configuration.Attributes;
using System.Security.Cryptography.X509Certificates;
using Prisarix.Core.Data;
using CsvHelper.Configuration;
using System.IO;
using System.Globalization;

namespace Prisarix.Grasshopper
{


    public class GibbsSamplerComponent : GH_BeautifulComponent
    {

        /// <summary>
        /// Shared by every instance and created without a seed, so the seed input only picks the
        /// data file, not the random draws.
        /// </summary>
        private static System.Random _random = new System.Random();

        /// <summary>
        /// Initializes a new instance of the GibbsSamplerComponent class.
        /// </summary>
        public GibbsSamplerComponent()
          : base("GibbsSampler", "GibbsSampler", "Description",
                PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input order matters: SolveInstance reads the seed at index 0, the population at 1
            // and the run toggle at 2.
            pManager.AddIntegerParameter(Key.RANDOMSEED, Key.RANDOMSEED, Key.RANDOMSEED, GH_ParamAccess.item,0);
            pManager.AddIntegerParameter(Key.POPULATION, Key.POPULATION, Key.POPULATION, GH_ParamAccess.item,0);
            pManager.AddParameter(new GH_ToggleParam(Key.TOGGLE_RUN, Key.TOGGLE_RUN, Key.TOGGLE_RUN, this, false));

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(Key.RESULT, Key.RESULT, Key.RESULT, GH_ParamAccess.list);
        }

        /// <summary>
        /// Walks the running sum of probabilities and returns the first category whose sum reaches
        /// a uniform draw r in [0,1). Example: probabilities {0.2, 0.5, 0.3} with r = 0.6 give sums
        /// 0.2, then 0.7, so categories[1] is returned. Both arrays are indexed together, so
        /// probabilities needs at least as many entries as categories.
        /// </summary>
        public static int RandomChoice(int[] categories, float[] probabilities)
        {

            float r = (float)_random.NextDouble();
            float cumulativeProbability = 0.0f;

            for (int i = 0; i < categories.Length; i++)
            {
                cumulativeProbability += probabilities[i];
                if (r <= cumulativeProbability)
                {
                    return categories[i];
                }
            }

            // Reached when float rounding leaves the total just below r, or when every probability
            // is zero; the last category is then returned.
            return categories[categories.Length - 1];
        }
        /// <summary>
        /// Looks the property up by its exact name, so the name must be a public property of the
        /// object's runtime type; otherwise GetProperty returns null and the call throws.
        /// </summary>
        public static object GetPropertyValue(object person, string propertyName)
        {
            return person.GetType().GetProperty(propertyName).GetValue(person, null);
        }
        public static void SetPropertyValue(object person, string propertyName, object value)
        {
            person.GetType().GetProperty(propertyName).SetValue(person, value);
        }
        public static Dictionary<string, int> PersonToDictionary(PersonData person)
        {
            return new Dictionary<string, int>
            {
                {Key.HHSIZE, person.HHSIZE},
                {Key.AGE, person.AGE},
                {Key.EDUC, person.EDUC},
                {Key.OCCUPATION, person.OCCAT},
                {Key.VEHICLES, person.HHVEHCNT},
                {Key.HHCHILD, person.HHCHILD}
            };
        }

        /// <summary>
        /// Estimates Pr(targetVar | state) by counting the survey records that match the state on
        /// every attribute it holds. Categories are read as array indices, so each stored value must lie
        /// in 0..length-1 of PERSON_ATTRIBUTES for that variable.
        /// </summary>
        public static float[] ConditionalDistribution(List<PersonData> data, string targetVar, Dictionary<string, int> state)
        {
            // The state passed in leaves out the target variable, so only its other attributes are
            // matched.
            var query = data.Where(person =>
                state.All(s => GetPropertyValue(person, s.Key).Equals(s.Value))).ToList();
            // One counter per category, sized from the attribute table and not from the categories
            // used in SolveInstance. A record whose value lies outside that range throws here.
            var categories = new float[Key.PERSON_ATTRIBUTES[targetVar].Length];

            foreach (var person in query)
            {
                var categoryIndex = (int)GetPropertyValue(person, targetVar);
                categories[categoryIndex]++;
            }

            // Example: 10 matching records, 3 with category 0 and 7 with category 1, give {0.3,
            // 0.7} after division.
            var total = query.Count();
            if (total == 0)
            {
                // An all-zero result is the signal that SolveInstance treats as a dead end,
                // through probs.Max() == 0.
                return new float[Key.PERSON_ATTRIBUTES[targetVar].Length];
            }

            if (total > 0)
            {
                for (var i = 0; i < categories.Length; ++i)
                    categories[i] = categories[i] / total;

            }

            return categories;
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int seed = 0;
            DA.GetData(0, ref seed);
            int population = 0;
            DA.GetData(1, ref population);
            bool run = false;
            DA.GetData(2, ref run);
            if (!run)
            {
                return;

            }

            // The seed only picks the file name; for example, seed 3 reads "acd3060.300000.csv".
            var acdfilename = $@"acd3060.{seed}00000.csv";
            var acdfilepath = Path.Combine(PrisarixPath.Bin, "X64", acdfilename);
            var actiters = new List<PersonData>();

            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = true, };
            using (var reader = new StreamReader(acdfilepath))
            using (var csv = new CsvReader(reader, config))
            {
                // Without this map, CsvHelper would look for header names equal to the property
                // names and would not find the file's lowercase columns.
                csv.Context.RegisterClassMap<DataMap>();
                actiters = csv.GetRecords<PersonData>().ToList();
            }

            // Categories passed to RandomChoice for each variable. Their counts must match the
            // probability arrays, which are sized from Key.PERSON_ATTRIBUTES.
            var categoriesByVariable = new Dictionary<string, int[]>
            {
                { Key.HHSIZE, new[] { 0, 1, 2 } },
                { Key.AGE, new[] { 0, 1, 2, 3 } },
                { Key.EDUC, new[] { 0, 1 } },
                { Key.OCCUPATION, new[] { 0, 1, 2, 3, 4, 5, 6 } },
                { Key.VEHICLES, new[] { 0, 1 } },
                { Key.HHCHILD, new[] { 0, 1 } }
            };

            // Restart point used after a dead end. It is kept apart from state, so changes to
            // state never alter it.
            Dictionary<string, int> initialState = new Dictionary<string, int>
            {
                {Key.HHSIZE, 0},
                {Key.AGE, 3},
                {Key.EDUC, 1},
                {Key.OCCUPATION, 4},
                {Key.VEHICLES, 1},
                {Key.HHCHILD, 0}
            };
            var state = new Dictionary<string, int>
            {
                { Key.HHSIZE, 0 },
                { Key.AGE, 3 },
                { Key.EDUC, 1 },
                { Key.OCCUPATION, 4 },
                { Key.VEHICLES, 1 },
                { Key.HHCHILD, 0 }
            };

            // Integer division: with population 100, indices 0 to 9 are dropped and 90 persons are
            // returned; with population below 10, nothing is dropped.
            var burnInPeriod = population / 10;
            var persons = new List<PersonData>();
            for (var i = 0; i < population; i++)
            {
                bool break_ = false;
                // The variables are resampled in the dictionary's order, each draw conditioned on
                // the values already drawn for this person and the previous state for the rest.
                var targetVars = categoriesByVariable.Keys.ToList();
                var person = new PersonData();
                for (var vi = 0; vi < targetVars.Count; vi++)
                {

                    var targetVar = targetVars[vi];
                    var excludingState = state.Where(p => p.Key != targetVar).ToDictionary(p => p.Key, p => p.Value);

                    // Pr(TargetVariable | ExcludingState)
                    var probs = ConditionalDistribution(actiters, targetVar, excludingState);
                    // No survey record matches the other attributes. This variable is left unset,
                    // and the person is discarded after the remaining variables are tried.
                    if (probs.Max() == 0)
                    {
                        break_ = true;
                    }
                    else
                    {
                        var choice = RandomChoice(categoriesByVariable[targetVar], probs);
                        SetPropertyValue(person, targetVar, choice);
                        // Updated at once, so the variables later in this pass are conditioned on
                        // the new value.
                        state[targetVar] = choice;
                    }


                }
                if (break_)
                {
                    // The failed draw does not count toward population; the loop repeats the same
                    // index from the starting state.
                    i--;
                    state = initialState.ToDictionary(p => p.Key, p => p.Value);
                    continue;
                }
                // Rebuilds the state from the person's stored properties, so the next person's
                // chain starts from this sample.
                state = PersonToDictionary(person);
                if (i >= burnInPeriod)
                {
                    persons.Add(person);
                }
            }
            var results = new List<string>();
            foreach (var person in persons)
            {

                // Column order is household size, age, education, vehicles, children, occupation,
                // which is not the order in which the variables are sampled.
                var result = string.Format("{0},{1},{2},{3},{4},{5}",
                person.HHSIZE,
                person.AGE,
                person.EDUC,
                person.HHVEHCNT,
                person.HHCHILD,
                person.OCCAT);
                results.Add(result);
            }
            DA.SetDataList(0, results);

        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Binds each PersonData property to a lowercase header in the survey CSV; any other
        /// columns in the file are ignored.
        /// </summary>
        public class DataMap : ClassMap<PersonData>
        {
            public DataMap()
            {
                Map(m => m.HHSIZE).Name("hhsize");
                Map(m => m.AGE).Name("age");
                Map(m => m.EDUC).Name("educ");
                Map(m => m.HHVEHCNT).Name("veh");
                Map(m => m.HHCHILD).Name("hhchild");
                Map(m => m.OCCAT).Name("occat");
            }
        }

        /// <summary>
        /// One survey or sampled person, with each attribute held as an integer category code.
        /// </summary>
        public class PersonData
        {
            public PersonData()
            {
            }
            public PersonData(int hhsize, int age, int educ, int veh, int hhchild, int occat)
            {
                HHSIZE = hhsize;
                AGE = age;
                EDUC = educ;
                HHVEHCNT = veh;
                HHCHILD = hhchild;
                OCCAT = occat;
            }

            public int HHSIZE { get; set; }
            public int AGE { get; set; }
            public int EDUC { get; set; }
            public int HHVEHCNT { get; set; }
            public int HHCHILD { get; set; }
            public int OCCAT { get; set; }
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7A779510-B208-4EED-AD0B-32CFE68AC1F4");
    }
}
