/*
 * Category, subcategory and version strings shared by Prisarix components, as the trips component
 * shows for its ribbon tab and group; the fields are static but not readonly, so any code can
 * reassign them.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Prisarix.Grasshopper
{
    public static class PrisarixDefalut
    {
        public static string Category = "9.Prisarix";

        public static string VersionNumber = "2.0.7";

        public static string SubCategoryParams = "0.Loaders";
        public static string SubCategoryDownloadImport = "2.Downloads";
        public static string SubCategoryMobility = "3.Activity Mobility Visualization";
        public static string SubCateogryUtilities = "5.Utilities";
        public static string SubCateogryMetadata = "4.Block Visualization";
        public static string SubCateogryCreateEdit = "1.Edit";
    }
}
