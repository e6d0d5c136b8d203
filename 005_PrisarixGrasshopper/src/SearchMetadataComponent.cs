/*
 * Collects the keys that occur in any of a list of metadata items and outputs each key once.
 * Values are not gathered; only the key sets are merged.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core;

namespace Prisarix.Grasshopper;

public class SearchMetadataComponent : GH_BeautifulComponent
{
    public SearchMetadataComponent()
        : base("Search Metadata", "Search Metadata",
            "Find unique keys and values in the Metadata",
            PrisarixDefault.Category, PrisarixDefault.SubCateogryMetadata)
    {
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        MetadataDescription inputparams = new MetadataDescription();
        pManager.AddParameter(new MetadataParam(), inputparams.TypeName, inputparams.TypeNickname, inputparams.TypeDescription, GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter("Unique Keys", "Unique Keys", "Unique Keys", GH_ParamAccess.list);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        List<Metadata> metadatas = new List<Metadata>();
        // With no metadata list the solve ends and the output stays empty.
        if (!DA.GetDataList(0, metadatas))
            return;
        // Keys are flattened across all items and duplicates removed, so two items that both hold
        // "height" yield a single "height".
        var keys =  metadatas.SelectMany(x => x.Keys).Distinct();

        DA.SetDataList(0, keys);

    }
    protected override Bitmap Icon => Resources.prisarix2_icon_SearchMetaComponent;
    public override Guid ComponentGuid => new Guid("8669F555-AB6C-4DA5-8FF1-B1DBDE36FD62");

}
