/*
 * Declares a Grasshopper entity over Traveler and AgentDescription, with only a parameterless
 * constructor.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;

using Prisarix.Core;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class GH_Agent : GH_Entity<Traveler, AgentDescription>
    {
        public GH_Agent() : base() { }
    }
}
