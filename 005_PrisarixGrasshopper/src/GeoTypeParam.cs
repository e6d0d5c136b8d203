/*
 * Declares the Geometry Type input: a dropdown over Key.GeoTypes that allows several picks and is
 * read as a list, with its names taken from one shared GeoTypeParamDescription.
 */
using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct GeoTypeParamDescription : GH_EntityDescription
    {
        public string TypeName => "Geometry Type";
        public string TypeNickname => "GeoType";
        public string TypeDescription => "Geometry types to import";
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("C3D4E5F6-1A2B-4C3D-9E8F-0A1B2C3D4E5F");
    }

    /// <summary>
    /// Dropdown of Key.GeoTypes; the last entry stands for every type and is picked first.
    /// </summary>
    public class GeoTypeParam : GH_DropdownParam
    {
        /// <summary>
        /// One static instance serves every GeoTypeParam. The struct's properties return literals,
        /// so the default value from new() carries all the names.
        /// </summary>
        private static GeoTypeParamDescription _description = new();

        /// <summary>
        /// Key.GeoTypes.Last() is passed both as the starting pick and as the item that stands for
        /// every type. Last() throws InvalidOperationException if Key.GeoTypes is empty.
        /// </summary>
        public GeoTypeParam(GH_BeautifulComponent component)
            : base(Key.GeoTypes, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  null, Key.GeoTypes.Last(), Key.GeoTypes.Last(), multiple: true, access: GH_ParamAccess.list)
        { }
    }
}
