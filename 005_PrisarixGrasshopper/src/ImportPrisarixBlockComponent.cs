/*
 * Loads the data blocks saved for a project and outputs them as polyline curves. Solve reads the
 * block locations from the project's protobuf block file. When the Terrain toggle is on, it also
 * loads the project's elevation grid. It converts the locations to geo features and passes them,
 * with the project setting, to ImportGeometriesFromFeatures, keeping only the PolylineCurve
 * results.
 */
using Grasshopper.Kernel;

using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;

using Prisarix.Core.Process;
using System.Linq;
using Prisarix.Core.Data;
using ProtoBuf;

using Prisarix.Core;

namespace Prisarix.Grasshopper
{
  public class ImportPrisarixBlockComponent : GH_BeautifulComponent
  {
    public override GH_Exposure Exposure => GH_Exposure.tertiary;
    public ImportPrisarixBlockComponent()
      : base("Import Data Blocks", "Import Data Blocks", "Import Data Blocks", PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport) { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ProjectSettingParam());
      // The dropdown offers a single choice, which is also its default.
      pManager.AddParameter(new GH_DropdownParam(new string[] { "prisarix synthesized" }, "Data Source", "Data Source", "Data Source", this, null, "prisarix synthesized", null, false, null, null, false, false, GH_ParamAccess.item, false, true, false));
      pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain", "Terrain", this, false));
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddCurveParameter("Data Blocks", "Data Blocks", "Data Blocks", GH_ParamAccess.list);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
      PrisarixProjectSetting projectSetting = null;
      var withElevation = false;
      // Inputs are read by index: 0 is the project setting, 1 the data source and 2 the terrain
      // toggle, so the order of the reads here does not matter.
      DA.GetData(2, ref withElevation);

      DA.GetData(0, ref projectSetting);

      var dataSource = string.Empty;
      DA.GetData(1, ref dataSource);

      var blockFile = projectSetting.BlockFilePath;
      var eleFile = projectSetting.ElevationFilePath;


      // Without a block file the component warns and sets no output.
      if (blockFile == string.Empty)
      {
        Warning("No Census data found.");
        return;
      }

      List<Location> locations;
      using (var file = File.OpenRead(blockFile))
      {
        locations = Serializer.Deserialize<List<Location>>(file);
      }

      ElevationGrid eleRaster = null;
      // Elevation is optional. If the toggle is on but the project has no elevation file,
      // eleRaster stays null and the import still runs with withElevation true.
      if (withElevation && eleFile != string.Empty)
      {
        using (var file = File.OpenRead(eleFile))
        {
          eleRaster = Serializer.Deserialize<ElevationGrid>(file);
        }
      }

      var features = PrisarixGhHelpers.BlocksToGeoFeatures(locations);

      var curves = PrisarixGhHelpers.ImportGeometriesFromFeatures(projectSetting, withElevation, features, eleRaster, 300, 300, 200, true);

      // OfType drops any result that is not a PolylineCurve, so the output can hold fewer items
      // than there are features.
      var geoms = curves.OfType<PolylineCurve>().ToList();
      DA.SetDataList(0, geoms);
    }

    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ImportTazsComponent;
    public override Guid ComponentGuid => new Guid("331e6580-1c49-4e2c-bc05-12709a8cdaf6");
  }
}
