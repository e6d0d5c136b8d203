/*
 * Builds a solid terrain mesh for a project's area from a saved elevation grid. SolveInstance
 * projects the project's latitude/longitude bounds to UTM and loads the protobuf-serialized
 * ElevationGrid from the project's elevation file. It cuts that grid down to the box, then turns
 * the result into a Rhino mesh placed with a transform from GetUtmVector. The mesh is thickened by
 * a fixed depth. When the Colored toggle is on it is coloured by height, and then it is output.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.IO;
using Prisarix.Core.Process;
using Prisarix.Core.Data;
using ProtoBuf;


namespace Prisarix.Grasshopper
{
  public class DownloadImportTiffComponent : GH_BeautifulComponent
  {
    public override GH_Exposure Exposure => GH_Exposure.tertiary;
    public DownloadImportTiffComponent()
      : base("Import Terrain", "Import Terrain", "Import Terrain", PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport) { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ProjectSettingParam());
      // The toggle defaults to false, so colouring stays off unless the user turns it on.
      pManager.AddParameter(new GH_ToggleParam("Colored", "Colored", "Colored", this, false));
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.Register_MeshParam("Terrain", "Terrain", "Terrain", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      PrisarixProjectSetting projectSetting = null;
      var colored = false;
      DA.GetData(0, ref projectSetting);
      DA.GetData(1, ref colored);

      if (projectSetting == null)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Project setting is null.");
        return;
      }

      (var left, var right, var bottom, var top) = (projectSetting.Left, projectSetting.Right, projectSetting.Bottom, projectSetting.Top);
      // Both corners are projected in the project's UTM zone: bottom-left gives the minimum corner
      // and top-right gives the maximum.
      var crs = projectSetting.CoordinateReference.Utm;
      (var minX, var minY) = GeoProjector.LatLongToUTM(bottom, left, crs);
      (var maxX, var maxY) = GeoProjector.LatLongToUTM(top, right, crs);
      // This fixed depth is passed to both the extrusion and the colouring, so the two use the
      // same value.
      var maxHeight = 50.0;
      // A NaN on any of the four edges stops the solve with an error before any file is read.
      if (double.IsNaN(left) || double.IsNaN(right) || double.IsNaN(bottom) || double.IsNaN(top))
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ProjectSetting boundary is invalid.");
        return;
      }


      var eleFile = projectSetting.ElevationFilePath;


      // Only an exactly empty path counts as missing; a path that does not exist reaches
      // File.OpenRead, which throws.
      if (eleFile == string.Empty)
      {
        Warning("No elevation data found.");
        return;
      }

      ElevationGrid eleRaster;
      using (var file = File.OpenRead(eleFile))
      {
        // The whole source grid is read first. SnapBboxToGrid then adjusts the UTM box against it,
        // and CropAligned cuts the grid to that adjusted box.
        var t_father = Serializer.Deserialize<ElevationGrid>(file);
        (var minX_out, var minY_out, var maxX_out, var maxY_out) = ElevationExtensions.SnapBboxToGrid(t_father, minX, minY, maxX, maxY);
        eleRaster = ElevationExtensions.CropAligned(t_father, minX_out, minY_out, maxX_out, maxY_out);
      }

      (var utmString, var rhinoToUtm, var utmToRhino) = PrisarixGhHelpers.GetUtmVector(projectSetting.CoordinateReference);

      var mesh = PrisarixGhHelpers.ToRhinoMesh(eleRaster, rhinoToUtm);

      // The mesh returned by ExtrudeMeshToMinZMinus, not the surface mesh, is what gets coloured
      // and output.
      var thickMesh = PrisarixGhHelpers.ExtrudeMeshToMinZMinus(mesh, maxHeight);
      if (colored)
      {
        thickMesh.ApplyMeshColor(maxHeight);
      }
      DA.SetData(0, thickMesh);
    }


    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_DownloadTerrainComponent;
    public override Guid ComponentGuid => new Guid("d251a38a-2e8c-45c1-ab58-9c1f8e70214c");
  }
}
