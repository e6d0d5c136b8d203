namespace Prisarix.Data.Origin
{
    /// <summary>
    /// Names of the modes, transit modes and time periods, in the order the models index them.
    /// </summary>
    public static class Keywords
    {
        // 0 walk, 1 bike, 2 car, 3 transit (Key.ParseMode)
        public static string[] prisarixModeArray = new string[] { "walk", "bike", "car", "transit" };

        // indexed by Key.PrisarixTransitMode: Road, Rail, Water, Aerial, Other
        public static string[] prisarixTransitModeArray = new string[] { "bus", "train", "ferry", "aerial", "other" };

        // the keys of Key.TimePeriodToHour, then "all"
        public static string[] PrisarixTimeOfDays = new string[] { "early morning (12-6)", "morning (6-11)", "noon (11-15)", "afternoon (15-17)", "evening (17-21)", "night (21-24)", "all" };
    }

    public static class Vocabulary
    {
        public static string GENERAL_URBAN = "GENERAL_URBAN";
        public static string GENERAL_RURAL = "GENERAL_RURAL";
    }

    /// <summary>
    /// Small tolerances.
    /// </summary>
    public static class Epsilon
    {
        public const float SMALLERLIMIT = 1e-6f;
    }
}
