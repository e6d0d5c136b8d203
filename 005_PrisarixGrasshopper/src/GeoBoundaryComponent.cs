/*
 * Produces a boundary string and a coordinate reference, either from four typed coordinates or
 * from a rectangle picked on a web map. SolveInstance uses the MapBound field when it is
 * non-empty; otherwise it needs all four inputs and builds the string with
 * GeoProcessing.GetBoundString. The menu item opens a map window whose Confirm button fills
 * MapBound, disconnects the inputs and reruns the solution. Wiring any coordinate afterwards
 * clears MapBound, so typed values take priority again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

using UOG = Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    public class GeoBoundaryComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        // Javascript map handler
        private string MapBound = string.Empty;

        public GeoBoundaryComponent()
            : base("Geographic Boundary", "Geographic Boundary", "Geographic Boundary",
                    PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // All four inputs are optional so the component can run off a map pick alone, but
            // typed coordinates are used only when every one of them is supplied.
            pManager.AddNumberParameter("Left", "Left", "Minimum longitude, left boundary.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Top", "Top", "Maximum latitude, top boundary.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Right", "Right", "Maximum longitude, right boundary.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Bottom", "Bottom", "Minimum latitude, bottom boundary.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These infinity defaults never reach an output, because the solve returns below
            // unless all four inputs were read or a map bound is stored.
            double max_lng = double.PositiveInfinity, max_lat = double.PositiveInfinity, min_lng = double.NegativeInfinity, min_lat = double.NegativeInfinity;
            bool left, top, right, bottom;

            left = DA.GetData(0, ref min_lng);
            top = DA.GetData(1, ref max_lat);
            right = DA.GetData(2, ref max_lng);
            bottom = DA.GetData(3, ref min_lat);

            // Any supplied coordinate discards a previous map pick.
            if (left || top || right || bottom)
                MapBound = string.Empty;

            // Partial input with no map pick leaves both outputs unset; for example, with only
            // Left and Top supplied, MapBound is cleared and the method returns here.
            if (!(left && top && right && bottom) && MapBound == string.Empty) return;

            string boundStr = string.Empty;
            if (MapBound != string.Empty)
            {
                boundStr = MapBound;
            } else
            {
                boundStr = UOG.GeoProcessing.GetBoundString(max_lat, min_lat, max_lng, min_lng);
            }

            // Both paths are parsed as max_lat, min_lat, max_lng, min_lng, the order in which
            // MapBound is assembled; each value passes through single precision before being
            // widened back to double.
            List<string> coords = boundStr.Split(',').ToList();
            max_lat = Convert.ToSingle(coords[0], System.Globalization.CultureInfo.InvariantCulture);
            min_lat = Convert.ToSingle(coords[1], System.Globalization.CultureInfo.InvariantCulture);
            max_lng = Convert.ToSingle(coords[2], System.Globalization.CultureInfo.InvariantCulture);
            min_lng = Convert.ToSingle(coords[3], System.Globalization.CultureInfo.InvariantCulture);

            DA.SetData(0, boundStr);
            DA.SetData(1, new UOG.WorldOrigin(min_lng, min_lat, max_lng));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.prisarix2_icon_GeoBoundaryComponent;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("04AB1E90-5934-41F1-96DA-4C372329E0F0"); }
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendItem(menu, "Trigger Web Window", HandleClick);
        }

        /// <summary>
        /// Opens a non-modal Eto window that shows map.html from the plugin's bin folder, with a
        /// Confirm button beneath it; closing the window without confirming leaves MapBound
        /// unchanged.
        /// </summary>
        private void HandleClick(object sender, EventArgs e)
        {
            Eto.Forms.Form myForm = new Eto.Forms.Form();
            myForm.Size = new Eto.Drawing.Size(1200, 980);
            myForm.Resizable = false;

            Eto.Forms.WebView webView = new Eto.Forms.WebView();
            
            string path = System.IO.Path.Combine(PrisarixPath.Bin, "map.html");
            webView.BrowserContextMenuEnabled = true;
            webView.Url = new Uri(path);
            webView.Size = new Eto.Drawing.Size(1200, 900);

            Eto.Forms.Button Confirm_button = new Eto.Forms.Button(delegate (object sender, EventArgs e)
            {
                // getPts comes from the loaded page, and its result must split on commas into at
                // least four pieces.
                var rectText = webView.ExecuteScript("return getPts();");

                var coords = rectText.Split(',').ToList();

                // Drops the first seven characters of pieces 0 and 2 and the last character of
                // pieces 1 and 3, then joins them as 0, 2, 1, 3 to get the max_lat, min_lat,
                // max_lng, min_lng layout.
                MapBound = 
                   coords[0].Substring(7) + ","
                 + coords[2].Substring(7) + ","
                 + coords[1].Substring(0, coords[1].Length - 1) + ","
                 + coords[3].Substring(0, coords[3].Length - 1);

                myForm.Close();
                myForm.Dispose();

                // Removing the wires keeps wired coordinates from clearing the new MapBound on the
                // next solve, which ExpireSolution(true) starts right away.
                foreach (var param in Params.Input)
                {
                    param.RemoveAllSources();
                }
               
                ExpireSolution(true);
            });
            Confirm_button.Size = new Eto.Drawing.Size(60, 40);
            Confirm_button.Text = "Confirm";

            Eto.Forms.DynamicLayout layout = new Eto.Forms.DynamicLayout();
            layout.Spacing = new Eto.Drawing.Size(0, 0);
            layout.AddRow(webView);
            layout.AddRow(Confirm_button);
            myForm.Content = layout;
            myForm.Show();
        }
    }
}
