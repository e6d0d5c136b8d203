/*
 * Splits one Metadata item into its keys and its values and sends them to two list outputs.
 */
using Grasshopper.Kernel;
using System;

namespace Prisarix.Grasshopper
{
    public class DeconstructMetadataComponent : GH_BeautifulComponent
    {
        public DeconstructMetadataComponent() : base(
            "Deconstruct Metadata",
            "DeMeta",
            "Deconstruct Metadata into keys and values",
            PrisarixDefault.Category,
            PrisarixDefault.SubCateogryMetadata)
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MetadataParam());
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Keys", "Keys", "Keys in metadata", GH_ParamAccess.list);
            pManager.Register_GenericParam("Values", "Vals", "Values in metadata", GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            Metadata meta = null;

            // With no metadata on the input the solve ends and both outputs stay empty.
            if (!DA.GetData(0, ref meta))
            {
                return;
            }

            // Keys go to output 0 and values to output 1, each in the order Metadata enumerates
            // them. Values keep their own type through the generic output.
            DA.SetDataList(0, meta.Keys);
            DA.SetDataList(1, meta.Values);
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_DeconstructMetadataComponent;
        public override Guid ComponentGuid => new("5ddf7435-fd90-4314-b0f3-80a753ed51a3");
    }
}
