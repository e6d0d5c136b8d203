/*
 * Writes a list of Grasshopper geometries to a GeoJSON file, with optional per-item metadata as
 * feature attributes. Each solve reads the inputs and derives the UTM zone and origin transforms
 * from the coordinate reference, then does nothing further unless the Run toggle is on. When it
 * runs, every geometry is converted with those transforms and written with or without an attribute
 * table, and the path is passed to the output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper;

/// <summary>
/// Component to export objects to GeoJson
/// </summary>
public class ExportToGeojsonComponent : GH_BeautifulComponent
{
    public override GH_Exposure Exposure => GH_Exposure.tertiary;
    public ExportToGeojsonComponent()
        : base("Save Data To Geojson", "Save Data To Geojson",
            "Save Data To Geojson",
              PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities)
    {
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddGeometryParameter("Geometries", "Geometries", "Geometries", GH_ParamAccess.list);
        pManager.AddParameter(new MetadataParam(), "Metadata", "Meta", "Serializable dictionary with string keys and arbitrary values",
            GH_ParamAccess.list);
        pManager.AddTextParameter("File Path", "File Path", "File Path", GH_ParamAccess.item);
        pManager.AddParameter(new CoordinateReferenceParam());
        // Index 1 is the metadata list; making it optional lets the export run with geometries
        // alone, which takes the write without attributes below.
        pManager[1].Optional = true;
        pManager.AddParameter(new GH_ToggleParam("Run", "Run", "Run", this, false));
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter("File Path", "File Path", "File Path", GH_ParamAccess.item);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        var geometries = new List<IGH_GeometricGoo>();
        var meta = new List<Metadata>();
        var filePath = string.Empty;
        var toggle = false;
        DA.GetDataList(0, geometries);
        DA.GetDataList(1, meta);
        DA.GetData(2, ref filePath);
        // Input 4 is the Run toggle; input 3 is read separately below into a WorldOrigin that
        // keeps its default when nothing is connected.
        DA.GetData(4, ref toggle);

        var defaultOrigin = new WorldOrigin();
        DA.GetData(3, ref defaultOrigin);

        var (utm, fromUTM, fromOrigin) = PrisarixGhHelpers.GetUtmVector(defaultOrigin);

        // The transforms are already computed, but with Run off nothing is written and the output
        // stays empty.
        if (toggle == false) return;

        // Each geometry is converted using the UTM zone and the transform from the origin, and the
        // array keeps the input order, which the metadata pairing below relies on.
        var geometriesNTS = geometries
            .Select(x => PrisarixGhHelpers.GetGeometry(x, utm, fromOrigin))
            .ToArray();

        if (meta.Count == 0)
        {
            geometriesNTS.WriteToGeoJson(filePath);
        }
        else
        {
            // The table is sized by the geometry count and reads meta[i] by index, so metadata
            // pairs with the geometries in the same order; geometries past its end get no
            // attributes.
            var attributesTable = new NetTopologySuite.Features.AttributesTable[geometriesNTS.Length];
            for (int i = 0; i < attributesTable.Length; i++)
            {
                var props = new Dictionary<string, dynamic>();
                if (i < meta.Count)
                    PrisarixGhHelpers.TransferMetaToDict(props, meta[i]);
                attributesTable[i] = new NetTopologySuite.Features.AttributesTable(props);
            }

            geometriesNTS.WriteToGeoJson(attributesTable, filePath);
        }

        // The path is output only after a write, so a downstream component gets it only once the
        // file has been produced.
        DA.SetData(0, filePath);

    }

    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ExportToGeojsonComponent;

    public override Guid ComponentGuid => new Guid("cf8c9b5a-67e7-4537-98a7-d34aa777f159");
}
