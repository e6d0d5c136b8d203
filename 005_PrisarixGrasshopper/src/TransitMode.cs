namespace Prisarix.Grasshopper
{
    /// <summary>
    /// OSM public transport route types (the route=* values), as the transit network import
    /// takes them.
    /// </summary>
    public static class TransitMode
    {
        public const string Train = "train";
        public const string Subway = "subway";
        public const string LightRail = "light_rail";
        public const string Tram = "tram";
        public const string Monorail = "monorail";
        public const string Rail = "rail";
        public const string TrolleyBus = "trolleybus";
        public const string Bus = "bus";
    }
}
