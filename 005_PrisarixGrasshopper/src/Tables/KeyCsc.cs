namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Hidden strings Key.CSCnnn of the travel flow, street and transit metadata and traveler
    /// classification components. Their texts are not decoded: each member holds its own name, and
    /// those parsed as component GUIDs hold fresh GUIDs. Key is Core's static class, so the members
    /// are added to it as static extension members.
    /// </summary>
    public static class KeyCsc
    {
        extension(Prisarix.Core.Data.Key)
        {
            public static string CSC007 => "CSC007";
            public static string CSC008 => "CSC008";
            public static string CSC009 => "cc31e4c0-0d8f-4efc-91ef-30b3a477242f";
            public static string CSC010 => "CSC010";
            public static string CSC011 => "CSC011";
            public static string CSC012 => "CSC012";
            public static string CSC025 => "CSC025";
            public static string CSC028 => "CSC028";
            public static string CSC029 => "85e0cec8-736f-4a96-b014-e5bb122561a3";
            public static string CSC030 => "CSC030";
            public static string CSC031 => "CSC031";
            public static string CSC032 => "CSC032";
            public static string CSC033 => "CSC033";
            public static string CSC040 => "CSC040";
            public static string CSC041 => "CSC041";
            public static string CSC042 => "CSC042";
            public static string CSC043 => "CSC043";
            public static string CSC044 => "CSC044";
            public static string CSC045 => "CSC045";
            public static string CSC046 => "CSC046";
            public static string CSC047 => "f57c9b4f-1e2e-490e-8001-eab06ff06d6b";
            public static string CSC048 => "CSC048";
            public static string CSC057 => "7c565bb1-bf25-4554-abbf-9f4cdd7f6902";
            public static string CSC058 => "CSC058";
            public static string CSC059 => "CSC059";
            public static string CSC060 => "CSC060";
            public static string CSC061 => "CSC061";
            public static string CSC062 => "CSC062";
            public static string CSC063 => "CSC063";
            public static string CSC064 => "CSC064";
            public static string CSC065 => "CSC065";
            public static string CSC066 => "CSC066";
            public static string CSC067 => "CSC067";
            public static string CSC068 => "CSC068";
            public static string CSC069 => "CSC069";
            public static string CSC070 => "CSC070";
            public static string CSC071 => "CSC071";
            public static string CSC072 => "CSC072";
            public static string CSC073 => "CSC073";
            public static string CSC074 => "CSC074";
            public static string CSC075 => "CSC075";
            public static string CSC076 => "CSC076";
        }
    }
}
