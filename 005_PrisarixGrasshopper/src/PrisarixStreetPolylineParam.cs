/*
 * Wraps street polylines tagged with a street level so they can move through Grasshopper, be drawn
 * by level, be baked to Rhino and be picked from Rhino curves. GH_PrisarixStreetPolyline gives a
 * PrisarixStreetPolyline copying, transforming, JSON persistence and casting, storing the level as
 * an integer next to the curve. PrisarixStreetPolylineParam caches the wrapped values for viewport
 * drawing, rebuilding the cache lazily after its data is cleared. Metadata travels both ways:
 * picking copies a Rhino object's user strings into the curve's user dictionary under METADATA_GH,
 * and baking writes that entry back as user strings on the new object.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prisarix.Core.Data;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Goo wrapper for a street curve and its level; geometric operations act on the curve and
    /// carry the level over unchanged.
    /// </summary>
    public class GH_PrisarixStreetPolyline : GH_GeometricGoo<PrisarixStreetPolyline>, IGH_PreviewData
    {
        /// <summary>
        /// Serves as the persistence key for the curve JSON and also as the type name and
        /// description.
        /// </summary>
        private const string key = "PrisarixStreetPolyline";
        /// <summary>
        /// Key under which the street level is stored as its integer value.
        /// </summary>
        private const string levelKey = "streetLevel";
        public GH_PrisarixStreetPolyline() { }

        public GH_PrisarixStreetPolyline(PrisarixStreetPolyline prisarixPl) { this.Value = prisarixPl; }

        public GH_PrisarixStreetPolyline(PolylineCurve plc, Key.PrisarixStreetLevel level)
        {
            this.Value = new PrisarixStreetPolyline(plc, level);
        }

        //GH Methods
        public override BoundingBox Boundingbox => this.Value.Curve.GetBoundingBox(true);

        public override string TypeName => key;

        public override string TypeDescription => key;

        public BoundingBox ClippingBox => this.Value.Curve.GetBoundingBox(true);

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Item-level preview draws only the curve in the colour Grasshopper supplies, not the
            // level colour used by the parameter.
            args.Pipeline.DrawCurve(this.Value.Curve, args.Color);
        }

        /// <summary>
        /// The level is copied by value alongside a duplicated curve, so the copy is independent of
        /// this item's geometry.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_PrisarixStreetPolyline(this.Value.Curve.DuplicateCurve() as PolylineCurve, this.Value.StreetLevel);

        public override BoundingBox GetBoundingBox(Transform xform) => this.Value.Curve.GetBoundingBox(xform);

        /// <summary>
        /// Morphs a copy of the curve and keeps the original street level.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var cNew = this.Value.Curve.DuplicateCurve();
            xmorph.Morph(cNew);
            return new GH_PrisarixStreetPolyline(new PrisarixStreetPolyline(cNew as PolylineCurve, this.Value.StreetLevel));
        }

        public override string ToString() => "PrisarixStreetPolyline";

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var cNew = this.Value.Curve.DuplicateCurve();
            cNew.Transform(xform);
            return new GH_PrisarixStreetPolyline(new PrisarixStreetPolyline(cNew as PolylineCurve, this.Value.StreetLevel));
        }

        /// <summary>
        /// Rebuilds the item from the curve JSON and the integer level stored by Write.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Both keys must be present; otherwise Value is left unchanged and success is still
            // returned.
            if (reader.ItemExists(key) && reader.ItemExists(levelKey))
            {
                string js = reader.GetString(key);
                int typeInt = reader.GetInt32(levelKey);
                // The stored integer is cast straight back to the level enum, so a number with no
                // named level still loads and draws in the default light grey.
                this.Value = new PrisarixStreetPolyline((PolylineCurve)Rhino.Runtime.CommonObject.FromJSON(js), (Key.PrisarixStreetLevel)typeInt);

            }
            return true;
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            if (this.Value != null)
            {
                writer.SetString(key, this.Value.Curve.ToJSON(new Rhino.FileIO.SerializationOptions()));
                // Levels are stored as their integer values, so the enum's numbering decides how
                // saved files read back.
                writer.SetInt32(levelKey, (int)this.Value.StreetLevel);
            }
            return true;
        }

        /// <summary>
        /// Offers the curve as PolylineCurve, Curve, Polyline or GH_Curve; any other target type
        /// returns false.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            if (typeof(T) == typeof(Rhino.Geometry.PolylineCurve))
            {
                target = (T)(object)this.Value.Curve;
                return true;
            }
            else if (typeof(T) == typeof(Rhino.Geometry.Curve))
            {
                target = (T)(object)this.Value.Curve;
                return true;
            }
            else if (typeof(T) == typeof(Rhino.Geometry.Polyline))
            {
                // TryGetPolyline fills the Polyline result, and its success flag is not checked.
                Rhino.Geometry.Polyline pl;
                this.Value.Curve.TryGetPolyline(out pl);
                target = (T)(object)pl;
                return true;
            }
            else if (typeof(T) == typeof(GH_Curve))
            {
                target = (T)(object)new GH_Curve(this.Value.Curve);
                return true;
            }
            return false;
        }

    }


    /// <summary>
    /// Grasshopper parameter that holds street items, draws them by level and bakes or picks them
    /// in Rhino.
    /// </summary>
    public class PrisarixStreetPolylineParam : GH_PersistentGeometryParam<GH_PrisarixStreetPolyline>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        private string m_expression;
        private bool m_hidden;

        /// <summary>
        /// Unwrapped values cached for drawing; null means the cache is rebuilt on the next draw.
        /// </summary>
        private List<PrisarixStreetPolyline> m_draw_list;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_PrisarixStrPolylineParam;

        public PrisarixStreetPolylineParam() : base(new GH_InstanceDescription("PrisarixStreetPolyline", "PrisarixStreetPolyline", "PrisarixStreetPolyline", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
        {
            this.m_expression = null;
            this.m_hidden = false;
        }

        public override void ClearData()
        {
            base.ClearData();
            // Clearing the cache with the data forces the next draw to read the new data.
            this.m_draw_list = null;
        }

        /// <summary>
        /// Collects every non-null item from every non-null branch, in branch order, into
        /// m_draw_list.
        /// </summary>
        private void BuildDrawList()
        {
            int count = this.m_data.DataCount;
            // No data leaves the cache null, so later draws keep trying to build it.
            if (count == 0) return;
            m_draw_list = new List<PrisarixStreetPolyline>(count);
            //we know m_data is not empty because of the precheck
            foreach (var subList in this.m_data.Branches)
            {
                if (subList != null)
                {
                    // Walks each branch from index 0 up to the last one, keeping item order.
                    for (int i = subList.Count - 1, j = 0; j <= i; j++)
                    {
                        if (subList[j] != null)
                        {
                            var value = subList[j].Value;
                            m_draw_list.Add(value);
                        }
                    }
                }
            }
            m_draw_list.TrimExcess();
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Built on first use after ClearData, since drawing is where the cache is needed.
            if (m_draw_list == null) BuildDrawList();

            if (m_draw_list == null || m_draw_list.Count == 0) return;

            // When selected, every curve uses the selection colour, but line weight still follows
            // the street level.
            if (base.Attributes.GetTopLevel.Selected)
            {
                // Example: a Primary street drawn while selected uses the selection colour at 2
                // pixels, a Local street at 1 pixel.
                foreach (var plc in m_draw_list) args.Display.DrawCurve(plc.Curve, args.WireColour_Selected, plc.GetStreetLevelLineWeightPixel());
            }
            else
            {
                foreach (var plc in m_draw_list) args.Display.DrawCurve(plc.Curve, plc.GetStreetLevelColor(), plc.GetStreetLevelLineWeightPixel());
            }
        }

        /// <summary>
        /// Streets have no mesh to draw, so the mesh pass is empty.
        /// </summary>
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }

        public bool IsPreviewCapable => true;

        public bool IsBakeCapable => true;

        protected override GH_PrisarixStreetPolyline InstantiateT() => new GH_PrisarixStreetPolyline();

        public override Guid ComponentGuid => new Guid("79b800ee-6d25-43df-99dd-1a2ae5a992cd");

        public bool Hidden
        {
            set
            {
                this.m_hidden = value;
            }

            get => this.m_hidden;
        }

        public Rhino.Geometry.BoundingBox ClippingBox => this.Preview_ComputeClippingBox();

        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            var att = new ObjectAttributes();
            this.BakeGeometry(doc, att, obj_ids);
        }

        /// <summary>
        /// The incoming attributes are not used; each curve gets level colour, plot weight, the
        /// street display order and the named layer.
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            var intLineLayer = new Rhino.DocObjects.Layer();
            intLineLayer.Name = "PrisarixStreetPolyline";
            // Adds the layer only if none with this name exists, so repeated bakes share it.
            if (doc.Layers.All(x => x.Name != intLineLayer.Name)) doc.Layers.Add(intLineLayer);
            // Reads the layer back from the document by name to get its Index for the baked
            // objects.
            intLineLayer = doc.Layers.First(x => x.Name == "PrisarixStreetPolyline");

            foreach (GH_PrisarixStreetPolyline v in this.VolatileData.AllData(true))
            {
                var plc = v.Value;
                var att2 = new ObjectAttributes()
                {
                    PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
                    ObjectColor = plc.GetStreetLevelColor(),
                    PlotColor = plc.GetStreetLevelColor(),
                    PlotWeight = plc.GetStreetLevelLineWeightPixel(),
                    ColorSource = ObjectColorSource.ColorFromObject,
                    LayerIndex = intLineLayer.Index,
                    PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject,
                    DisplayOrder = Key.GH_DISPLAY_ORDER_STREET
                };

                // Copies the metadata entry stored under METADATA_GH, the same entry the prompts
                // below fill in, onto the baked curve as user strings.
                var metaDict = plc.Curve.UserDictionary[Core.Data.Key.METADATA_GH] as Rhino.Collections.ArchivableDictionary;
                foreach (var data in metaDict) att2.SetUserString(data.Key, data.Value.ToString());

                // One object id is added per street curve.
                obj_ids.Add(doc.Objects.AddCurve(plc.Curve, att2));
            }
        }

        /// <summary>
        /// Lets the user pick several Rhino curves and turns each one that is a polyline into a
        /// street item.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixStreetPolyline> values)
        {
            ObjRef[] objRefArray;
            // The pick result is kept and checked only at the end, after the picked objects are
            // processed.
            Result curvesResult = RhinoGet.GetMultipleObjects(string.Empty, true, ObjectType.Curve, out objRefArray);
            // No objects picked means cancel, and values is left untouched.
            if (objRefArray == null || objRefArray.Length == 0) return GH_GetterResult.cancel;
            values = new List<GH_PrisarixStreetPolyline>();
            foreach (var obj in objRefArray)
            {
                // Curves that are not polylines are skipped, so values may end up with fewer items
                // than were picked, or none.
                bool isPolyline = obj.Curve().TryGetPolyline(out Polyline pl);
                if (!isPolyline) continue;
                var plc = new PolylineCurve(pl);
                // New items get the level whose integer value is 0.
                var geo = new GH_PrisarixStreetPolyline(plc, 0); ;
                //also bake data from curves
                var att = obj.Object().Attributes;
                // Every user string on the picked Rhino object is gathered into a Metadata entry
                // for the new curve.
                var metaDataKeys = att.GetUserStrings().AllKeys;
                var metaData = new Metadata();
                foreach (var key in metaDataKeys) metaData[key] = att.GetUserString(key);
                // The new curve's user dictionary is emptied so only the copied metadata entry
                // remains on it.
                geo.Value.Curve.UserDictionary.Clear();
                // A clone is stored under METADATA_GH, the key BakeGeometry later reads to restore
                // these user strings.
                geo.Value.Curve.UserDictionary.Set(Core.Data.Key.METADATA_GH, metaData.Clone());

                values.Add(geo);
            }
            // Even when items were built, a pick result other than Success reports cancel.
            return (curvesResult == Result.Success) ? GH_GetterResult.success : GH_GetterResult.cancel;
        }

        //also bake data from curves
        protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixStreetPolyline value)
        {
            // Single-pick version of the plural prompt, with the same polyline check, level and
            // metadata copy.
            ObjRef objRef;
            Result curveResult = RhinoGet.GetOneObject(string.Empty, true, ObjectType.Curve, out objRef);
            // No object or no curve on the picked object cancels before anything is built.
            if (objRef == null || objRef.Curve() == null) return GH_GetterResult.cancel;
            bool isPolyline = objRef.Curve().TryGetPolyline(out Polyline pl);
            // A picked curve that is not a polyline cancels instead of being skipped.
            if (!isPolyline) return GH_GetterResult.cancel;

            var plc = new PolylineCurve(pl);
            // As in the plural prompt, the item starts with the level whose integer value is 0.
            value = new GH_PrisarixStreetPolyline(plc, 0); ;

            //also bake data from curves
            var att = objRef.Object().Attributes;
            var metaDataKeys = att.GetUserStrings().AllKeys;
            var metaData = new Metadata();
            foreach (var key in metaDataKeys) metaData[key] = att.GetUserString(key);
            value.Value.Curve.UserDictionary.Clear();
            value.Value.Curve.UserDictionary.Set(Core.Data.Key.METADATA_GH, metaData.Clone());

            // value has already been replaced at this point, but success is reported only when the
            // pick result was Success.
            return (curveResult == Result.Success) ? GH_GetterResult.success : GH_GetterResult.cancel;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }
    }
}
