/*
 * A Grasshopper parameter that stores GH_MetaPoint items, previews their point locations in the
 * Rhino viewport, bakes them as Rhino points and lets the user pick points from the document. The
 * preview list is shared state: ClearData sets it to null, and the next DrawViewportWires rebuilds
 * it from the current data tree before drawing. Baking reads the volatile data directly, so it
 * does not depend on the preview list.
 */
using System;
using System.Collections.Generic;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Prisarix.Core.Data;
using Prisarix.Core;
using Grasshopper.Kernel.Parameters;
using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Defines the <see cref="MetaPointParam" />.
    /// </summary>
    public class MetaPointParam : GH_PersistentGeometryParam<GH_MetaPoint>, 
        IGH_BakeAwareObject, IGH_PreviewObject
    {
        private string previewMeshString;

        private bool hidden;

        private Rhino.Collections.Point3dList previewPoints;

        public MetaPointParam()
          : base(new GH_InstanceDescription("MetaPoint", "MetaPoint", "MetaPoint", PrisarixDefalut.Category, PrisarixDefalut.SubCategoryParams))
        {
            this.previewMeshString = null;

            // Hidden starts false and is read and written only through the Hidden property.
            this.hidden = false;
        }

        protected override Bitmap Icon => Util.Img16.MetaPoint;

        /// <summary>
        /// Collects the location of every item in every branch into a new list, skipping null
        /// branches, null items and points whose IsValid is false.
        /// </summary>
        private void UpdatePreviewPoints()
        {
            var num = this.m_data.DataCount;
            // With no data the preview list is left as ClearData reset it.
            if(num == 0)
            {
                return;
            }

            // The capacity is the total item count, which is an upper bound on how many points are
            // added; TrimExcess below drops the room left by skipped items.
            previewPoints = new Rhino.Collections.Point3dList(num);

            foreach (List<GH_MetaPoint> values in this.m_data.Branches)
            {
                if (values != null)
                {
                    var count = values.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        if ((object)values[index] != null )
                        {
                            var point = values[index].Value.Point.Location;
                            if (point.IsValid)
                                previewPoints.Add(point);
                        }
                    }
                }
            }

            previewPoints.TrimExcess();
        }

        /// <summary>
        /// Setting the list to null marks the preview for rebuilding on the next draw.
        /// </summary>
        public override void ClearData() { base.ClearData(); previewPoints = null; }

        /// <summary>
        /// Builds the preview points lazily on the first draw after ClearData.
        /// </summary>
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (this.previewPoints == null)
            {
                this.UpdatePreviewPoints();
            }

            // The list is still null when the data tree is empty, and empty when every point was
            // null or invalid; in both cases nothing is drawn.
            if (this.previewPoints == null || this.previewPoints.Count == 0)
            {
                return;
            }

            PointStyle ptStyle = global::Grasshopper.CentralSettings.PreviewPointStyle;

            // The colour follows the selection state of the top-level object, so a parameter
            // attached to a component is highlighted when its owner is selected.
            if (this.Attributes.GetTopLevel.Selected)
            {
                // Points use the global Grasshopper preview style at size 5.
                args.Display.DrawPoints(previewPoints, ptStyle, 5, args.WireColour_Selected);
            }
            else
            {
                args.Display.DrawPoints(previewPoints, ptStyle, 5, args.WireColour);
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsPreviewCapable.
        /// </summary>
        public bool IsPreviewCapable => true;

        /// <summary>
        /// Gets a value indicating whether IsBakeCapable.
        /// </summary>
        public bool IsBakeCapable => true;

        /// <summary>
        /// Supplies a blank GH_MetaPoint whenever the base class needs a new item instance.
        /// </summary>
        protected override GH_MetaPoint InstantiateT()
        {
            return new GH_MetaPoint();
        }


        public override Guid ComponentGuid => new Guid("179dd72b-c8b4-4005-909d-8f53b2bf65e1");

        /// <summary>
        /// Gets or sets a value indicating whether Hidden.
        /// </summary>
        public bool Hidden
        {
            get { return hidden; }
            set { hidden = value; }
        }

        /// <summary>
        /// Gets the ClippingBox.
        /// </summary>
        public Rhino.Geometry.BoundingBox ClippingBox => base.Preview_ComputeClippingBox();

        /// <summary>
        /// The BakeGeometry.
        /// </summary>
        /// <param name="doc">The doc<see cref="Rhino.RhinoDoc"/>.</param>
        /// <param name="obj_ids">The obj_ids<see cref="List{Guid}"/>.</param>
        public void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            // Adds each point without attributes and returns its id in obj_ids.
            foreach (IGH_Goo geoGoo in base.VolatileData.AllData(true))
            {
                // Each volatile item is cast to GH_MetaPoint, and its Rhino Point is added with
                // the document's default attributes.
                Rhino.Geometry.Point point = ((GH_MetaPoint)geoGoo).Value.Point;
                obj_ids.Add(doc.Objects.Add(point));
            }
        }

        /// <summary>
        /// The BakeGeometry.
        /// </summary>
        /// <param name="doc">The doc<see cref="Rhino.RhinoDoc"/>.</param>
        /// <param name="att">The att<see cref="Rhino.DocObjects.ObjectAttributes"/>.</param>
        /// <param name="obj_ids">The obj_ids<see cref="List{Guid}"/>.</param>
        public void BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids)
        {
            foreach (IGH_Goo geoGoo in base.VolatileData.AllData(true))
            {
                var point = ((GH_MetaPoint)geoGoo).Value.Point;
                // Same as the overload above, except that the given attributes are applied to
                // every added point.
                obj_ids.Add(doc.Objects.Add(point, att));
            }
        }

        /// <summary>
        /// Returns cancel when nothing was picked or when GetMultipleObjects reports anything other
        /// than Success; otherwise each picked object's point is wrapped in a new GH_MetaPoint.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_MetaPoint> values)
        {
            Rhino.DocObjects.ObjRef[] value;
            // Only points can be picked.
            Rhino.Commands.Result res = Rhino.Input.RhinoGet.GetMultipleObjects(string.Empty, true, Rhino.DocObjects.ObjectType.Point, out value);
            if (value == null || value.Length == 0)
            {
                return GH_GetterResult.cancel;
            }

            values = new List<GH_MetaPoint>();
            for (int i = 0; i < value.Length; i++)
            {
                values.Add(new GH_MetaPoint(value[i].Point()));
            }

            if (res != Rhino.Commands.Result.Success)
            {
                return GH_GetterResult.cancel;

            }

            return GH_GetterResult.success;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_MetaPoint value)
        {
            Rhino.DocObjects.ObjRef value2;
            Rhino.Commands.Result res = Rhino.Input.RhinoGet.GetOneObject(string.Empty, true, Rhino.DocObjects.ObjectType.Point, out value2);
            // A null object reference means nothing was picked, so no value is built.
            if(value2 == null)
            {
                return GH_GetterResult.cancel;
            }

            value = new GH_MetaPoint(value2.Point());
            if (res != Rhino.Commands.Result.Success)
            {
                return GH_GetterResult.cancel;

            }

            return GH_GetterResult.success;
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }

        /// <summary>
        /// Left empty, so points have only the wire preview drawn by DrawViewportWires.
        /// </summary>
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {

        }
    }
}
