/*
 * Imports green-space areas and tree points from the project's OSM file. Solve stops with a
 * warning when no OSM path is set; otherwise it loads a protobuf elevation grid when a path is
 * given, imports polylines and points for the green-space tags through the shared helper, and
 * clips them to the project boundary. Each clipped polyline curve and point gets the chosen data
 * source written into its metadata, which is then stored as its only user-dictionary entry. Curves
 * go to the first output and points, wrapped as GH_MetaPoint, to the second.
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

public class ImportPrisarixGreenSpaceComponent : GH_BeautifulComponent
{
    public override GH_Exposure Exposure => GH_Exposure.tertiary;
    public ImportPrisarixGreenSpaceComponent()
      : base("Import Green Spaces", "Import Green Spaces",
          "Import Green Spaces",
          PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport)
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _ = pManager.AddParameter(new ProjectSettingParam());
        _ = pManager.AddParameter(new GH_DropdownParam(new string[] { "osm"}, "Data Source", "Data Source", "Data Source", this));
        _ = pManager.AddParameter(new GH_ToggleParam("Terrain", "Terrain", "Terrain", this, false));

    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _ = pManager.AddCurveParameter("Green Spaces", "Green Spaces", "Green Spaces", GH_ParamAccess.list);       
        _ = pManager.AddParameter(new PrisarixPointParam(), "Trees", "Trees", "Trees", GH_ParamAccess.list);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        PrisarixProjectSetting settings = null;
        bool isTerrain = false;
        _ = DA.GetData(2, ref isTerrain);
        _ = DA.GetData(0, ref settings);
        string dataSource = string.Empty;
        _ = DA.GetData(1, ref dataSource);
        var filePath = settings.OsmFilePath;
        // With an empty path the solve returns before any output is set.
        if (string.IsNullOrEmpty(filePath))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No OSM file is set in the project setting.");
            return;
        }
        List<GH_PrisarixGreenSpaceGeo> outGreenSpaces = new List<GH_PrisarixGreenSpaceGeo>();
        List<Curve> outCurves = new List<Curve>();
        List<GH_MetaPoint> outMetaPoints = new List<GH_MetaPoint>();
        List<GeometryBase> clippedGeometries = new List<GeometryBase>();
        // The OSM file stream stays open for the whole import and is closed when the block ends,
        // including on an exception.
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
            
            List<string> osmCategories = Key.OsmTags_GreenSpaces;
            int samplesX = 100;
            int samplesY = 100;
            ElevationGrid grid = null;
            // A non-empty elevation path is deserialized as a protobuf-net ElevationGrid;
            // otherwise the importer gets a null grid.
            if(settings.ElevationFilePath !=string.Empty)
            {
                using (var file = File.OpenRead(settings.ElevationFilePath))
                {
                    grid = Serializer.Deserialize<ElevationGrid>(file);
                }

            }
            // Polyline and Point geometry are both requested, so areas and points come back in one
            // list.
            var osmGeometries = PrisarixGhHelpers.ImportGeometriesFromOsm(settings, isTerrain, osmCategories, new List<string> { "Polyline", "Point" }, grid, samplesX, samplesY);
            List<Mesh> meshes = new List<Mesh>();
            // Only the clipped list is processed below; unclipped imports never reach the outputs.
            clippedGeometries = PrisarixGhHelpers.ClipGeometriesToBoundary(settings, osmGeometries, -1);
            foreach (var g in clippedGeometries)
            {
                if (g is PolylineCurve pc)
                {
                    // Curves that cannot be read as a polyline are left out of the output.
                    if (pc.TryGetPolyline(out var outPoly))
                    {
                        var mesh = PrisarixGhHelpers.CreateMeshFromClosedPolyline(outPoly);
                        var md = (ArchivableDictionary)pc.UserDictionary[Key.METADATA_GH];
                        // A curve with no stored metadata gets an empty Metadata so the data
                        // source can still be recorded.
                        if(md==null)
                            md = new Metadata();

                        md[Key.PRISARIX_METADATA_DATASOURCE] = dataSource;
                        // Clearing and then setting a clone leaves the metadata as the only
                        // user-dictionary entry, stored as a copy separate from md.
                        pc.UserDictionary.Clear();
                        pc.UserDictionary.Set(Key.METADATA_GH, md.Clone());
                        outCurves.Add(pc);
                        
                    }
                }
                if (g is Rhino.Geometry.Point po)
                {                    
                    // Points are cast directly, so each clipped point is expected to carry a
                    // Metadata entry under METADATA_GH.
                    Metadata md = (Metadata)po.UserDictionary[Key.METADATA_GH];                   
                    md[Key.PRISARIX_METADATA_DATASOURCE] = dataSource;
                    po.UserDictionary.Clear();
                    po.UserDictionary.Set(Key.METADATA_GH, md.Clone());
                    // Geometry that is neither a polyline curve nor a point falls through both
                    // checks and is dropped.
                    outMetaPoints.Add(new GH_MetaPoint(po));
                }
            }
            
        }
        DA.SetDataList(0, outCurves);
        DA.SetDataList(1, outMetaPoints);

    }
    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ImportPrisarixGreenSpaceComponent;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
        get { return new Guid("fde93497-c18a-45e2-8fa9-b915df75e767"); }
    }
}
