/*
 * Combines a list of metadata items into one by copying every key and value into a fresh Metadata
 * in list order.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;

namespace Prisarix.Grasshopper
{
    public class MergeMetadataComponent : GH_BeautifulComponent
    {
        public MergeMetadataComponent() : base(
            "Merge Metadata",
            "Merge Metadata",
            "Merge a list of Metadata into a single metadata",
            PrisarixDefault.Category,
            PrisarixDefault.SubCateogryMetadata)
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MetadataParam(), "List of Metadata", "List of Metadata", "List of Metadata", GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MetadataParam());
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            List<Metadata> meta = new List<Metadata>();
            DA.GetDataList(0, meta);

            Metadata newMeta = new Metadata();
            // A key found in several items ends up with the value from the last one, so merging
            // {a:1, b:2} and {b:3} gives {a:1, b:3}. An empty list outputs an empty Metadata.
            for (int i = 0; i < meta.Count; i++)
            {
                foreach (var item in meta[i])
                {
                    newMeta[item.Key] = item.Value;
                }
            }

            DA.SetData(0, newMeta);
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_MergeMetadataComponent2;

        public override Guid ComponentGuid => new Guid("00b0fe8d-d373-4750-854c-ed7687210a94");
    }
}
