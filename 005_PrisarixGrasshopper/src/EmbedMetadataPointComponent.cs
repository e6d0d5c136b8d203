/*
 * Wraps a point as Rhino Point geometry that carries a clone of the given metadata under
 * METADATA_GH, and outputs it as a GH_MetaPoint.
 */
using Grasshopper.Kernel;
using System;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    public class EmbedMetadataPointComponent : GH_BeautifulComponent
    {
        public EmbedMetadataPointComponent() : base(
            "Embed Metadata into Point",
            "MetaPoint",
            "Embed metadata into point",
            PrisarixDefault.Category,
            PrisarixDefault.SubCateogryMetadata)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "Pt", "Point to embed metadata into", GH_ParamAccess.item);
            pManager.AddParameter(new MetadataParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new PrisarixPointParam());
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            Point3d pt = Point3d.Unset;
            Metadata meta = null;

            // Both inputs are required; if either is missing the solve ends with no output.
            if (!DA.GetData(0, ref pt))
                return;

            if (!DA.GetData(1, ref meta))
                return;

            Point upt = new Point(pt);
            upt.UserDictionary.Clear();
            // The metadata is stored through Clone rather than as the input object.
            upt.UserDictionary.Set(Prisarix.Core.Data.Key.METADATA_GH, meta.Clone());

            DA.SetData(0, new GH_MetaPoint(upt));
        }

        #region Override methods

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_EmbedMetadataPointComponent;
        public override Guid ComponentGuid => new Guid("2695e7c6-e1e0-4e90-a4b9-6d4eff8b689a");
        #endregion
    }
}
