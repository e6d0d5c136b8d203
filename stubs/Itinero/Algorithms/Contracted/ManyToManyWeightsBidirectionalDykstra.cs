// Stand-in for Itinero's Itinero.Algorithms.Contracted.ManyToManyWeightsBidirectionalDykstra: the
// weights between many router points. This stand-in keeps no contracted graph, so it searches the
// plain graph the same way ManyToMany does.
using Itinero.Profiles;

namespace Itinero.Algorithms.Contracted
{
    public class ManyToManyWeightsBidirectionalDykstra : Default.ManyToMany
    {
        public ManyToManyWeightsBidirectionalDykstra(Router router, Profile profile, RouterPoint[] sources, RouterPoint[] targets, float maxSearch)
            : base(router, profile, sources, targets, maxSearch) { }
    }
}
