using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Prisarix.Core.Data;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;

using Rhino.Geometry;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper;

/// <summary>
/// Parameter holding polylines picked from Rhino; each curve keeps its source object's user strings
/// in its UserDictionary under METADATA_GH so baking can restore them.
/// </summary>
public class PrisarixPolylineParam : GH_PersistentGeometryParam<GH_PrisarixPolyline>, IGH_BakeAwareObject, IGH_PreviewObject
{
    /// <summary>
    /// Expression that may be computed for setting the value 
    /// from the Prompt_Singular method.
    /// </summary>
    string m_expression;
    /// <summary>
    /// Hides the parameter on the Grasshopper canvas.
    /// </summary>
    bool m_hidden;
    /// <summary>
    /// Container of Rhino geometry that is currently displayed in the viewport.
    /// </summary>
    List<Rhino.Geometry.Curve> m_draw_list;

    /// <summary>
    /// Gets the exposure of this parameter.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    protected override Bitmap Icon => Resources.prisarix2_icon_PrisarixPolylineParam;

    public PrisarixPolylineParam()
    : base(new GH_InstanceDescription("Prisarix Polyline", "Prisarix Polyline", "Prisarix Polyline", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
    {
        // Set default hidden false
        m_expression = null;
        m_hidden = false;
    }

    public override void ClearData()
    {
        base.ClearData();
        // Clearing the cached list makes the next draw rebuild it from the new data instead of
        // showing stale curves.
        m_draw_list = null;
    }

    private void BuildDrawList()
    {
        // Empty data leaves m_draw_list null, so every draw call retries the build until data
        // arrives.
        int count = m_data.DataCount;

        if (count == 0) return;

        m_draw_list = new List<Rhino.Geometry.Curve>(count);

        foreach (var branch in m_data.Branches)
        {
            if (branch == null) continue;

            // Walks k from 0 to the last index, so curves are added in branch order.
            for (int i = branch.Count - 1, k = 0; k <= i; k++)
            {
                GH_PrisarixPolyline goo = branch[k];

                if (goo == null) continue;

                // Invalid curves are dropped from the preview only; they stay in the parameter's
                // data.
                Rhino.Geometry.Curve crv = goo.Value.Curve;

                if (crv.IsValid) m_draw_list.Add(crv);
            }
        }

        m_draw_list.TrimExcess();
    }

    public void DrawViewportWires(IGH_PreviewArgs args)
    {
        // The list is built lazily on the first draw after ClearData and reused until the data is
        // cleared again.
        if (m_draw_list == null) BuildDrawList();

        if (m_draw_list == null || m_draw_list.Count == 0)
            return;

        // Selection is read from the top-level attributes so a parameter embedded in a component
        // highlights with its owner.
        if (Attributes.GetTopLevel.Selected)
        {
            foreach (var crv in m_draw_list)
                args.Display.DrawCurve(crv, args.WireColour_Selected);
        }
        else
        {
            foreach (var crv in m_draw_list)
                args.Display.DrawCurve(crv, args.WireColour);
        }
    }

    public bool IsPreviewCapable => true;

    public bool IsBakeCapable => true;

    protected override GH_PrisarixPolyline InstantiateT() => new GH_PrisarixPolyline();

    #region avoid icon overwrite.

    /// <summary>
    /// Gets a unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
        get { return new Guid("89a25b0a-baa6-4676-8735-dfff637f4287"); }
    }

    /// <summary>
    /// Hides the parameter on the Grasshopper canvas.
    /// </summary>
    public bool Hidden
    {
        get { return m_hidden; }
        set
        {
            m_hidden = value;
        }
    }

    /// <summary>
    /// Gets the actual clipping box of this object.
    /// If the object is empty or undefined, the clipping box is invalid.
    /// </summary>
    public BoundingBox ClippingBox
    {
        get
        {
            return Preview_ComputeClippingBox();
        }
    }
    #endregion

    /// <summary>
    /// Bake all volatile data in this Param.
    /// </summary>
    /// <param name="doc">Target Rhino document for bake operation.</param>
    /// <param name="obj_ids">Identifiers of all created objects will be appended to this list.</param>
    public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
    {
        ObjectAttributes att = new ObjectAttributes();
        // A fresh ObjectAttributes puts baked curves on the document's default layer and settings.
        BakeGeometry(doc, att, obj_ids);
    }

    /// <summary>
    /// Bake all volatile data in this Param.
    /// </summary>
    /// <param name="doc">Target Rhino document for bake operation.</param>
    /// <param name="att">
    /// Attributes that will be applied to Rhino objects.
    /// If you need to specialize attributes on an item by item basis, then you should not use this overload of BakeGeometry.
    /// </param>
    /// <param name="obj_ids">Identifiers of all created objects will be appended to this list.</param>
    public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
    {
        foreach (var goo in VolatileData.AllData(true))
        {
            // Each curve gets its own copy so user strings from one item never leak onto the next.
            ObjectAttributes attribute = att.Duplicate();
            PolylineCurve curve = ((GH_PrisarixPolyline)goo).Value.Curve;
            // An item with no METADATA_GH entry, as with polylines that came from a Curve, is baked
            // without user strings.
            var ud = (ArchivableDictionary)curve.UserDictionary[Prisarix.Core.Data.Key.METADATA_GH];
            if (ud != null)
            foreach (var item in ud)
            {
                // Values are written back as strings, the same form in which the prompts read them
                // from the user strings.
                attribute.SetUserString(item.Key, item.Value.ToString());
            }
            obj_ids.Add(doc.Objects.Add(curve, attribute));
        }
    }

    protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixPolyline> values)
    {
        ObjRef[] i_objRefs;
        ObjectType geometryFilter = ObjectType.Curve;

        // acceptNothing lets the user finish without picking; a null or empty selection is
        // reported as cancel.
        Result rc = RhinoGet.GetMultipleObjects("", acceptNothing: true, geometryFilter, out i_objRefs);
        if (i_objRefs == null || i_objRefs.Length == 0)
            return GH_GetterResult.cancel;

        values = new List<GH_PrisarixPolyline>();
        foreach (var objRef in i_objRefs)
        {
            bool temp_lines = objRef.Curve().TryGetPolyline(out Polyline polyline);

            // Curves that are not exact polylines are skipped silently, so the result may hold
            // fewer items than were picked.
            if (!temp_lines) continue;

            PolylineCurve temp_curve = new PolylineCurve(polyline);

            GH_PrisarixPolyline gh_curve = new GH_PrisarixPolyline(temp_curve);

            var attr = objRef.Object().Attributes;
            string[] keys = attr.GetUserStrings().AllKeys;
            var attribute = new Metadata();
            foreach (var key in keys)
            {
                attribute[key] = attr.GetUserString(key);
            }
            // Clearing first leaves METADATA_GH as the only UserDictionary entry on the new curve.
            gh_curve.Value.Curve.UserDictionary.Clear();
            gh_curve.Value.Curve.UserDictionary.Set(Prisarix.Core.Data.Key.METADATA_GH, attribute.Clone());
            values.Add(gh_curve);
        }

        // Items are collected before the result code is checked, but a non-success code still
        // reports cancel.
        return rc == Result.Success ? GH_GetterResult.success : GH_GetterResult.cancel;
    }

    protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixPolyline value)
    {
        var rc = RhinoGet.GetOneObject("", acceptNothing: true, ObjectType.Curve, out var i_objRef);

        if (i_objRef == null)
            return GH_GetterResult.cancel;

        // Unlike the plural prompt, a non-polyline pick cancels the whole prompt.
        var temp_lines = i_objRef.Curve().TryGetPolyline(out Polyline polyline);

        if (!temp_lines)
            return GH_GetterResult.cancel;

        PolylineCurve temp_curve = new PolylineCurve(polyline);
        value = new GH_PrisarixPolyline(temp_curve);
        var attr = i_objRef.Object().Attributes;
        string[] keys = attr.GetUserStrings().AllKeys;
        var attribute = new Metadata();
        foreach (var key in keys)
        {
            attribute[key] = attr.GetUserString(key);
        }
        value.Value.Curve.UserDictionary.Clear();
        value.Value.Curve.UserDictionary.Set(Prisarix.Core.Data.Key.METADATA_GH, attribute.Clone());

        return rc == Result.Success ? GH_GetterResult.success : GH_GetterResult.cancel;
    }

    public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
        base.AppendAdditionalMenuItems(menu);
    }

    /// <summary>
    /// Draws meshes in meshes-only display mode.
    /// </summary>
    /// <param name="args">Preview arguments.</param>
    public void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        // nothing, no meshes in here;
    }
}
