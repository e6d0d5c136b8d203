using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine
{
    /// <summary>
    /// Recomputes a block's population density and ACC job counts from its current neighbours
    /// versus the neighbours it had initially.
    /// </summary>
    public class BlockModifier
    {
        // simple population density change
        public double PopulationDensityChange { get; set; } = 0;

        // acc change on supported geotypes and job types based on mode-duration level
        public int[] AccValuesChange { get; set; } = new int[Key.ACC_LENGTH]; // acc = jobTypes * modes * durationLevels, here is the change

        public BlockModifier()
        {
        }

        public static void ModifyBlock(Location targetBlock)
        {
            BlockModifier modifier = new BlockModifier();
            
            // update simple population density change
            modifier.UpdatePopulationDensityChange(targetBlock, targetBlock.InitialLocationsWithin500m);

            // update acc value change based modified target block
            for (int modeIndex = 0; modeIndex < Key.COUNT_OF_MODE; modeIndex++)
            {
                // The last duration level is not updated, so its ACC entries keep a change of
                // zero.
                for (int durationLevelIndex = 0; durationLevelIndex < Key.COUNT_OF_DURATION_LEVELS - 1; durationLevelIndex++) // skip the last and say maximum duration
                {
                    modifier.UpdateAccValuesChange(targetBlock, targetBlock.InitialAccLocationsByMD[(modeIndex, durationLevelIndex)], modeIndex, durationLevelIndex);
                }
            }


            // Writes to the block only when some change is non-zero.
            if (modifier.PopulationDensityChange != 0 || modifier.AccValuesChange.Any(x => x != 0))
            {
                modifier.ApplyToBlock(targetBlock);
            }

        }

        private void SetAccValuesChangeByMD(int modeIndex, int jobKeyIndex, int durationKeyIndex, int valueToBeSet)
        {
            var ACC_Index = Key.ParseACCIndex(modeIndex, jobKeyIndex, durationKeyIndex);
            if (ACC_Index < 0 || ACC_Index >= AccValuesChange.Length) return; // no ACC slot
            AccValuesChange[ACC_Index] = valueToBeSet;  
        }

        /// <summary>
        /// The value stored is the jobs in newly accessible blocks minus the jobs in blocks that
        /// dropped out. Example: common 100, new 30, old 20 gives
        /// 10. This is a change, and ApplyToBlock adds it to the existing ACC value.
        /// </summary>
        public void UpdateAccValuesChange(Location block, List<Location> oldAccBlocks, int modeIndex, int durationLevelIndex)
        {

            // based on newly arrived block which is the drifting block into block within specified mode1 time segment
            var newAccBlocks = block.AccessibleLocationsByMD[(modeIndex, durationLevelIndex)];
            (List<Location> onlyInA, List<Location> onlyInB, List<Location> common) = Utility.CompareList(oldAccBlocks, newAccBlocks);
            // newBlocks = onlyInA
            // oldBlocks = onlyInB

            for (int jobKeyIndex = 0; jobKeyIndex < Key.COUNT_OF_JOB_TYPE; jobKeyIndex++)
            {
                int countOfJobsInNewBlocks = onlyInA.Select(x => x.UrbanFeatures.JobCounts[jobKeyIndex]).Sum();
                int countOfJobsInOldBlocks = onlyInB.Select(x => x.UrbanFeatures.JobCounts[jobKeyIndex]).Sum();
                int countOfJobsInCommonBlocks = common.Select(x => x.UrbanFeatures.JobCounts[jobKeyIndex]).Sum();

                // final count of jobs
                var countOfJobs = countOfJobsInNewBlocks - countOfJobsInOldBlocks;
                SetAccValuesChangeByMD(modeIndex, jobKeyIndex, durationLevelIndex, countOfJobs); // update acc changes in the modeifier
            }
        }
        /// <summary>
        /// Example: populations netting to 785,398 over a 500 m circle (area about 785,398 m²) give
        /// a density of 1.0 per m². Int sums can overflow with very large populations.
        /// </summary>
        public void UpdatePopulationDensityChange(Location block, List<Location> oldAccBlocksWithin500m)
        {
            var lastInitialLocationsWithin500m = block.LocationsWithin500m;
            (List<Location> onlyInA, List<Location> onlyInB, List<Location> common) = Utility.CompareList(oldAccBlocksWithin500m, block.LocationsWithin500m);
            // newBlocks = onlyInA
            int countOfPopInNewBlocks = onlyInA.Select(x => x.UrbanFeatures.TotalPopulation).Sum();
            int countOfPopInOldBlocks = onlyInB.Select(x => x.UrbanFeatures.TotalPopulation).Sum();
            int countOfPopInCommonBlocks = common.Select(x => x.UrbanFeatures.TotalPopulation).Sum();

            var pop = countOfPopInNewBlocks - countOfPopInOldBlocks;
            var area = Math.PI * 500.0 * 500.0;
            var density = pop / area;

            PopulationDensityChange = density;
        }

        /// <summary>
        /// Adds the changes, so calling it twice on the same block doubles the effect.
        /// </summary>
        public void ApplyToBlock(Location targetBlock)
        {
            // population density
            targetBlock.UrbanFeatures.PopulationDensity += PopulationDensityChange;

            // acc
            for (int accIndex = 0; accIndex < Key.ACC_LENGTH; accIndex++)
            {
                targetBlock.UrbanFeatures.ACC[accIndex] += AccValuesChange[accIndex];
            }
        }
    }
}
