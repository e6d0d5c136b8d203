/*
 * Measures how a location's surroundings changed since its initial state, and adds the difference
 * to its urban features. ModifyBlock builds a BlockModifier and fills it in two steps. First it
 * records the change in population within 500 m, as a density. Then it records accessibility
 * deltas for each mode and duration level against the initial per-mode/duration neighbour lists.
 * ApplyToBlock adds both results onto the location, and ModifyBlock skips that step when every
 * delta is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using static Prisarix.Core.DebugHelper;

namespace Prisarix.Engine
{
    public class BlockModifier
    {

        /// <summary>
        /// Change in people per square metre within the 500 m radius, set by
        /// UpdatePopulationDensityChange.
        /// </summary>
        public double PopulationDensityChange { get; set; }

        /// <summary>
        /// One delta per ACC slot; slots never written keep their default of zero.
        /// </summary>
        public int[] AccValuesChange { get; set; } = new int[Key.ACC_LENGTH];


        public static void ModifyBlock(Location targetBlock)
        {
            var modifier = new BlockModifier();

            modifier.UpdatePopulationDensityChange(targetBlock, targetBlock.InitialLocationsWithin500m);

            for (int mode = 0; mode < Key.COUNT_OF_MODE ; mode ++)
            {
                // Iterates every duration level except the last one, since the bound is
                // COUNT_OF_DURATION_LEVELS - 1.
                for (int durationLevelIndex = 0; durationLevelIndex < Key.COUNT_OF_DURATION_LEVELS - 1; durationLevelIndex++)
                {
                    modifier.UpdateAccValuesChange(targetBlock,
                        targetBlock.InitialAccLocationsByMD[(mode, durationLevelIndex)], mode, durationLevelIndex);
                }
            }
            
            // Applies only when something changed.
            if (modifier.PopulationDensityChange != 0 || modifier.AccValuesChange.Any(x => x != 0))
            {
                modifier.ApplyToBlock(targetBlock);
            }
        }
  
        /// <summary>
        /// Overwrites rather than accumulates, so a later write to the same slot replaces the
        /// earlier one; indices outside the array are ignored.
        /// </summary>
        void SetAccValue(int mode, int job, int durationLevelIndex, int value)
        {
            int accIndex = Key.ParseACCIndex(mode, job, durationLevelIndex);
            if (accIndex < 0 || accIndex >= AccValuesChange.Length) return; // no ACC slot
            AccValuesChange[accIndex] = value;
        }

        /// <summary>
        /// For each job type, the delta is the job total of locations that became accessible minus
        /// that of locations no longer accessible; locations in both lists cancel out. Example:
        /// gained locations with 30 jobs and lost ones with 10 give +20.
        /// </summary>
        public void UpdateAccValuesChange(Location block, List<Location> oldAccBlocks, int modeIndex, int durationLevelIndex)
        {
            var newBlocks = block.AccessibleLocationsByMD[(modeIndex, durationLevelIndex)];

            var (inNewButNotInOld, inOldButNotInNew, inBoth) =
                Utility.CompareList(oldAccBlocks, newBlocks);

            for (int job = 0; job < Key.COUNT_OF_JOB_TYPE; job++)
            {
                var accSumOld = inOldButNotInNew.Select(x => x.JobOverallByMode[modeIndex][job]).Sum();
                var accSumNew = inNewButNotInOld.Select(x => x.JobOverallByMode[modeIndex][job]).Sum();
                var accSumBoth = inBoth.Select(x => x.JobOverallByMode[modeIndex][job]).Sum();
                int accChange = accSumNew - accSumOld;
                SetAccValue(modeIndex, job, durationLevelIndex, accChange);
            }
        }

        public void UpdatePopulationDensityChange(Location block, List<Location> oldAccBlocksWithin500m)
        {
            var newBlocksWithin500m = block.LocationsWithin500m;

            var (inNewButNotInOld, inOldButNotInNew, inBoth) =
                Utility.CompareList(oldAccBlocksWithin500m, block.LocationsWithin500m);

            double popBoth = inBoth.Select(x => x.TotalPopulation).Sum();
            double popNew = inNewButNotInOld.Select(x => x.TotalPopulation).Sum();
            double popOld = inOldButNotInNew.Select(x => x.TotalPopulation).Sum();

            // Divides by a 500 m circle's area in square metres (π·500² ≈ 785,398); e.g. a net
            // gain of 1,000 people adds about 0.00127.
            PopulationDensityChange = (popNew - popOld) / (0.5 * 0.5 * Math.PI * 1000 * 1000);
        }

        /// <summary>
        /// Adds rather than assigns, so each extra call applies the same deltas again.
        /// </summary>
        public void ApplyToBlock(Location targetBlock)
        {
            targetBlock.UrbanFeatures.PopulationDensity += PopulationDensityChange;
            for (int i = 0; i < Key.ACC_LENGTH; i++)
            {
                targetBlock.UrbanFeatures.ACC[i] += AccValuesChange[i];
            }
        }
    }
}
