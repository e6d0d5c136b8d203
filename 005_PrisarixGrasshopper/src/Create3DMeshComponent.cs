using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;
using Prisarix.Grasshopper;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper;

/// <summary>
/// Component to create a 3D mesh from a closed polygon
/// </summary>
public class Create3DMeshComponent : GH_BeautifulComponent
{
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    public Create3DMeshComponent()
        : base("Create 3D Mesh", "Create 3D Mesh",
            "Create 3D Mesh",
              PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities)
    {
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddCurveParameter("Polygon", "Polygon", "Polygon", GH_ParamAccess.item);
        pManager.AddNumberParameter("Height", "Height", "Height", GH_ParamAccess.item, 100.0);
        pManager.AddParameter(new GH_ToggleParam("Along Z", "Along Z", "Along Z", this, true));
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.Register_MeshParam("3D Mesh", "3D Mesh", "3D Mesh", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Curve curve = null;
        double height = double.NaN;
        bool local = true;

        // Open curves are ignored silently, and so is a missing curve, since only closed outlines
        // can be capped into a mesh.
        if (!DA.GetData<Curve>(0, ref curve) || curve.IsClosed == false) return;
        if (!curve.IsValid) return;

        // When the height is left unconnected, the registered default of 100 applies.
        DA.GetData<double>(1, ref height);
        DA.GetData<bool>(2, ref local);

        // Only curves made of straight segments convert to a polyline; arcs and splines fail with
        // an error.
        if (!curve.TryGetPolyline(out Polyline polyline))
        {
            Error("Cannot get polyline from the iput curve");
            return;
        }
        var mesh = Mesh.CreateFromClosedPolyline(polyline);

        // Meshing can fail when segments are tiny, so short segments are collapsed at the document
        // tolerance and meshing is retried once.
        if (mesh == null)
        {
            polyline.CollapseShortSegments(Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            mesh = Mesh.CreateFromClosedPolyline(polyline);
        }
        if (mesh == null)
        {
            DA.SetData(0, mesh);
            return;
        }
        // flip the mesh if its normals point upwards
        if(mesh.Normals.Count < 1) mesh.Normals.ComputeNormals();
        // The first normal stands for the whole cap; flipping it to face down lets the positive
        // offset grow the solid upward.
        if (mesh.Normals[0].Z > 0)
        {
            mesh.Flip(true, true, true);
        }
        // offset the mesh by the given height
        if(height != 0.0)
        {
            // if only local, the height offset is only along Z, adjecent sides are perpendicular
            if (local)
                mesh = mesh.Offset(height, true, Vector3d.ZAxis);
            // this option is about relative object direction offset
            else
                mesh = mesh.Offset(height, true);
        }

        // If the retry also fails, null has already been output above.
        DA.SetData(0, mesh);
    }

    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_Create3dMeshComponent;

    public override Guid ComponentGuid => new Guid("7D7D8E2A-0E03-4614-A1CA-69691A827DA0");
}
