/*
 * Registers a Block entity type with Grasshopper: GH_Block wraps a Location and takes its names,
 * icon and component GUID from BlockDescription.
 */
using Rhino.Geometry;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct BlockDescription : GH_EntityDescription
    {
        public string TypeName => "Block";
        public string TypeNickname => "Block";
        public string TypeDescription => "Block";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_TAZParam;
        public Guid ComponentGuid => new Guid("3d805712-656e-4616-8886-0152f34edb32");
    }

    public class GH_Block : GH_Entity<Location, BlockDescription>
    {

    }

    public class BlockParam : PrisarixParam<GH_Block, BlockDescription>
    {
        /// <summary>
        /// Hidden exposure keeps this parameter off the component toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
