/*
 * Carries SRTMData between components. GH_TerrainData wraps it in the generic entity goo and
 * TerrainDataDescription names it. TerrainDataParam is a hidden parameter that also exposes the
 * description's three name strings as its own properties.
 */
using Grasshopper.Kernel;
using SRTM;

namespace Prisarix.Grasshopper
{
    public struct TerrainDataDescription : GH_EntityDescription
    {
        public string TypeName => "Terrain Data";
        public string TypeNickname => "Terrain Data";
        public string TypeDescription => "Terrain Data";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_TerrainDataParam;
        public Guid ComponentGuid => new Guid("D8C72865-1C3A-4D88-8829-5D5B26533DCF");
    }

    public class GH_TerrainData : GH_Entity<SRTMData, TerrainDataDescription>
    {
        public GH_TerrainData() : base() { }
        
    }

    public class TerrainDataParam : PrisarixParam<GH_TerrainData, TerrainDataDescription>
    {
        /// <summary>
        /// default gives the same struct as new(), since the description has no fields and its
        /// properties return constants.
        /// </summary>
        private TerrainDataDescription description = default;

        public string? TypeName => description.TypeName;
        public string? TypeNickname => description.TypeNickname;
        public string? TypeDescription => description.TypeDescription;

        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
