/*
 * Declares the Osm Features input: a dropdown over Key.OsmFeatureQueries that allows several picks
 * and is read as a list, with its names taken from a shared OsmFeatureParamDescription.
 */
using Grasshopper.Kernel;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct OsmFeatureParamDescription : GH_EntityDescription
    {
        public string TypeName => "Osm Features";
        public string TypeNickname => "Features";
        public string TypeDescription => "OSM feature queries to import";
        public System.Drawing.Bitmap? Icon => null;
        public Guid ComponentGuid => new Guid("E7F8A9B0-4C5D-4E6F-8A7B-1C2D3E4F5A6B");
    }

    /// <summary>
    /// Dropdown of the predefined OSM feature queries (Key.OsmFeatureQueries), several
    /// selectable.
    /// </summary>
    public class OsmFeatureParam : GH_DropdownParam
    {
        private static OsmFeatureParamDescription _description = new();

        /// <summary>
        /// Unlike GeoTypeParam, this constructor passes no starting pick and no item meaning all.
        /// Only the items, the names, the component and the list settings are given.
        /// </summary>
        public OsmFeatureParam(GH_BeautifulComponent component)
            : base(Key.OsmFeatureQueries, _description.TypeName, _description.TypeNickname, _description.TypeDescription, component,
                  multiple: true, access: GH_ParamAccess.list)
        { }
    }
}
