/*
 * Returns the value stored under one key in a metadata item. The input takes metadata directly,
 * and its description also allows geometry with embedded metadata; the item is read as an
 * ArchivableDictionary before the lookup.
 */
using Grasshopper.Kernel;
using Rhino.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core;

namespace Prisarix.Grasshopper;

/// <summary>
/// Component to lookup fields within metadata or Rhino objects with embedded metadata
/// </summary>
public class MetadataLookupComponent : GH_BeautifulComponent
{
    public MetadataLookupComponent()
        : base("Lookup Metadata", "Lookup",
              "Find values corresponding to keys in metadata (or Rhino geometry with metadata embedded)",
              PrisarixDefault.Category, PrisarixDefault.SubCateogryMetadata)
    { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddParameter(new MetadataParam(), "Metadata / Geometry", "Meta", "Metadata to lookup. Can also be Curve/MetaPoint with metadata embedded in it."
            , GH_ParamAccess.item);

        pManager.AddParameter(new GH_DropdownParam(new List<string>() { "key1", "key2" },
            "Search Key", "Key", "Key to search in metadata", this,
            null, null, null, false, null,
            s => s == "amenity " ? "Activity" : s.CamelCaseToWordCase(),
            false, false, GH_ParamAccess.item, true, false, false));
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.Register_GenericParam("Value", "Val", "Value for given key in metadata", GH_ParamAccess.item);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        Metadata meta = null;
        var key = "";

        // Both inputs must be present; a missing item or key ends the solve with no output.
        if (!DA.GetData(0, ref meta)) return;
        if (!DA.GetData(1, ref key)) return;

        // A key that is not in the dictionary leaves the output empty, and a found value is output
        // as stored, so values written by Create Metadata come back as strings or nested
        // dictionaries.
        if (((ArchivableDictionary)meta).TryGetValue(key, out var value))
            DA.SetData(0, value);

    }

    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_MetadataLookupComponent;

    public override Guid ComponentGuid => new Guid("4ebbda08-1ffc-4b43-9188-997e7d7c3d9d");
}
