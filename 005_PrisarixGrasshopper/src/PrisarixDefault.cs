/*
 * Shared names for the plugin's Grasshopper category, its version string and its subcategories;
 * the leading digits give the subcategory names a fixed sort order.
 */
namespace Prisarix.Grasshopper
{
    public static class PrisarixDefault
    {
        public static string Category = "Prisarix2";
        public static string VersionNumber = "2.2.0.4";

        public static string SubCategoryParams = "Params";
        public static string SubCategoryDownloadImport = "1 Download/Import";
        public static string SubCategoryMobility = "5 Mobility";
        public static string SubCateogryUtilities = "4 Utilities";
        public static string SubCateogryMetadata = "3 Metadata";
        public static string SubCateogryCreateEdit = "2 Model";
    }
}
