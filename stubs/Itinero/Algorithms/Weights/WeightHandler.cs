// Stand-in for Itinero's Itinero.Algorithms.Weights weight handler: which profile's edge weights a
// calculation adds up (the profile's own metric).
using Itinero.Profiles;

namespace Itinero.Algorithms.Weights
{
    public class WeightHandler
    {
        public WeightHandler(Profile profile)
        {
            Profile = profile;
        }

        public Profile Profile { get; }
    }
}
