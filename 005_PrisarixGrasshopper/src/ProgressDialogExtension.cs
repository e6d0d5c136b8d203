using System;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Progress is reported as text on standard output, a prefix plus a fraction. Values here run 0
    /// to 1, not 0 to 100.
    /// </summary>
    public static class ProgressDialogExtension
    {
        /// <summary>
        /// Generate the string for showing text on dialog based on format {0}/{1}
        /// </summary>
        /// <param name="currentStep"> current loop iteration</param>
        /// <param name="totalStep"> total loop to track progress</param>
        /// <returns></returns>
        public static string GenerateStepInfo(int currentStep, int totalStep)
        {
            return String.Format("Step {0}/{1}", currentStep, totalStep);
        }

        /// <summary>
        /// Update the progress bar based on percent value (0 to 100%)
        /// </summary>
        /// <param name="progressPercent0To1">This function will directly take 0 to 1 value</param>
        public static void UpdateProgressBar(float progressPercent0To1)
        {
            // float.ToString() follows the current culture, so the decimal separator depends on
            // the system locale.
            Console.WriteLine(Key.PROGRESSBAR_PREFIX + progressPercent0To1.ToString());
        }

        /// <summary>
        /// Calculate step to add to progress bar progressively
        /// </summary>
        /// <param name="totalIter">Loop total number</param>
        /// <param name="totalLoopProgressPercent"> optional, default is 100% = 1f</param>
        /// <returns> Calculated step to add per iteration. You need to store the step value (do not recalculate for every iteration)</returns>
        public static float AddLoopProgress(int totalIter, float totalLoopProgressPercent = 1f)
        {
            // Fraction per iteration, e.g. 4 iterations over 1f give 0.25 each. This is float
            // division, so 0 iterations give Infinity.
            return (totalLoopProgressPercent / totalIter);
        }

        /// <summary>
        /// If you do normal for each loop, call this function
        /// CurrentProgressPercent is the last progress bar if you have previous progress until you want a big for loop to increase the progress bar
        /// </summary>
        /// <param name="constantStep"> Calculated from AddLoopProgress</param>
        /// <param name="currentProgressPercent"> previousProgressPercent + current loop progress</param>
        /// <param name="updatedProgressBar"> updated progress bar value per iteration (keep track this parameter to avoid > 100%)</param>
        /// <param name="totalLoopProgressPercent"> default to 100%, calculate constant step to this.</param>
        public static void AddConstantLoopProgress(float constantStep, float currentProgressPercent, ref float updatedProgressBar, float totalLoopProgressPercent = 1f)
        {
            // Stops reporting once the accumulated amount reaches the total. Example: step 0.25,
            // base 0.5 and accumulated 0 print 0.75 and leave 0.25 accumulated.
            if (updatedProgressBar < totalLoopProgressPercent)
            {
                UpdateProgressBar(currentProgressPercent + updatedProgressBar + constantStep);
                updatedProgressBar = updatedProgressBar + constantStep;
            }
        }
    }
}
