using System.Collections.Generic;
using System.Text;
using Prisarix.Core;

namespace Prisarix.Core
{
    /// <summary>
    /// Defines the preferences of a generic resident on land use. Maps words like "shop" to real numbers.
    /// This type is a dictionary where the keys are activities and the values are weights that represent
    /// preferences.
    /// </summary>
    public struct Persona
    {
        public Dictionary<string, double> ActivityWeights;
        
        public Persona(Dictionary<string, double> activityWeights)
        {
            ActivityWeights = activityWeights;
        }

        /// <summary>
        /// Each occurrence of an activity adds 1/n to its weight, so the weights sum to 1 and
        /// duplicates add up: ["shop", "shop", "park"] gives shop 2/3 and park 1/3.
        /// </summary>
        public Persona(List<string> activities)
        {
            ActivityWeights = new Dictionary<string, double>();
            // An empty list produces an empty dictionary, and the loop never runs.
            int nrActivities = activities.Count;
            
            foreach (var activity in activities)
            {
                if (!ActivityWeights.ContainsKey(activity)) ActivityWeights[activity] = 0.0;
                // size is the number of times this activity has occurred so far.
                double size = ActivityWeights[activity] * nrActivities;
                ActivityWeights[activity] = (size + 1) / nrActivities;
            }
        }

        public override string ToString()
        {
            var str = new StringBuilder("Persona: {");
            
            foreach (var activity in ActivityWeights.Keys)
            {
                str.Append($"\n  {activity}={System.Math.Round(ActivityWeights[activity], 5)}");
            }
            
            str.Append("}");
            return str.ToString();
        }
    }
}
