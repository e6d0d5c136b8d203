/*
 * Supplies Grasshopper with the travel duration level type's names, description and component
 * GUID, with a null icon.
 */
namespace Prisarix.Grasshopper;

public struct DurationLevelDescription : GH_EntityDescription
{
    public string TypeName => "Travel Duration Level";
    public string TypeNickname => "DurationLevel";
    public string TypeDescription => "Duration Level";
    public Bitmap Icon => null!;

    public Guid ComponentGuid => new("5C3FB3D9-C4DD-4555-BE70-EF2AEBA47D66");
}
