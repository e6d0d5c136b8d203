/*
 * Three calibration tables that protobuf-net can serialize, each keyed first by a (mode, time of
 * day) pair whose inner table the constructor pre-creates for every mode below Key.COUNT_OF_MODE
 * and period below Key.COUNT_OF_TIME_PERIOD. ODCalibration maps an origin and destination location
 * pair to a coefficient, PopulationCalibration maps a location index to a value, and
 * ActivityCalibration maps an origin location to a flat array indexed by an activity index. Each
 * class offers Set and Get, a two-level TryGetCoefficient that reports NaN when nothing is found,
 * and file save and load that replace only the table.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;

namespace Prisarix.Core.Data
{
    [ProtoContract(SkipConstructor = true)]
    public class ODCalibration : Calibration
    {
        [ProtoMember(1)]
        public Dictionary<(int modeIndex, int timeOfDayIndex), Dictionary<(int originLocationIndex, int destLocationIndex), double>> MD_OdLocationIndices_Coefficient { get; set; }
            = new Dictionary<(int modeIndex, int timeOfDayIndex), Dictionary<(int originLocationIndex, int destLocationIndex), double>>();

        /// <summary>
        /// SkipConstructor means this loop runs for new objects but not during deserialization,
        /// where the table comes from the file.
        /// </summary>
        public ODCalibration()
        {
            for (int m = 0; m < Key.COUNT_OF_MODE; m++)
            {
                for (int t = 0; t < Key.COUNT_OF_TIME_PERIOD; t++)
                {
                    MD_OdLocationIndices_Coefficient[(m, t)] = new Dictionary<(int originLocationIndex, int destLocationIndex), double>();
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier value; a mode or period outside the pre-created range throws
        /// KeyNotFoundException.
        /// </summary>
        public void SetCoefficient(int modeIndex, int timeOfDayIndex, int originLocationIndex, int destLocationIndex, double coefficient)
        {
            MD_OdLocationIndices_Coefficient[(modeIndex, timeOfDayIndex)][(originLocationIndex, destLocationIndex)] = coefficient;
        }
        /// <summary>
        /// Throws KeyNotFoundException when either key is missing; TryGetCoefficient avoids that
        /// for the inner pair.
        /// </summary>
        public double GetCoefficient(int modeIndex, int timeOfDayIndex, int originLocationIndex, int destLocationIndex)
        {
            return (MD_OdLocationIndices_Coefficient[(modeIndex, timeOfDayIndex)][(originLocationIndex, destLocationIndex)]);
        }
        /// <summary>
        /// True only when the pair's table exists and has at least one entry; a pair that was never
        /// created throws from the indexer instead of returning false.
        /// </summary>
        public bool TryGetCoefficient(int modeIndex, int timeOfDayIndex)
        {
            if (MD_OdLocationIndices_Coefficient[(modeIndex, timeOfDayIndex)] == null || MD_OdLocationIndices_Coefficient[(modeIndex, timeOfDayIndex)].Count() == 0)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// On any miss the out value is NaN, so callers can tell it apart from a stored 0.
        /// </summary>
        public bool TryGetCoefficient(int modeIndex, int timeOfDayIndex, int originLocationIndex, int destLocationIndex, out double coefficient)
        {
            if (TryGetCoefficient(modeIndex, timeOfDayIndex) == false)
            {
                coefficient = Double.NaN;
                return (false);
            }

            if (MD_OdLocationIndices_Coefficient[(modeIndex, timeOfDayIndex)].ContainsKey((originLocationIndex, destLocationIndex)))
            {
                coefficient = GetCoefficient(modeIndex, timeOfDayIndex, originLocationIndex, destLocationIndex);
                return (true);
            }
            coefficient = Double.NaN;
            return (false);
        }

        /// <summary>
        /// File.Create truncates an existing file and writes the whole object.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            using (var file = File.Create(filePath))
            {
                Serializer.Serialize(file, this);
            }
        }

        /// <summary>
        /// The instance created on the next line is replaced by the deserialized one; only its
        /// table is copied into this object, so references to the old table are no longer updated.
        /// </summary>
        public void LoadFromFile(string filePath)
        {
            ODCalibration opt = new ODCalibration();
            using (var file = File.OpenRead(filePath))
            {
                opt = Serializer.Deserialize<ODCalibration>(file);
            }

            this.MD_OdLocationIndices_Coefficient = opt.MD_OdLocationIndices_Coefficient;
        }
    }

    [ProtoContract(SkipConstructor = true)]
    public class PopulationCalibration : Calibration
    {
        /// <summary>
        /// Private, but protobuf-net still writes it because of the ProtoMember attribute.
        /// </summary>
        [ProtoMember(1)]
        private Dictionary<(int modeIndex, int timeOfDayIndex), Dictionary<int, double>> MD_LocationIndex_Addition { get; set; }
                 = new Dictionary<(int modeIndex, int timeOfDayIndex), Dictionary<int, double>>();

        /// <summary>
        /// Same pre-creation as ODCalibration, with one empty location table per mode and period.
        /// </summary>
        public PopulationCalibration()
        {
            for (int m = 0; m < Key.COUNT_OF_MODE; m++)
            {
                for (int t = 0; t < Key.COUNT_OF_TIME_PERIOD; t++)
                {
                    MD_LocationIndex_Addition[(m, t)] = new Dictionary<int, double>();
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier value for the location; the mode and period must be pre-created.
        /// </summary>
        public void SetCoefficient(int modeIndex, int timeOfDayIndex, int locationIndex, double coefficient)
        {
            MD_LocationIndex_Addition[(modeIndex, timeOfDayIndex)][locationIndex] = coefficient;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown location; use the four-argument
        /// TryGetCoefficient instead.
        /// </summary>
        public double GetCoefficient(int modeIndex, int timeOfDayIndex, int locationIndex)
        {
            return (MD_LocationIndex_Addition[(modeIndex, timeOfDayIndex)][locationIndex]);
        }

        /// <summary>
        /// False when the pair has no entries, true once at least one location is set.
        /// </summary>
        public bool TryGetCoefficient(int modeIndex, int timeOfDayIndex)
        {
            if (MD_LocationIndex_Addition[(modeIndex, timeOfDayIndex)] == null || MD_LocationIndex_Addition[(modeIndex, timeOfDayIndex)].Count() == 0)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// NaN on a miss, matching the OD version.
        /// </summary>
        public bool TryGetCoefficient(int modeIndex, int timeOfDayIndex, int locationIndex, out double coefficient)
        {
            if (TryGetCoefficient(modeIndex, timeOfDayIndex) == false)
            {
                coefficient = Double.NaN;
                return (false);
            }

            if (MD_LocationIndex_Addition[(modeIndex, timeOfDayIndex)].ContainsKey(locationIndex))
            {
                coefficient = GetCoefficient(modeIndex, timeOfDayIndex, locationIndex);
                return (true);
            }
            coefficient = Double.NaN;
            return (false);
        }

        /// <summary>
        /// Writes the whole object, truncating any existing file.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            using (var file = File.Create(filePath))
            {
                Serializer.Serialize(file, this);
            }
        }

        /// <summary>
        /// Only the location table is taken from the file; other state on this object is kept.
        /// </summary>
        public void LoadFromFile(string filePath)
        {
            PopulationCalibration opt = new PopulationCalibration();
            using (var file = File.OpenRead(filePath))
            {
                opt = Serializer.Deserialize<PopulationCalibration>(file);
            }

            this.MD_LocationIndex_Addition = opt.MD_LocationIndex_Addition;
        }
    }

    [ProtoContract(SkipConstructor = true)]
    public class ActivityCalibration : Calibration
    {
        /// <summary>
        /// Each origin gets one flat array rather than a nested table, keyed by the activity index.
        /// </summary>
        [ProtoMember(1)]
        private Dictionary<(int modeIndex, int timeOfDayIndex), Dictionary<int, double[]>> ModeTime_Origin_ODActivityIndex_Coef { get; set; }
                 = new Dictionary<(int modeIndex, int timeOfDayIndex), Dictionary<int, double[]>>();

        /// <summary>
        /// One empty origin table per mode and period, filled lazily by SetCoefficient.
        /// </summary>
        public ActivityCalibration()
        {
            for (int m = 0; m < Key.COUNT_OF_MODE; m++)
            {
                for (int t = 0; t < Key.COUNT_OF_TIME_PERIOD; t++)
                {
                    ModeTime_Origin_ODActivityIndex_Coef[(m, t)] = new Dictionary<int, double[]>();
                }
            }
        }

        /// <summary>
        /// The first value set for an origin allocates a zeroed array of COUNT_OF_ACTIVITY_TYPES
        /// squared entries, so unset slots of that origin read as 0; an index outside that range
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void SetCoefficient(int modeIndex, int timeOfDayIndex, int originLocationIndex, int ODActivityIndex, double coefficient)
        {
            if (ModeTime_Origin_ODActivityIndex_Coef[(modeIndex, timeOfDayIndex)].ContainsKey(originLocationIndex) == false)
                ModeTime_Origin_ODActivityIndex_Coef[(modeIndex, timeOfDayIndex)][originLocationIndex] = new double[Key.COUNT_OF_ACTIVITY_TYPES * Key.COUNT_OF_ACTIVITY_TYPES];

            ModeTime_Origin_ODActivityIndex_Coef[(modeIndex, timeOfDayIndex)][originLocationIndex][ODActivityIndex] = coefficient;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown origin.
        /// </summary>
        public double GetCoefficient(int modeIndex, int timeOfDayIndex, int originLocationIndex, int ODActivityIndex)
        {
            return (ModeTime_Origin_ODActivityIndex_Coef[(modeIndex, timeOfDayIndex)][originLocationIndex][ODActivityIndex]);
        }

        /// <summary>
        /// False when no origin has been set for the pair.
        /// </summary>
        public bool TryGetCoefficient(int modeIndex, int timeOfDayIndex)
        {
            if (ModeTime_Origin_ODActivityIndex_Coef[(modeIndex, timeOfDayIndex)] == null || ModeTime_Origin_ODActivityIndex_Coef[(modeIndex, timeOfDayIndex)].Count() == 0)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Checks only that the origin exists, so a slot never set returns true with 0 rather than
        /// NaN.
        /// </summary>
        public bool TryGetCoefficient(int modeIndex, int timeOfDayIndex, int originLocationIndex, int ODActivityIndex, out double coefficient)
        {
            if (TryGetCoefficient(modeIndex, timeOfDayIndex) == false)
            {
                coefficient = Double.NaN;
                return (false);
            }

            if (ModeTime_Origin_ODActivityIndex_Coef[(modeIndex, timeOfDayIndex)].ContainsKey(originLocationIndex))
            {
                coefficient = GetCoefficient(modeIndex, timeOfDayIndex, originLocationIndex, ODActivityIndex);
                return (true);
            }
            coefficient = Double.NaN;
            return (false);
        }

        /// <summary>
        /// Serializes the whole object, truncating any existing file.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            using (var file = File.Create(filePath))
            {
                Serializer.Serialize(file, this);
            }
        }

        /// <summary>
        /// Only the origin table is taken from the file, replacing the one held before.
        /// </summary>
        public void LoadFromFile(string filePath)
        {
            ActivityCalibration opt = new ActivityCalibration();
            using (var file = File.OpenRead(filePath))
            {
                opt = Serializer.Deserialize<ActivityCalibration>(file);
            }

            this.ModeTime_Origin_ODActivityIndex_Coef = opt.ModeTime_Origin_ODActivityIndex_Coef;
        }
    }
}
