using System.Runtime.CompilerServices;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Per-origin views of Core's OD matrix that the trip volume components and the graph plotter
    /// read.
    /// </summary>
    public static class ODMatrixExtensions
    {
        static readonly ConditionalWeakTable<PrisarixODMatrix, Dictionary<Location, Dictionary<(int, int, int, int), double>>> originSums = new();

        extension(PrisarixODMatrix matrix)
        {
            /// <summary>
            /// For each origin block, the population by (mode, time of day, from activity, to
            /// activity) summed over every destination. Built once per matrix.
            /// </summary>
            public Dictionary<Location, Dictionary<(int, int, int, int), double>> Origin_ModeTime_FromTo =>
                originSums.GetValue(matrix, m => m.ODMatrix.ToDictionary(
                    origin => origin.Key,
                    origin => origin.Value.Values
                        .SelectMany(pair => pair.PopulationBy_Mode_TimeOfDay_From_To)
                        .GroupBy(kv => kv.Key)
                        .ToDictionary(g => g.Key, g => g.Sum(kv => kv.Value))));
        }
    }
}
