/*
 * Passes the list of OSM feature query strings chosen in the custom input parameter straight
 * through as a plain text list, ready to feed the OSM import component.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
namespace Prisarix.Grasshopper
{
    public class OsmFeatureQueryComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public OsmFeatureQueryComponent() : base(
            "Osm Feature Query",
            "Osm Feature Query",
            "Use predefined OSM feature queries suitable for input into the Import Osm Component",
            PrisarixDefault.Category,
            PrisarixDefault.SubCategoryDownloadImport)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new OsmFeatureParam(this));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Osm Features", "Osm Features", "Osm Features", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> features = new List<string>();
            // GetDataList fills the list in place, so when the input yields nothing an empty list
            // is output.
            DA.GetDataList(0, features);
            DA.SetDataList(0, features);
        }

        protected override Bitmap Icon => Resources.prisarix2_icon_SearchOsmTagsComponent;
        public override Guid ComponentGuid => new Guid("BDB5E451-DDC5-444F-8357-6252B014123F");
    }
}
