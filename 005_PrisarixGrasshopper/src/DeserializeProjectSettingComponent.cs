/*
 * Unpacks a project setting into six Grasshopper outputs: the folder, a boundary string built from
 * the four edge values, the granularity, two parallel lists of data layer names and file paths,
 * and the coordinate reference. SolveInstance reads the single input and writes each output by
 * index, so the indices it uses must follow the order in which RegisterOutputParams adds the
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
namespace Prisarix.Grasshopper
{
    public class DeserializeProjectSettingComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public DeserializeProjectSettingComponent() : base(
            "Deconstruct Project Setting",
            "Deconstruct Project Setting",
            "Deconstruct Project Setting",
            PrisarixDefault.Category,
            PrisarixDefault.SubCategoryDownloadImport)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Directory", "Directory", "Project directory to save and cache files", GH_ParamAccess.item);
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
            pManager.AddTextParameter("Granularity", "Granularity", "Granularity", GH_ParamAccess.item);
            pManager.AddTextParameter("Data Layers", "Data Layers", "Data Layers", GH_ParamAccess.list);
            pManager.AddTextParameter("Data Files", "Data Files", "Data Files", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get User Inputs
            PrisarixProjectSetting setting = new PrisarixProjectSetting();
            // The setting starts as a new default instance rather than null, so the property reads
            // below still have an object to read from if the input supplies nothing.
            DA.GetData(0, ref setting);

            // Return information about boundary, directory, granularity, data layers, data files, and coordinate reference
            DA.SetData(0, setting.Folder);
            // The four edges are passed in top, bottom, right, left order to build the boundary
            // string.
            DA.SetData(1, GeoProcessing.GetBoundString(setting.Top, setting.Bottom, setting.Right, setting.Left));
            DA.SetData(2, setting.Granularity);
            // Both lists are filled in step, so the layer name at index i of Data Layers belongs
            // to the file at index i of Data Files.
            var dataLayers = new List<string>();
            var dataFiles = new List<string>();
            // A layer is listed whenever its path is anything other than the literal text "null";
            // for example, a path of "tbd" also passes.
            if (setting.OsmFilePath != "null" || setting.OsmFilePath == "tbd")
            {
                dataLayers.Add(Key.PROJECTSETTING_DATA_LAYER_NAME_OSM);
                dataFiles.Add(setting.OsmFilePath);
            }
            if (setting.BlockFilePath != "null" || setting.BlockFilePath == "tbd")
            {
                // The block file serves two layers, so its path appears twice in Data Files: once
                // for census and once for climate.
                dataLayers.Add(Key.PROJECTSETTING_DATA_LAYER_NAME_CENSUS);
                dataFiles.Add(setting.BlockFilePath);
                dataLayers.Add(Key.PROJECTSETTING_DATA_LAYER_NAME_CLIMATE);
                dataFiles.Add(setting.BlockFilePath);
            }
            if (setting.ElevationFilePath != "null" || setting.ElevationFilePath == "tbd")
            {
                dataLayers.Add(Key.PROJECTSETTING_DATA_LAYER_NAME_ELEVATION);
                dataFiles.Add(setting.ElevationFilePath);
            }
            if (setting.OvertureFilePath != "null" || setting.OvertureFilePath == "tbd")
            {
                dataLayers.Add(Key.PROJECTSETTING_DATA_LAYER_NAME_OVERTURE);
                dataFiles.Add(setting.OvertureFilePath);
            }
            DA.SetDataList(3, dataLayers);
            DA.SetDataList(4, dataFiles);
            DA.SetData(5, setting.CoordinateReference);
        }

        protected override Bitmap Icon => Resources.prisarix2_icon_DeserializeProjectSettingComponent;
        public override Guid ComponentGuid => new Guid("7e058e8d-78bc-4d63-bd2d-598612e82197");
    }
}
