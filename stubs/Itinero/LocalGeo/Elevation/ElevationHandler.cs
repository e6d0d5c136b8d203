// Stand-in for Itinero's Itinero.LocalGeo.Elevation.ElevationHandler: the elevation source that
// RouterDb.AddElevation reads (latitude, longitude -> metres, or null where unknown).
using System;

namespace Itinero.LocalGeo.Elevation
{
    public static class ElevationHandler
    {
        public static Func<float, float, short?> GetElevation { get; set; }
    }
}
