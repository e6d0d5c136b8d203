namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Names, legend words and messages of the trip volume on streets component.
    /// </summary>
    public static class Localization
    {
        public const string TripVolumeOnStreetsComponentName = "Trip Volume On Streets";
        public const string LineParam = "Lines";
        public const string gh_volume_on_street = "Volume On Street";
        public const string gh_time_of_day = "Time of Day";
        public const string gh_mode = "Mode";
        public const string From = "From";
        public const string To = "To";
        public const string all = "all";
        public const string OrSpace = " or ";
        /// <summary>
        /// Font face of the legend text.
        /// </summary>
        public const string DefaultFont = "Arial";
        public const string errMsg_TripVolumeOnStreetsComponent_NoErntityToPreview = "No entity to preview.";
        public const string wrnMsg_InvalidMode = "Invalid mode.";
        public const string wrnMsg_LegendCountsAtLeast2 = "The legend needs at least 2 colours.";
    }
}
