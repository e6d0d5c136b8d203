/*
 * Declares the Map Settings parameter. GH_MapSettings wraps a MapVisualizationSettings through
 * GH_Entity, MapSettingsParam exposes that wrapper through PrisarixParam, and both take their
 * names and Guid from MapSettingsDescription.
 */
using Grasshopper.Kernel;

namespace Prisarix.Grasshopper
{
    public struct MapSettingsDescription : GH_EntityDescription
    {
        public string TypeName => "Map Settings";
        public string TypeNickname => "Map Settings";
        public string TypeDescription => "Map visualization settings";
        public System.Drawing.Bitmap Icon => null;
        public Guid ComponentGuid => new Guid("2C7D9E40-8B1F-4A63-B5E2-6F0A3D4C9B18");
    }

    /// <summary>
    /// Wraps a MapVisualizationSettings value.
    /// </summary>
    public class GH_MapSettings : GH_Entity<MapVisualizationSettings, MapSettingsDescription>
    {
    }

    public class MapSettingsParam : PrisarixParam<GH_MapSettings, MapSettingsDescription>
    {
    }
}
