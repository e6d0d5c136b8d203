/*
 * Builds one metadata dictionary by pairing a list of keys with a list of values by index. Nested
 * metadata values are stored as dictionaries and every other value as its string form, and the
 * result is output as a single Metadata item for lookup or export downstream.
 */
using Grasshopper.Kernel;
using Rhino.Collections;
using System;
using System.Collections.Generic;
using Prisarix.Core;

namespace Prisarix.Grasshopper;

/// <summary>
/// Component to create custom metadata from a key-value pair
/// This can be also used as the geometry metadata
/// </summary>
public class MetadataComponent : GH_BeautifulComponent
{
    public MetadataComponent()
        : base("Create Metadata", "Meta",
            "Create metadata from field names (keys) and corresponding values.",
            PrisarixDefault.Category, PrisarixDefault.SubCateogryMetadata)
    { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        // The display function shows the exact key "amenity " (with its trailing space) as
        // Activity and converts any other key from camel case to word case.
        pManager.AddParameter(new GH_DropdownParam(new List<string>() { "key1", "key2" },
            "Keys", "Keys", "Field names (keys) in the metadata.", this,
            null, null, null, false, null,
            s => s == "amenity " ? "Activity" : s.CamelCaseToWordCase(),
            true, false, GH_ParamAccess.list, true, false, false));
        pManager.AddGenericParameter("Values", "Values",
            "Values corresponding to keys in the metadata.",
            GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.RegisterParam(new MetadataParam());
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        var keys = new List<string>();
        var values = new List<dynamic>();

        if (!DA.GetDataList(0, keys)) return;
        if (!DA.GetDataList(1, values)) return;

        // Mismatched counts produce a warning and no output rather than a partial dictionary.
        if (keys.Count != values.Count) {
            Warning("Inconsistent lists of keys and values");
            return;
        }

        var meta = new ArchivableDictionary();
        for(int i = 0; i < keys.Count; i++) {
            var item = values[i];
            var type = item.GetType();

            // The check compares the runtime type name as text; for example, keys ["a","b"] with
            // values [3, nested metadata] give a = "3" and b = the nested dictionary.
            if (type.Name == "GH_Metadata") {
                //ArchivableDictionary is not cast to GH_Metadata, so extract by calling Value on GH_Metadata
                meta.Set(keys[i], ((GH_Metadata)item).Value);
            } else
                meta.Set(keys[i], item.ToString());
        }

        DA.SetData(0, new Metadata(meta));
    }

    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_MetadataComponent;

    public override Guid ComponentGuid => new Guid("77d0b6a0-0879-4b6a-b736-fac593f036be");
}
