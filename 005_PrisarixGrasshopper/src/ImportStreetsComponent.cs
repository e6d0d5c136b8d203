/*
 * Imports street centrelines from the project's OSM file as polyline curves. Solve loads a
 * protobuf elevation grid when a path is set, imports polylines for the street tags, and for each
 * one maps its highway tag to a street level, wraps it as a street polyline and stamps the data
 * source into its metadata. The metadata is rewritten on the imported curves before they are
 * clipped to the project boundary, and only the clipped geometry is sent to the single output.
 */
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Rhino.Collections;
using Rhino.Geometry;
using System.Drawing;
using Microsoft.VisualBasic;
using OsmSharp;
using OsmSharp.Logging;
using OsmSharp.Streams;
using OsmSharp.Complete;
using Collection = System.Collections.Specialized.OrderedDictionary;

using Prisarix.Core.Data;
using System.IO;
// <Custom usings>
using SRTM;
using ProtoBuf;
using static System.Net.Mime.MediaTypeNames;
using Prisarix.Core.Process;
using static Prisarix.Core.Data.Key;
// </Custom usings>

namespace Prisarix.Grasshopper;

public class ImportStreetsComponent : GH_BeautifulComponent
{
    public override GH_Exposure Exposure => GH_Exposure.tertiary;
    public ImportStreetsComponent()
      : base("Import Streets", "Import Streets",
          "Import Streets",
          PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport)
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _ = pManager.AddParameter(new ProjectSettingParam());
        // Only osm is offered; the chosen text is recorded as each street's data source.
        _ = pManager.AddParameter(new GH_DropdownParam(new string[] { "osm" }, "Data Source", "Data Source", "Data Source", this));
        _ = pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain", "Terrain", this, false));
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
         pManager.AddCurveParameter("Streets", "Streets", "Streets", GH_ParamAccess.list);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        PrisarixProjectSetting settings = null;
        _ = DA.GetData(0, ref settings);
        bool isTerrain = false;       
        _ = DA.GetData(2, ref isTerrain);
        string dataSource = string.Empty;
        _ = DA.GetData(1, ref dataSource);
        var filePath = settings.OsmFilePath;
        List<GH_PrisarixStreetPolyline> outStreets = new List<GH_PrisarixStreetPolyline>();
        List<Curve> outCurves = new List<Curve>();
        List<GeometryBase> clippedGeometries = new List<GeometryBase>();
        int samplesX = 100;
        int samplesY = 100;
        ElevationGrid grid = null;
        string fileP = settings.ElevationFilePath;
        // A non-empty elevation path is deserialized as a protobuf-net ElevationGrid; otherwise
        // the importer gets a null grid.
        if (fileP != System.String.Empty)
        {
            using (var file = File.OpenRead(fileP))
            {
                grid = Serializer.Deserialize<ElevationGrid>(file);
            }

        }
        using (FileStream fileStream = new System.IO.FileInfo(filePath).OpenRead())
        {
            OsmStreamSource osmReader = null;
            // The .osm.pbf suffix is tested before .osm; a path ending in neither leaves osmReader
            // null.
            if (filePath.EndsWith(".osm.pbf"))
            {
                osmReader = new PBFOsmStreamSource(fileStream);
            }
            else if (filePath.EndsWith(".osm"))
            {
                osmReader = new XmlOsmStreamSource(fileStream);
            }
            List<string> osmCategories = Key.OsmTags_Street;
            var osmGeometries = PrisarixGhHelpers.ImportGeometriesFromOsm(settings, isTerrain, osmCategories, new List<string>() { "Polyline" }, grid, samplesX, samplesY);
            // The loop casts every imported geometry to PolylineCurve, so it relies on the
            // Polyline filter returning only polyline curves; any other type throws
            // InvalidCastException.
            foreach (PolylineCurve line in osmGeometries)
            {
                // Each imported street is expected to carry Metadata under METADATA_GH.
                var md = (Metadata)line.UserDictionary[Key.METADATA_GH];
                var type = PrisarixStreetLevel.Other;
                // Streets without a highway tag keep the Other level.
                if (md.TryGetString(Key.META_KEY_HIGHWAY, out string highwayValue))
                {
                    type = Key.MapStringToStreetLevel(highwayValue);
                }

                // The street level is captured when the polyline is wrapped, before the data
                // source is written into the metadata.
                outStreets.Add(new GH_PrisarixStreetPolyline(new PrisarixStreetPolyline((PolylineCurve)line,type)));
                md[Key.PRISARIX_METADATA_DATASOURCE]=dataSource;
                // Clearing first leaves a clone of the updated metadata as the curve's only
                // user-dictionary entry.
                line.UserDictionary.Clear();
                line.UserDictionary.Set(Key.METADATA_GH, md.Clone());
                outCurves.Add(line);
            }
            // Clipping runs on the same curve objects after their metadata was rewritten, with -1
            // passed just as in the green-space import.
            clippedGeometries = PrisarixGhHelpers.ClipGeometriesToBoundary(settings, osmGeometries, -1);
            

        }
        // Only the boundary-clipped geometry reaches the Streets output.
        DA.SetDataList(0, clippedGeometries);
        
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ImportPrisarixStreetsComponent;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
        get { return new Guid("37f01cad-10bf-4576-b66a-f13e282b76c8"); }
    }
}
