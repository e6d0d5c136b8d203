/*
 * Loads destination-choice coefficients from a two-column CSV, scores candidate locations for a
 * traveler as a linear utility, and picks one at random with softmax probabilities. Each CSV row
 * is stored in a dictionary keyed by name. When its name, with a colon turned into an underscore,
 * matches a property, the value is also copied into that nullable property. CalculateWeight reads
 * only those properties, multiplying each by a location feature, or by a feature times a traveler
 * value or a mode indicator. A coefficient that is missing, blank or unparsable therefore adds
 * nothing. Initiate builds one model per listed activity index from files, and ChooseDestination
 * turns the scores of a candidate list into one choice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Prisarix.Core.Data;
using Weighted_Randomizer;

namespace Prisarix.Core.Engine
{
    /// <summary>
    /// Destination model to calculate utility of destination X for traveller A
    /// </summary>
    public class DestinationModel
    {
        /// <summary>
        /// JobCount1 to JobCount5 multiply the job totals that CalculateWeight builds from the
        /// candidate's JobCounts: JobCount1 takes the sum of categories 0, 1 and 2, and JobCount2
        /// to JobCount5 take categories 3, 4, 5 and 6 one each.
        /// </summary>
        public double? JobCount1 { get; private set; }

        public double? JobCount2 { get; private set; }

        public double? JobCount3 { get; private set; }

        public double? JobCount4 { get; private set; }

        public double? JobCount5 { get; private set; }

        public double? PoiCount_Shop { get; private set; }

        public double? PoiCount_Leisure { get; private set; }

        public double? PoiCount_Food { get; private set; }

        /// <summary>
        /// Applied to every POI that is not shop, leisure or food, so parking and school POIs are
        /// counted here as well as in their own terms.
        /// </summary>
        public double? PoiCount_Other { get; private set; }

        public double? PoiCount_Parking { get; private set; }

        public double? PoiCount_School { get; private set; }

        public double? TotalPopulation { get; private set; }

        public double? AreaLandSqm { get; private set; }

        public double? AreaLeisureParkSqm { get; private set; }

        /// <summary>
        /// Loaded from rows named like JobCount1:occat_1; in CalculateWeight each term counts only
        /// for a traveler whose occupation indicator paired with it there is 1, and adds zero
        /// otherwise.
        /// </summary>
        public double? JobCount1_occat_1 { get; private set; }

        public double? JobCount2_occat_2 { get; private set; }

        public double? JobCount3_occat_3 { get; private set; }

        public double? JobCount4_occat_4 { get; private set; }

        public double? JobCount5_occat_5 { get; private set; }

        public double? PoiCount_Shop_occat_0 { get; private set; }

        public double? PoiCount_Shop_occat_1 { get; private set; }

        public double? PoiCount_Leisure_occat_0 { get; private set; }

        public double? PoiCount_Leisure_occat_1 { get; private set; }

        public double? PoiCount_School_occat_2 { get; private set; }

        public double? PoiCount_School_occat_4 { get; private set; }

        public double? PoiCount_School_occat_5 { get; private set; }

        public double? PoiCount_Food_occat_0 { get; private set; }

        public double? PoiCount_Food_occat_1 { get; private set; }

        /// <summary>
        /// Age and education interactions scale the feature by the traveler's Age or Education
        /// value as a plain number, not by an indicator.
        /// </summary>
        public double? JobCount1_r_age_imp { get; private set; }

        public double? JobCount2_r_age_imp { get; private set; }

        public double? JobCount3_r_age_imp { get; private set; }

        public double? JobCount4_r_age_imp { get; private set; }

        public double? JobCount5_r_age_imp { get; private set; }

        public double? JobCount1_educ { get; private set; }

        public double? JobCount2_educ { get; private set; }

        public double? JobCount3_educ { get; private set; }

        public double? JobCount4_educ { get; private set; }

        public double? JobCount5_educ { get; private set; }

        public double? PoiCount_School_r_age_imp { get; private set; }

        public double? PoiCount_Shop_r_age_imp { get; private set; }

        public double? PoiCount_Leisure_r_age_imp { get; private set; }

        public double? PoiCount_Food_r_age_imp { get; private set; }

        /// <summary>
        /// PoiCount_Parking_hhsize_2 applies only when HouseholdSize equals exactly 2, while the
        /// hhvehcnt and hhchild terms scale by the raw VehicleCount and HaveChild values.
        /// </summary>
        public double? PoiCount_Parking_hhsize_2 { get; private set; }

        public double? PoiCount_School_hhvehcnt { get; private set; }

        public double? PoiCount_Food_hhchild { get; private set; }

        /// <summary>
        /// Mode terms count only for the matching modeIndex: _mode_3 when the index is 2, _mode_1
        /// when it is 0, and _mode_2 when it is 1.
        /// </summary>
        public double? PoiCount_Parking_mode_3 { get; private set; }

        public double? PoiCount_Shop_mode_3 { get; private set; }

        public double? AreaLeisureParkSqm_mode_1 { get; private set; }

        public double? AreaLeisureParkSqm_mode_2 { get; private set; }

        // Dictionary to store coefficients for easy access
        private Dictionary<string, double?> _coefficients = new Dictionary<string, double?>();

        /// <summary>
        /// Loads eagerly. A missing or unreadable file throws from the constructor after
        /// LoadFromCsv has logged the error.
        /// </summary>
        public DestinationModel(string csvFilePath)
        {
            LoadFromCsv(csvFilePath);
        }

        /// <summary>
        /// The stream is read from its current position. It is disposed when loading ends, because
        /// disposing the wrapping StreamReader also disposes the stream.
        /// </summary>
        public DestinationModel(Stream csvStream)
        {
            LoadFromCsv(csvStream);
        }

        /// <summary>
        /// Skips the first line as a header, and also skips blank lines and lines with no comma.
        /// Field 0 is the name, taken exactly as written with no trimming; field 1 is the
        /// coefficient, and any later fields are ignored. A name seen twice keeps the last row's
        /// value. Invariant culture means a decimal point is expected, and exponent forms such as
        /// 1.5E-3 parse.
        /// </summary>
        private void LoadFromCsv(string csvFilePath)
        {
            try
            {
                // Read all lines from CSV file, skipping header
                var lines = File.ReadAllLines(csvFilePath).Skip(1);

                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    // Split the line by comma: [variable, coefficient]
                    var parts = line.Split(',');
                    if (parts.Length < 2)
                        continue;

                    string variableName = parts[0];
                    // Stays null when the field is blank or does not parse, so the row is still
                    // recorded but contributes zero in CalculateWeight.
                    double? coefficient = null;

                    if (!string.IsNullOrWhiteSpace(parts[1]))
                    {
                        if (double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double coef))
                        {
                            coefficient = coef;
                        }
                    }

                    // Store in dictionary
                    _coefficients[variableName] = coefficient;

                    // Also set the property directly
                    SetProperty(variableName, coefficient);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown unchanged, so construction fails and no partly
                // filled model reaches the caller.
                Console.WriteLine($"Error loading CSV: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Applies the same row rules as the path overload, but reads the stream line by line
        /// instead of loading all lines first.
        /// </summary>
        private void LoadFromCsv(Stream csvStream)
        {
            try
            {
                using (var reader = new StreamReader(csvStream))
                {
                    // Read header line (skip it)
                    reader.ReadLine();

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // Split the line by comma: [variable, coefficient]
                        var parts = line.Split(',');
                        if (parts.Length < 2)
                            continue;

                        string variableName = parts[0];
                        double? coefficient = null;

                        if (!string.IsNullOrWhiteSpace(parts[1]))
                        {
                            if (double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double coef))
                            {
                                coefficient = coef;
                            }
                        }

                        // Store in dictionary
                        _coefficients[variableName] = coefficient;

                        // Also set the property directly
                        SetProperty(variableName, coefficient);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading CSV: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Maps a CSV name onto a property, e.g. "JobCount1:occat_1" becomes JobCount1_occat_1 and
        /// "TotalPopulation" is used as is. The lookup is case-sensitive.
        /// </summary>
        private void SetProperty(string variable, double? value)
        {
            // Handle interaction terms
            if (variable.Contains(':'))
            {
                string[] interactionParts = variable.Split(':');
                // A name with more than one colon sets no property and is kept only in the
                // dictionary.
                if (interactionParts.Length == 2)
                {
                    string propName = interactionParts[0] + "_" + interactionParts[1];

                    // Set the property
                    var property = GetType().GetProperty(propName);
                    if (property != null)
                    {
                        property.SetValue(this, value);
                    }
                }
            }
            else
            {
                // Regular variable, set the property
                var property = this.GetType().GetProperty(variable);
                // A name with no matching public property is silently skipped here, so
                // CalculateWeight never uses it, although GetCoefficient still returns it.
                if (property != null)
                {
                    property.SetValue(this, value);
                }
            }
        }

        /// <summary>
        /// Returns null both for a name that was never loaded and for one loaded with a blank or
        /// unparsable value. Keys are the raw CSV names, including the colon form.
        /// </summary>
        public double? GetCoefficient(string variableName)
        {
            if (_coefficients.TryGetValue(variableName, out double? value))
                return value;
            return null;
        }

        public Dictionary<string, double?> GetAllCoefficients()
        {
            // Returns a copy, so a caller adding or removing entries does not change the model.
            return new Dictionary<string, double?>(_coefficients);
        }

        public Dictionary<string, double> GetNonNullCoefficients()
        {
            // Drops null entries. The ! only silences the nullable warning, since Where has
            // already removed the nulls.
            return _coefficients
                .Where(kvp => kvp.Value.HasValue)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value!.Value);
        }

        /// <summary>
        /// Returns an unbounded utility, not a probability; ChooseDestination converts it. Example:
        /// with only JobCount1 = 0.01 and PoiCount_Shop = 0.2 loaded, a candidate with jobs 10, 20
        /// and 30 in the first three categories and 5 shops scores 0.01*60 + 0.2*5 = 1.6.
        /// </summary>
        public double CalculateWeight(Location candidate, Traveler traveler, int modeIndex)
        {
            //Step 1: Calculate location utility

            //Segmentation features
            var jobCounts = candidate.UrbanFeatures.JobCounts;

            // Aggregate job counts: combine the first three categories, keep the others separate
            int jobCount123 = jobCounts[0] + jobCounts[1] + jobCounts[2];
            // JobCounts must hold at least seven entries, or this indexing throws.
            int jobCount4 = jobCounts[3];
            int jobCount5 = jobCounts[4];
            int jobCount6 = jobCounts[5];
            int jobCount7 = jobCounts[6];

            int poiCountShop = candidate.UrbanFeatures.PoiCount_Shop;
            int poiCountLeisure = candidate.UrbanFeatures.PoiCount_Leisure;
            int poiCountFood = candidate.UrbanFeatures.PoiCount_Food;
            int poiCountParking = candidate.UrbanFeatures.PoiCount_Parking;
            int poiCountSchool = candidate.UrbanFeatures.PoiCount_School;

            // Example: a total of 20 POIs with 5 shop, 3 leisure and 4 food gives 8 "other",
            // including any parking and school POIs.
            int poiCountOther = candidate.UrbanFeatures.TotalPoiCount - (poiCountShop + poiCountLeisure + poiCountFood);

            int totalPopulation = candidate.UrbanFeatures.TotalPopulation;
            int areaLandSqm = candidate.UrbanFeatures.AreaLandSqm;
            int areaLeisureParkSqm = candidate.UrbanFeatures.AreaLeisureParkSqm;
            // One-hot occupation vector. An OccupationIndex outside 0 to
            // COUNT_OF_OCCUPATION_TYPE-1 throws IndexOutOfRangeException, and the reads below need
            // at least seven slots.
            int[] dummyOcc = new int[Key.COUNT_OF_OCCUPATION_TYPE];
            dummyOcc[traveler.OccupationIndex] = 1;

            int occat1 = dummyOcc[0];
            int occat2 = dummyOcc[1];
            int occat3 = dummyOcc[2];
            int occat4 = dummyOcc[3];
            int occat5 = dummyOcc[4];
            int occat6 = dummyOcc[5];
            int occat7 = dummyOcc[6];

            //Travel motivation start from here
            int rAgeImp = traveler.Age;
            int educ = traveler.Education;

            // 1 only for a household of exactly two people, otherwise 0.
            int hhsize = Convert.ToInt32(traveler.HouseholdSize == 2);
            int hhvehcnt = traveler.VehicleCount;
            int hhchild = traveler.HaveChild;

            //Alternative(mode)
            int[] dummyModes = new int[Key.COUNT_OF_MODE];
            // modeIndex must lie within 0 to COUNT_OF_MODE-1, and the reads below need at least
            // four slots. Exactly one of mode1 to mode4 ends up as 1.
            dummyModes[modeIndex] = 1;

            int mode1 = dummyModes[0];
            int mode2 = dummyModes[1];
            int mode3 = dummyModes[2];
            int mode4 = dummyModes[3];

            double u = 0.0;

            u += SafeMultiply(JobCount1, jobCount123);
            u += SafeMultiply(JobCount2, jobCount4);
            u += SafeMultiply(JobCount3, jobCount5);
            u += SafeMultiply(JobCount4, jobCount6);
            u += SafeMultiply(JobCount5, jobCount7);

            u += SafeMultiply(PoiCount_Shop, poiCountShop);
            u += SafeMultiply(PoiCount_Leisure, poiCountLeisure);
            u += SafeMultiply(PoiCount_Food, poiCountFood);
            u += SafeMultiply(PoiCount_Other, poiCountOther);
            u += SafeMultiply(PoiCount_Parking, poiCountParking);
            u += SafeMultiply(PoiCount_School, poiCountSchool);

            u += SafeMultiply(TotalPopulation, totalPopulation);
            u += SafeMultiply(AreaLandSqm, areaLandSqm);
            u += SafeMultiply(AreaLeisureParkSqm, areaLeisureParkSqm);

            // Interaction terms
            u += SafeMultiply(JobCount1_occat_1, jobCount123 * occat2);
            u += SafeMultiply(JobCount2_occat_2, jobCount4 * occat3);
            u += SafeMultiply(JobCount3_occat_3, jobCount5 * occat4);
            u += SafeMultiply(JobCount4_occat_4, jobCount6 * occat5);
            u += SafeMultiply(JobCount5_occat_5, jobCount7 * occat6);

            u += SafeMultiply(PoiCount_Shop_occat_0, poiCountShop * occat1);
            u += SafeMultiply(PoiCount_Shop_occat_1, poiCountShop * occat2);
            u += SafeMultiply(PoiCount_Leisure_occat_0, poiCountLeisure * occat1);
            u += SafeMultiply(PoiCount_Leisure_occat_1, poiCountLeisure * occat2);
            u += SafeMultiply(PoiCount_School_occat_2, poiCountSchool * occat3);
            u += SafeMultiply(PoiCount_School_occat_4, poiCountSchool * occat5);
            u += SafeMultiply(PoiCount_School_occat_5, poiCountSchool * occat6);
            u += SafeMultiply(PoiCount_Food_occat_0, poiCountFood * occat1);
            u += SafeMultiply(PoiCount_Food_occat_1, poiCountFood * occat2);

            // Purpose interactions
            u += SafeMultiply(JobCount1_r_age_imp, jobCount123 * rAgeImp);
            u += SafeMultiply(JobCount2_r_age_imp, jobCount4 * rAgeImp);
            u += SafeMultiply(JobCount3_r_age_imp, jobCount5 * rAgeImp);
            u += SafeMultiply(JobCount4_r_age_imp, jobCount6 * rAgeImp);
            u += SafeMultiply(JobCount5_r_age_imp, jobCount7 * rAgeImp);

            u += SafeMultiply(JobCount1_educ, jobCount123 * educ);
            u += SafeMultiply(JobCount2_educ, jobCount4 * educ);
            u += SafeMultiply(JobCount3_educ, jobCount5 * educ);
            u += SafeMultiply(JobCount4_educ, jobCount6 * educ);
            u += SafeMultiply(JobCount5_educ, jobCount7 * educ);

            u += SafeMultiply(PoiCount_School_r_age_imp, poiCountSchool * rAgeImp);
            u += SafeMultiply(PoiCount_Shop_r_age_imp, poiCountShop * rAgeImp);
            u += SafeMultiply(PoiCount_Leisure_r_age_imp, poiCountLeisure * rAgeImp);
            u += SafeMultiply(PoiCount_Food_r_age_imp, poiCountFood * rAgeImp);

            // Household interactions
            u += SafeMultiply(PoiCount_Parking_hhsize_2, poiCountParking * hhsize);
            u += SafeMultiply(PoiCount_School_hhvehcnt, poiCountSchool * hhvehcnt);
            u += SafeMultiply(PoiCount_Food_hhchild, poiCountFood * hhchild);

            u += SafeMultiply(PoiCount_Parking_mode_3, poiCountParking * mode3);
            u += SafeMultiply(PoiCount_Shop_mode_3, poiCountShop * mode3);
            u += SafeMultiply(AreaLeisureParkSqm_mode_1, areaLeisureParkSqm * mode1);
            u += SafeMultiply(AreaLeisureParkSqm_mode_2, areaLeisureParkSqm * mode2);

            return u;
        }

        /// <summary>
        /// Treats a null coefficient as contributing 0, so an absent term leaves the utility
        /// unchanged instead of making it null.
        /// </summary>
        private double SafeMultiply(double? coefficient, int value)
        {
            return coefficient.HasValue ? coefficient.Value * value : 0.0;
        }

        /// <summary>
        /// Returns an array sized to the activity count, in which each loaded model sits at its
        /// activity index.
        /// </summary>
        public static DestinationModel[] Initiate(string modelFolderPath, string stateName)
        {
            var typeDestinationModel = new DestinationModel[Key.COUNT_OF_ACTIVITY_TYPES];

            // Index 1, and any index beyond 6, is not loaded and stays null in the returned array,
            // so no such slot can be passed to ChooseDestination.
            int[] countableIndex = new int[] { 0, 2, 3, 4, 5, 6 };

            foreach (int index in countableIndex)
            {
                // The Key format string receives stateName as argument 0 and the index as argument
                // 1.
                string fileName = string.Format(Key.PRISARIX_CHOICE_MODEL_FILENAME_DESTINATION, stateName, index);

                // Every listed file must exist under modelFolderPath; otherwise File.OpenRead
                // throws and no array is returned.
                using var dFileStream = File.OpenRead(Path.Combine(modelFolderPath, fileName));
                {
                    typeDestinationModel[index] = new DestinationModel(dFileStream);
                }
            }

            return typeDestinationModel;
        }

        /// <summary>
        /// Scores every candidate with the model, applies softmax to get probabilities, and draws
        /// one candidate in proportion to those probabilities.
        /// </summary>
        public static Location ChooseDestination(DestinationModel model, Traveler traveler, List<Location> candidates, int modeIndex)
        {
            var unNormalizedScores = new Dictionary<Location, double>();
            // Tracking the largest score lets the exponents below be shifted so the largest is
            // exp(0) = 1, which keeps large utilities from overflowing to infinity.
            double maxScore = double.MinValue;

            foreach (var candidate in candidates)
            {
                double score = model.CalculateWeight(candidate, traveler, modeIndex);
                unNormalizedScores[candidate] = score;
                if (score > maxScore) maxScore = score;
            }

            // Softmax with numerical stability
            var expScores = new Dictionary<Location, double>();
            double sumExpScores = 0.0;
            foreach (var candidate in candidates)
            {
                // Example: scores 2 and 0 give exp(0) = 1 and exp(-2) ≈ 0.135, a sum of ≈ 1.135,
                // and probabilities ≈ 0.881 and ≈ 0.119.
                double expScore = Math.Exp(unNormalizedScores[candidate] - maxScore);
                expScores[candidate] = expScore;
                sumExpScores += expScore;
            }

            // Normalize to probabilities
            foreach (var candidate in candidates)
            {
                expScores[candidate] /= sumExpScores;
            }

            // Create weighted randomizer
            var randomizer = new StaticWeightedRandomizer<Location>();
            // Probabilities are scaled by int.MaxValue and truncated. For example, 0.881 becomes
            // about 1.89 billion, while any probability below about 4.7e-10 truncates to weight 0.
            foreach (var candidate in candidates)
            {
                // Convert probability to integer weights (multiply by large number to get integer)
                randomizer.Add(candidate, (int)(expScores[candidate] * int.MaxValue));
            }

            // Draws one candidate in proportion to its integer weight from a randomizer built
            // fresh for this call.
            return randomizer.NextWithReplacement();
        }
    }
}
