namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Hidden string table of Mobility.cs. Its texts are not decoded: each member holds its own
    /// name, and the two that are parsed as component GUIDs hold fresh GUIDs.
    /// </summary>
    public static class v
    {
        public const string _0034 = "_0034";
        public const string _1 = "_1";
        public const string _4 = "_4";
        public const string _13 = "_13";
        public const string _17 = "_17";
        public const string _18 = "_18";
        public const string _19 = "_19";
        public const string _23 = "_23";
        public const string _25 = "_25";
        public const string _29 = "_29";
        public const string _37 = "_37";
        public const string _41 = "_41";
        public const string _54 = "_54";
        public const string _935 = "2720f016-6078-4c0a-a906-787a78b9a8da";
        public const string _975 = "9decb9cc-7ff2-4500-bf8b-faeb4081faf8";
        public const string _981 = "_981";
    }
}
