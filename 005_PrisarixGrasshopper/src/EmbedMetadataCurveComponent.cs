/*
 * Attaches metadata to a curve and lets the curve be baked with that metadata as object user
 * strings. Solve stores a new Metadata built from the input in the curve's user dictionary under
 * METADATA_GH and outputs the curve. BakeGeometry later reads that entry back from every output
 * curve. The two fields hold the last curve and metadata and are cleared at each solve and in
 * ClearData.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;

namespace Prisarix.Grasshopper
{
    public class EmbedMetadataCurveComponent : GH_BeautifulComponent
    {
        #region Fields
        /// <summary>
        /// The last solved curve and metadata.
        /// </summary>
        Curve curve = null;
        Metadata metadata = null;
        #endregion

        #region Constructor
        public EmbedMetadataCurveComponent() : base(
          "Embed Metadata into Curve",
          "MetaCurve",
          "Embed Metadata into curve",
          PrisarixDefault.Category,
          PrisarixDefault.SubCateogryMetadata)
        { }
        #endregion

        #region Override methods

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Crv", "Curve to embed metadata to", GH_ParamAccess.item);
            pManager.AddParameter(new MetadataParam());
            // Metadata is optional; without it the curve gets an empty Metadata.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Curve with metadata", "MetaCrv", "Curve with metadata embedded", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            curve = null;
            metadata = null;

            if (!DA.GetData(0, ref curve))
                return;

            if (!DA.GetData(1, ref metadata))
                metadata = new Metadata();

            // Clearing first leaves METADATA_GH as the only user dictionary entry on the output
            // curve.
            curve.UserDictionary.Clear();
            // A new Metadata built from the input is stored, rather than the input object itself.
            curve.UserDictionary.Set(Core.Data.Key.METADATA_GH, new Metadata(metadata));

            DA.SetData(0, curve);
        }

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            Rhino.DocObjects.ObjectAttributes att = new Rhino.DocObjects.ObjectAttributes();
            // This overload bakes with default object attributes.
            BakeGeometry(doc, att, obj_ids);
        }

        public override void BakeGeometry(RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids)
        {
            // Every solved curve is baked with its own metadata; every value is flattened to a
            // string because object user strings hold text only.
            foreach (GH_Curve item in Params.Output[0].VolatileData.AllData(true))
            {
                // Attributes are duplicated for each curve so one curve's user strings do not
                // carry over to the next.
                var curveAtt = att.Duplicate();
                foreach (var entry in (Metadata)item.Value.UserDictionary[Core.Data.Key.METADATA_GH])
                {
                    curveAtt.SetUserString(entry.Key, entry.Value.ToString());
                }

                Guid id = doc.Objects.AddCurve(item.Value, curveAtt);
                obj_ids.Add(id);
            }
        }

        public override void ClearData()
        {
            base.ClearData();
            curve = null;
            metadata = null;
        }

        #endregion

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_EmbedMetadataCurveComponent;
        public override Guid ComponentGuid => new Guid("d95148ba-e2a3-4a6e-8d9c-ac39fd506952");
    }
}
