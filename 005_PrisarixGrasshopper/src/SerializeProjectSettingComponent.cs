using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;
using Rhino;

using Rhino.DocObjects;
using Rhino.Geometry;

using Prisarix.Core.Data;
using UOG = Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    public class SerializeProjectSettingComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure 
        { 
            get { return GH_Exposure.secondary;  } 
        }

        public SerializeProjectSettingComponent()
            : base("Create Project Setting", "Create Project Setting", "Create Project Setting",
                    PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Directory", "Directory", "Project directory to save and cache files", GH_ParamAccess.item);
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
            pManager.AddParameter(new GH_DropdownParam(
                new string[] { Key.BLOCK_GRANULARITY_BLOCK, Key.BLOCK_GRANULARITY_BLOCKGROUP, Key.BLOCK_GRANULARITY_TRACT }, 
                "Granularity", "Granularity", "Granularity"));
            pManager.AddParameter(new GH_DropdownParam(
                new string[] { Key.PROJECTSETTING_DATA_LAYER_NAME_OSM,
                                Key.PROJECTSETTING_DATA_LAYER_NAME_CENSUS,
                                Key.PROJECTSETTING_DATA_LAYER_NAME_ELEVATION,
                                Key.PROJECTSETTING_DATA_LAYER_NAME_CLIMATE,
                                Key.PROJECTSETTING_DATA_LAYER_NAME_OVERTURE,
                                "All"},
                "Data Layers", "Data Layers", "Data Layers", null, null, "All", "All", true));
            pManager.AddParameter(new CoordinateReferenceParam());
            // Only the coordinate reference (index 4) is optional; the other inputs must be
            // supplied.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "Json", "Json", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The literal "null" stays in the JSON whenever an input has no value.
            string dic = "null";
            string location = "null";
            string granularity = "null";
            List<string> layers = new List<string>();
            PrisarixProjectSetting setting = new PrisarixProjectSetting();
            DA.GetData(0, ref dic);
            setting.Folder = dic;

            // NaN marks "no boundary parsed"; it is tested later to choose the coordinate
            // reference.
            double min_lng = double.NaN;
            double min_lat = double.NaN;
            double max_lng = double.NaN;
            double max_lat = double.NaN;

            if (DA.GetData(1, ref location))
            {
                UOG.GeoProcessing.GetBounds(location, out max_lat, out min_lat, out max_lng, out min_lng);
                setting.Top = max_lat;
                setting.Bottom = min_lat;
                setting.Left = min_lng;
                setting.Right = max_lng;
            }

            DA.GetData(2, ref granularity);
            setting.Granularity = granularity;

            DA.GetDataList(3, layers);

            // "All" counts only when chosen alone; mixed with other entries it is ignored and the
            // named layers are used as they are.
            if (layers.Count == 1 && layers.Single() == "All")
                layers = new List<string>() {Key.PROJECTSETTING_DATA_LAYER_NAME_OSM, Key.PROJECTSETTING_DATA_LAYER_NAME_CENSUS, 
                                            Key.PROJECTSETTING_DATA_LAYER_NAME_ELEVATION, Key.PROJECTSETTING_DATA_LAYER_NAME_CLIMATE, Key.PROJECTSETTING_DATA_LAYER_NAME_OVERTURE};
 
            // "tbd" marks a layer to be fetched later and "null" one left out. Climate has no file
            // path, so it appears only in Layers.
            setting.OsmFilePath = layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_OSM) ? "tbd" : "null";
            setting.BlockFilePath = layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_CENSUS) ? "tbd" : "null";
            setting.ElevationFilePath = layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_ELEVATION) ? "tbd" : "null";
            setting.OvertureFilePath = layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_OVERTURE) ? "tbd" : "null";

            setting.Layers = layers;

            UOG.WorldOrigin origin = new UOG.WorldOrigin();
            // An explicit reference wins, then one derived from the boundary, then the default
            // world origin.
            if (DA.GetData(4, ref origin)) { setting.CoordinateReference = origin; }
            else if (!double.IsNaN(min_lat))
            {
                // The third argument is max longitude; with bounds -74.1,40.6,-73.9 this passes
                // (-74.1, 40.6, -73.9).
                origin = new UOG.WorldOrigin(min_lng, min_lat, max_lng);
                setting.CoordinateReference = origin;
            }
            else setting.CoordinateReference = new UOG.WorldOrigin(); // world coordinate

            string json = setting.ToJson();
            DA.SetData(0, json);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.prisarix2_icon_SerializeProjectSettingComponent;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("6bafb1d7-8ec1-41ab-a3a6-cc8cb969f94a"); }
        }
    }
}
