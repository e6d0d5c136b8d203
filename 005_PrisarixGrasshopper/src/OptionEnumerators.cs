using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Index of a picked mode option, as Key.ParseModeOptionIndex gives it.
    /// </summary>
    public static class ModeExtension
    {
        public static int ModeEnumerator(string mode) => Key.ParseModeOptionIndex(mode);
    }

    /// <summary>
    /// Index of a picked time-of-day option, as Key.ParseTimeOfDayOptionIndex gives it.
    /// </summary>
    public static class TimePeriodExtension
    {
        public static int TimeOfDayEnumerator(string timeOfDay) => Key.ParseTimeOfDayOptionIndex(timeOfDay);
    }

    /// <summary>
    /// Index of a picked activity option, as Key.ParseFromActivityIndex gives it; the from and to
    /// activity options list the same activities.
    /// </summary>
    public static class ActivityType
    {
        public static int ActivityEnumerator(string activity) => Key.ParseFromActivityIndex(activity);
    }
}
