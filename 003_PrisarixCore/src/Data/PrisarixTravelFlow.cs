/*
 * Holds travel-demand results keyed by mode and time period and stores the whole object as one
 * protobuf-net message through SaveToFile and LoadFromFile. The constructor pre-fills
 * PopulationBy_Mode_Time_From_To with a null array for every mode, period and pair of activity
 * indices, and IsNull stays true while all of them are null.
 */
using ProtoBuf;
using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    [ProtoContract(SkipConstructor = true)]
    public class PrisarixTravelFlow
    {
        /// <summary>
        /// Derived, not stored: true when every array is null; an empty dictionary also gives true,
        /// because All holds over no entries.
        /// </summary>
        [ProtoIgnore]
        public bool IsNull {  get {
                return PopulationBy_Mode_Time_From_To.All(x => x.Value == null);
            } }

        [ProtoMember(1)]
        public Dictionary<(int, int, int, int), double[]> PopulationBy_Mode_Time_From_To = new();

        /// <summary>
        /// [(mode, time)] edge id to the (origin, destination) block indices of the OD pairs routed
        /// over that edge, as the calibration problems read it.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<(int, int), Dictionary<uint, List<(int originIndex, int destinationIndex)>>> ModeTime_EdgeId_OdIndex = new();

        /// <summary>
        /// [(mode, time)] population per edge, in the edge order of ModeTime_EdgeId_OdIndex.
        /// </summary>
        [ProtoMember(3)]
        public Dictionary<(int, int), double[]> PopulationByModeTime = new();

        [ProtoMember(4)]
        public Dictionary<(int, int), double> TotalPopulationTravelMinutesByModeTime = new();

        /// <summary>
        /// Creates modes × periods × (activity types + 1)² keys; e.g. 2 modes, 3 periods and 4
        /// activity types give 2 × 3 × 5 × 5 = 150 null entries.
        /// </summary>
        public PrisarixTravelFlow()
        {
            for (int i = 0; i < Key.COUNT_OF_MODE; i++)
                for (int j = 0; j < Key.COUNT_OF_TIME_PERIOD; j++)
                    for (int k = 0; k < Key.COUNT_OF_ACTIVITY_TYPES + 1; k++)
                        for (int l = 0; l < Key.COUNT_OF_ACTIVITY_TYPES + 1; l++)
                        {
                            PopulationBy_Mode_Time_From_To[(i, j, k, l)] = null;
                        }
        }

        public void SaveToFile(string filePath)
        {
            using (var fs = File.Create(filePath))
            {
                Serializer.Serialize(fs, this);
            }
        }

        public static PrisarixTravelFlow LoadFromFile(string filePath)
        {
            var demands = new PrisarixTravelFlow();
            using (var fs = File.OpenRead(filePath))
            {
                // SkipConstructor means the pre-fill loop does not run for the loaded object, so
                // its keys come only from the stream.
                demands = Serializer.Deserialize<PrisarixTravelFlow>(fs);
            }
            return demands;
        }
    }
}
