/*
 * Contract for describing a Grasshopper entity: its names, description, icon and identifying GUID.
 */
using System;

namespace Prisarix.Grasshopper
{
    public interface GH_EntityDescription
    {
        string TypeName { get; }
        string TypeNickname { get; }
        string TypeDescription { get; }
        System.Drawing.Bitmap Icon { get; }
        Guid ComponentGuid { get; }
    }
}
