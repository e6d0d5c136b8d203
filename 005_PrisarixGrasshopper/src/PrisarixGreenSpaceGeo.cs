/*
 * Wraps a green-space polyline outline and its mesh so they can travel through Grasshopper as one
 * item, previewed in the viewport and baked into a Rhino document. PrisarixGreenSpaceGeo holds the
 * two geometries, GH_PrisarixGreenSpaceGeo adds copying, transforming, JSON persistence and
 * casting, and PrisarixGreenSpaceGeoParam collects those items for drawing and baking. The
 * parameter caches the wrapped values in a draw list that is rebuilt lazily on the next draw after
 * its data is cleared. Baking puts every item on one named layer and copies metadata stored in
 * each curve's user dictionary onto the new objects.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prisarix.Core;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{

   /// <summary>
   /// Plain holder pairing an outline curve with its surface mesh; both are stored as given, and
   /// neither is checked for null.
   /// </summary>
   public class PrisarixGreenSpaceGeo
   {

      public Rhino.Geometry.Mesh Mesh { get; set; }

      public Rhino.Geometry.PolylineCurve Curve { get; set; }

      public PrisarixGreenSpaceGeo(Rhino.Geometry.PolylineCurve plc, Rhino.Geometry.Mesh mesh)
      {
         this.Curve = plc;
         this.Mesh = mesh;
      }

      /// <summary>
      /// Every green space uses the same colour for preview and bake, whatever its geometry.
      /// </summary>
      public System.Drawing.Color GetGreenSpaceColor()
      {
         return System.Drawing.Color.Green;
      }

   }

    /// <summary>
    /// Goo wrapper letting Grasshopper copy, move, save and convert the outline and mesh pair as a
    /// single value.
    /// </summary>
    public class GH_PrisarixGreenSpaceGeo : GH_GeometricGoo<PrisarixGreenSpaceGeo>, IGH_PreviewData
   {
      /// <summary>
      /// Separate keys let the curve and mesh be written as two JSON strings and read back
      /// independently.
      /// </summary>
      private const string key = "PrisarixGreenSpaceGeo_Curve";
      private const string key2 = "PrisarixGreenSpaceGeo_Mesh";
      public GH_PrisarixGreenSpaceGeo() { }

      public GH_PrisarixGreenSpaceGeo(PrisarixGreenSpaceGeo prisarixPl) { this.Value = prisarixPl; }

        public GH_PrisarixGreenSpaceGeo(PolylineCurve plc, Mesh mesh)
        {
            this.Value = new PrisarixGreenSpaceGeo(plc, mesh);
        }

      //GH Methods
      public override BoundingBox Boundingbox => this.Value.Mesh.GetBoundingBox(true);

      public override string TypeName => "PrisarixGreenSpaceGeo";

      public override string TypeDescription => "PrisarixGreenSpaceGeo";

      /// <summary>
      /// Like Boundingbox, the clipping box comes from the mesh alone, so any part of the curve
      /// outside the mesh does not widen it.
      /// </summary>
      public BoundingBox ClippingBox => this.Value.Mesh.GetBoundingBox(true);

      public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

      public void DrawViewportWires(GH_PreviewWireArgs args)
      {
      }

      /// <summary>
      /// Both geometries are duplicated so the copy can be changed without touching this item's
      /// curve or mesh.
      /// </summary>
      public override IGH_GeometricGoo DuplicateGeometry() => new GH_PrisarixGreenSpaceGeo(this.Value.Curve.DuplicateCurve() as PolylineCurve, this.Value.Mesh.DuplicateMesh());

      public override BoundingBox GetBoundingBox(Transform xform) => this.Value.Mesh.GetBoundingBox(xform);

      /// <summary>
      /// Curve and mesh are morphed as separate copies, so the source item keeps its geometry and a
      /// new wrapper is returned.
      /// </summary>
      public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
      {
         var cNew = this.Value.Curve.DuplicateCurve();
         xmorph.Morph(cNew);
         var meshNew = this.Value.Mesh.DuplicateMesh();
         xmorph.Morph(meshNew);
         return new GH_PrisarixGreenSpaceGeo(new PrisarixGreenSpaceGeo(cNew as PolylineCurve, meshNew));
      }

      public override string ToString() => "PrisarixGreenSpaceGeo";

      /// <summary>
      /// Applies the same transform to copies of both geometries, keeping outline and mesh aligned
      /// in the result.
      /// </summary>
      public override IGH_GeometricGoo Transform(Transform xform)
      {
         var cNew = this.Value.Curve.DuplicateCurve();
         cNew.Transform(xform);
         var meshNew = this.Value.Mesh.DuplicateMesh();
         meshNew.Transform(xform);
         return new GH_PrisarixGreenSpaceGeo(new PrisarixGreenSpaceGeo(cNew as PolylineCurve, meshNew));
      }

      /// <summary>
      /// Restores the pair from the two JSON strings that Write stores.
      /// </summary>
      public override bool Read(GH_IO.Serialization.GH_IReader reader)
      {
         // If either key is absent, Value stays as it was and the method still reports success.
         if (reader.ItemExists(key) && reader.ItemExists(key2))
         {
            string jsPl = reader.GetString(key);
            var plc = (PolylineCurve)Rhino.Runtime.CommonObject.FromJSON(jsPl);
                string jsMesh = reader.GetString(key2);
                var mesh = (Mesh)Rhino.Runtime.CommonObject.FromJSON(jsMesh);
            this.Value = new PrisarixGreenSpaceGeo(plc, mesh);
         }
         return true;
      }

      /// <summary>
      /// Saves both geometries as RhinoCommon JSON with default serialization options; with no
      /// Value nothing is written and success is still returned.
      /// </summary>
      public override bool Write(GH_IO.Serialization.GH_IWriter writer)
      {
         if (this.Value != null)
         {
            writer.SetString(key, this.Value.Curve.ToJSON(new Rhino.FileIO.SerializationOptions()));
            writer.SetString(key2, this.Value.Mesh.ToJSON(new Rhino.FileIO.SerializationOptions()));
         }
         return true;
      }

      /// <summary>
      /// Offers the outline as PolylineCurve, Curve, Polyline or GH_Curve, and the mesh as GH_Mesh;
      /// any other target type gives false.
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
            // The Polyline target is produced by TryGetPolyline, and its success flag is not
            // checked.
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
         else if (typeof(T) == typeof(GH_Mesh))
         {
            target = (T)(object)new GH_Mesh(this.Value.Mesh);
            return true;
         }
         return false;
      }

   }

    /// <summary>
    /// Grasshopper parameter that holds green-space items, draws them in the viewport and bakes
    /// them.
    /// </summary>
    public class PrisarixGreenSpaceGeoParam : GH_PersistentGeometryParam<GH_PrisarixGreenSpaceGeo>, IGH_BakeAwareObject, IGH_PreviewObject
   {
      private string m_expression;
      private bool m_hidden;

      /// <summary>
      /// Cache of the unwrapped values built from m_data; null means it must be rebuilt before the
      /// next draw.
      /// </summary>
      private List<Prisarix.Grasshopper.PrisarixGreenSpaceGeo> m_draw_list;

      public override GH_Exposure Exposure => GH_Exposure.hidden;

      protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_PrisarixGreenSpaceGeoParam;

      public PrisarixGreenSpaceGeoParam() : base(new GH_InstanceDescription("PrisarixGreenSpaceGeo", "PrisarixGreenSpaceGeo", "PrisarixGreenSpaceGeo", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
      {
         this.m_expression = null;
         this.m_hidden = false;
      }

      public override void ClearData()
      {
         base.ClearData();
         // Dropping the cache here makes the next draw rebuild it from the new data.
         this.m_draw_list = null;
      }

      /// <summary>
      /// Flattens every branch of m_data into m_draw_list in branch order, skipping null branches
      /// and null items.
      /// </summary>
      private void BuildDrawList()
      {
         int count = this.m_data.DataCount;
         // With no data the list stays null, so each draw call tries again until data exists.
         if (count == 0) return;
         m_draw_list = new List<PrisarixGreenSpaceGeo>(count);
         //we know m_data is not empty because of the precheck
         foreach (var subList in this.m_data.Branches)
         {
            if (subList != null)
            {
               // Counts j upward from 0 to the last index i, so items keep their order within a
               // branch.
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
         // The cache is built lazily here because the draw call is the first place it is needed
         // after ClearData.
         if (m_draw_list == null) BuildDrawList();

         // Still null after a rebuild means there was no data; empty means every entry was null.
         if (m_draw_list == null || m_draw_list.Count == 0) return;

         // A selected parameter draws all items in the selection colour and material; otherwise
         // each uses its green-space colour.
         if (base.Attributes.GetTopLevel.Selected)
         {
            foreach (var plc in m_draw_list)
            {
               args.Display.DrawCurve(plc.Curve, args.WireColour_Selected);
               args.Display.DrawMeshShaded(plc.Mesh, args.ShadeMaterial_Selected);

            }
         }
         else
         {
            foreach (var plc in m_draw_list)
            {
               args.Display.DrawCurve(plc.Curve, plc.GetGreenSpaceColor(), 3);
               // A new DisplayMaterial is made for each item on every draw, from the same green
               // colour as the curve.
               args.Display.DrawMeshShaded(plc.Mesh, new DisplayMaterial(plc.GetGreenSpaceColor()));
            }
         }
      }

      public void DrawViewportMeshes(IGH_PreviewArgs args)
      {
         // Both preview passes run the same routine, so the curve and shaded mesh are drawn in
         // each pass.
         this.DrawViewportWires(args);
      }

      public bool IsPreviewCapable => true;

      public bool IsBakeCapable => true;

      protected override GH_PrisarixGreenSpaceGeo InstantiateT() => new GH_PrisarixGreenSpaceGeo();

      public override Guid ComponentGuid => new Guid("3e85a003-591a-49fd-8016-4242ea655da0");

      public bool Hidden
      {
         set
         {
            this.m_hidden = value;
         }

         get => this.m_hidden;
      }

      /// <summary>
      /// Delegates to the base class helper that computes the preview clipping box from the
      /// parameter's data.
      /// </summary>
      public Rhino.Geometry.BoundingBox ClippingBox => this.Preview_ComputeClippingBox();

      public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
      {
         var att = new ObjectAttributes();
         this.BakeGeometry(doc, att, obj_ids);
      }

      /// <summary>
      /// The incoming attributes are not used; each item gets its own attributes with green colour
      /// and the layer below.
      /// </summary>
      public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
      {
         var intLineLayer = new Rhino.DocObjects.Layer();
         intLineLayer.Name = "PrisarixGreenSpaceGeo";
         // Creates the layer only when no layer already has this name, so repeated bakes reuse it.
         if (doc.Layers.All(x => x.Name != intLineLayer.Name)) doc.Layers.Add(intLineLayer);
         // Looked up again by name to get the document's layer, whose Index is then used for each
         // baked object.
         intLineLayer = doc.Layers.First(x => x.Name == "PrisarixGreenSpaceGeo");

         // Bakes every item across all branches, adding two object ids per item: the curve first,
         // then the mesh.
         foreach (GH_PrisarixGreenSpaceGeo v in this.VolatileData.AllData(true))
         {
            var plc = v.Value;
            var att2 = new ObjectAttributes()
            {
               PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
               ObjectColor = plc.GetGreenSpaceColor(),
               PlotColor = plc.GetGreenSpaceColor(),
               ColorSource = ObjectColorSource.ColorFromObject,
               LayerIndex = intLineLayer.Index,
               PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject,
               DisplayOrder = Core.Data.Key.GH_DISPLAY_ORDER_BUILDING
            };

            // Metadata is read from the curve's user dictionary under METADATA_GH and each entry
            // becomes a user string on the baked objects.
            var metaDict = plc.Curve.UserDictionary[Core.Data.Key.METADATA_GH] as Rhino.Collections.ArchivableDictionary;
            foreach (var data in metaDict) att2.SetUserString(data.Key, data.Value.ToString());

            // Curve and mesh share att2, so both carry the same colour, layer, display order and
            // user strings.
            obj_ids.Add(doc.Objects.AddCurve(plc.Curve, att2));

            // Bake green space mesh
            obj_ids.Add(doc.Objects.AddMesh(plc.Mesh, att2));
         }
      }

      /// <summary>
      /// Picking geometry from Rhino is not offered for this parameter; both prompts cancel at
      /// once.
      /// </summary>
      protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixGreenSpaceGeo> values)
      {
         return GH_GetterResult.cancel;
      }

      protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixGreenSpaceGeo value)
      {
         return GH_GetterResult.cancel;
      }

      public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
      {
         base.AppendAdditionalMenuItems(menu);
      }
   }
}
