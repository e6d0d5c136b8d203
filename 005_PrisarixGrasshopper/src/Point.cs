/*
 * Carries Rhino points through Grasshopper together with metadata read from the user strings of
 * picked Rhino objects. Picking stores those strings in the point's user dictionary under
 * METADATA_GH and keeps the object reference. LoadGeometry later refreshes the location from that
 * reference, and baking writes the dictionary entries back as user strings on new Rhino points.
 * Points are saved as JSON, previewed both per item and from a cached list on the parameter, and
 * cast out to Point3d or GH_Point.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Keeps the Rhino Point object, not just its location, so its user dictionary can carry
    /// metadata.
    /// </summary>
    public class MetaPoint
    {
        public Point Point {get;set;}

        public MetaPoint(Point point)
        {
            Point = point;
        }
    }

    public partial class GH_MetaPoint : GH_GeometricGoo<MetaPoint>, IGH_PreviewData
    {
        private const string key = "metaPoint";
        /// <summary>
        /// Set only by the parameter's pick prompts; when present, LoadGeometry copies the
        /// referenced object's current location into Value.Point.
        /// </summary>
        internal Rhino.DocObjects.ObjRef m_objref = null;

        public GH_MetaPoint() { }

        public GH_MetaPoint(MetaPoint MetaPt)
        {
            this.Value = MetaPt;
        }
      
        public GH_MetaPoint(Rhino.Geometry.Point pt)
        {
            this.Value = new MetaPoint(pt);
        }

        public override BoundingBox Boundingbox => new BoundingBox(new List<Point3d> { Value.Point.Location });

        public override string TypeName => "Prisarix Point";

        public override string TypeDescription => "Prisarix Point";

        #region Capsulator Code

        public BoundingBox ClippingBox => new BoundingBox(new List<Point3d> { Value.Point.Location });
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            var pointstyle  = CentralSettings.PreviewPointStyle;
            // Style and radius come from CentralSettings; the colour is the one Grasshopper
            // supplies for this item's state.
            args.Pipeline.DrawPoint(Value.Point.Location, pointstyle, CentralSettings.PreviewPointRadius, args.Color);
        }

        #endregion

        /// <summary>
        ///  Duplication !!!1!!!1111111
        /// </summary>
        /// <returns></returns>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // The Point geometry is duplicated, so the copy can change without touching this one;
            // m_objref is not passed on, so the copy is never refreshed from Rhino.
            return new GH_MetaPoint(Value.Point.Duplicate() as Point);
        }

        public override string ToString()
        {
            return "Prisarix Meta Point";
        }

        public override bool Read(GH_IReader reader)
        {
            // With the key absent, Value is left as it is and the read still succeeds; JSON that
            // is not a Point gives a MetaPoint whose Point is null.
            if (reader.ItemExists(key))
            {
           
                string s = reader.GetString(key);
                Value = new MetaPoint(Rhino.Runtime.CommonObject.FromJSON(s) as Point);
            }
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            // A null Value writes nothing, so a later Read leaves that goo's Value unset.
            if (Value != null)
            {
                writer.SetString(key, Value.Point.ToJSON(new Rhino.FileIO.SerializationOptions()));
            }
            return true;
        }

        /// <summary>
        /// Only exact Point3d and GH_Point targets succeed; both carry the location alone, so the
        /// metadata is dropped.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            if (typeof (T) == typeof (Point3d))
            {
                target = (T)(object)Value.Point.Location;
                return true;
            }

            if (typeof(T) == typeof(GH_Point))
            {
                target = (T)(object)new GH_Point(Value.Point.Location);
                return true;
            }


            return false;
        }

        public override bool LoadGeometry()
        {
            bool flag = base.LoadGeometry();
            if (m_objref != null)
            {
                var pt = m_objref.Point();
                // Only the location is updated, in place, so the user dictionary set when picking
                // is kept; if Point() returns null, the old location stays.
                if(pt != null) Value.Point.Location = pt.Location;
            }
            return flag;
        }




    }

    public class PrisarixPointParam : GH_PersistentGeometryParam<GH_MetaPoint>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        string m_expression;

        private bool m_hidden;

        /// <summary>
        /// Cached preview locations, built on first draw and dropped by ClearData so that new data
        /// is collected again.
        /// </summary>
        private Point3dList m_draw_list;

        #region Costanza

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_MetaPtParam;

        public PrisarixPointParam() : base(new GH_InstanceDescription("Prisarix Pt", "Prisarix Pt", "Prisarix Pt",
                                                      PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
        {
            m_expression = null;
            m_hidden = false;
        }

        public override void ClearData()
        {
            base.ClearData();
            m_draw_list = null;
        }

        private void BuildDrawList()
        {
            // With no data the list stays null, and the build is tried again on the next draw.
            int count = m_data.DataCount;
            if (count == 0)
                return;
            m_draw_list = new Point3dList(count);

            foreach (var list in m_data.Branches)
                if (list != null)
                {
                    // Walks j from 0 to Count - 1: for a branch of 3 items, i is 2 and j takes 0,
                    // 1 and 2. Null items and invalid locations are skipped.
                    for (int i = list.Count - 1, j = 0; j <= i; j++)
                    {
                        if (list[j] != null)
                        {
                            Point3d p = list[j].Value.Point.Location;
                            if (p.IsValid)
                                m_draw_list.Add(p);
                        }
                    }
                }
            m_draw_list.TrimExcess();
        }


        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (m_draw_list == null)
                BuildDrawList();

            if (m_draw_list == null || m_draw_list.Count == 0)
                return;

            Rhino.Display.PointStyle defaultpointstyle = CentralSettings.PreviewPointStyle;
            // Points are drawn at a fixed size of 5, in the selected wire colour while the
            // parameter's top-level attributes are selected.
            if (Attributes.GetTopLevel.Selected)
                args.Display.DrawPoints(m_draw_list, defaultpointstyle, 5, args.WireColour_Selected);
            else
                args.Display.DrawPoints(m_draw_list, defaultpointstyle, 5, args.WireColour);
        }


        public bool IsPreviewCapable => true;
        public bool IsBakeCapable => true;

        #endregion

        protected override GH_MetaPoint InstantiateT() => new GH_MetaPoint();

        #region Boilerplate

        /// <summary>
        /// Grasshopper identifies this parameter type by this Guid in saved definitions, so it must
        /// not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("cbdd7ddb-36d8-416b-8016-cefda6389fcc");

        public bool Hidden { get { return m_hidden; } set { m_hidden = value; } }

        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        #endregion

        #region Bake

        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            var atts = new ObjectAttributes();
            BakeGeometry(doc, atts, obj_ids);
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // AllData(true) skips null items; every remaining item is cast to GH_MetaPoint.
            foreach (IGH_Goo goo in VolatileData.AllData(true))
            {
                // A fresh copy for each point keeps one point's user strings from reaching the
                // next.
                var attributes = att.Duplicate();
                var MetaPt = (GH_MetaPoint)goo;
                var point = MetaPt.Value.Point;
                // A point with no METADATA_GH entry, as with points that came from casts and were
                // not picked, is baked without user strings.
                var dic = (ArchivableDictionary)point.UserDictionary[Prisarix.Core.Data.Key.METADATA_GH];
                if (dic != null)
                foreach (var item in dic)
                {
                    // Each metadata value is written as its ToString text under the same key.
                    attributes.SetUserString(item.Key, item.Value.ToString());
                }
                obj_ids.Add(doc.Objects.Add(point, attributes));
            }
        }

        #endregion

        #region Custom UI

        protected override GH_GetterResult Prompt_Plural(ref List<GH_MetaPoint> values)
        {
            ObjRef[] rhobjects;
            var rc = RhinoGet.GetMultipleObjects("", true, ObjectType.Point, out rhobjects);

            // No picked objects means cancel, and values is left untouched.
            if (rhobjects == null || rhobjects.Length == 0) return GH_GetterResult.cancel;
            values = new List<GH_MetaPoint>();
            foreach (var obj in rhobjects)
            {
                var MetaPt = new GH_MetaPoint( obj.Point());
                MetaPt.m_objref = obj;

                var att = obj.Object().Attributes;
                // Every user string on the object's attributes becomes a metadata entry with the
                // same key.
                string[] names = att.GetUserStrings().AllKeys;
                var metadata = new Metadata();
                foreach (var name in names)
                {
                    metadata[name] = att.GetUserString(name);
                }

                // The dictionary is cleared first so only METADATA_GH remains, which is the entry
                // BakeGeometry reads back.
                MetaPt.Value.Point.UserDictionary.Clear();
                MetaPt.Value.Point.UserDictionary.Set(Core.Data.Key.METADATA_GH, metadata.Clone());

                values.Add(MetaPt);
            }

            // values has already been filled, but any result other than Success still reports
            // cancel.
            return rc == Rhino.Commands.Result.Success ? GH_GetterResult.success : GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_MetaPoint value)
        {
            ObjRef rhobject;
            var rc = RhinoGet.GetOneObject("", true, ObjectType.Point, out rhobject);
            // A null reference cancels; otherwise the same conversion as in the plural prompt runs
            // for one object.
            if (rhobject == null) return GH_GetterResult.cancel;
            value = new GH_MetaPoint(rhobject.Point());
            value.m_objref = rhobject;
            var att = rhobject.Object().Attributes;
            string[] names = att.GetUserStrings().AllKeys;
            var metadata = new Metadata();
            foreach (var name in names)
            {
                metadata[name] = att.GetUserString(name);
            }

            value.Value.Point.UserDictionary.Clear();
            value.Value.Point.UserDictionary.Set(Core.Data.Key.METADATA_GH, metadata.Clone());

            return rc == Rhino.Commands.Result.Success ? GH_GetterResult.success : GH_GetterResult.cancel;
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }
        #endregion
    }
}
