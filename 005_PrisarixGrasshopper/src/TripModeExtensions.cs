using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Travel modes by Core's mode index (walk, bike, car, transit); power-assisted bike sharing
    /// is a mode that Core's simulation does not produce.
    /// </summary>
    public enum ModeType
    {
        Walk,
        Bike,
        Car,
        Transit,
        PowerAssistBikeSharing
    }

    /// <summary>
    /// Trip members the simulation components read: the trip's mode, and the mode of its legs once
    /// it is routed (null before, while the travel time is still unset).
    /// </summary>
    public static class TripModeExtensions
    {
        extension(Trip trip)
        {
            public ModeType ModeType => (ModeType)trip.ModeIndex;

            public string AllLegMode => trip.TravelTimeMinute >= 0 ? ((ModeType)trip.ModeIndex).ToString() : null;
        }
    }
}
