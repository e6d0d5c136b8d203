/*
 * Opens a local HTML page in an Eto web view from the component's context menu and outputs a text
 * value under Key.RETURN. The component has no inputs. SolveInstance emits the current
 * returnBackMessageJson, which starts as an empty string. The page is loaded from Key.SP_HTML
 * inside PrisarixPath.Bin, and the window also holds a button wired to OnButtonClick.
 */
using System;

using Eto.Forms;
using Eto.Drawing;
using System.IO;
using Rhino.Geometry;
using System.Linq.Expressions;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Prisarix.Core.Data;
namespace TestWebMap2
{
    public partial class WebViewerComponent : Prisarix.Grasshopper.GH_BeautifulComponent
    {
        // Fields
        private Eto.Forms.Form myForm = new Eto.Forms.Form();
        /// <summary>
        /// SolveInstance reads this value, so a change reaches the output only when the component
        /// solves again.
        /// </summary>
        private string returnBackMessageJson = string.Empty;


        // Methods
        public WebViewerComponent() : base(Key.WEBVIEWER, Key.WEBVIEWER, Key.WEBVIEWER, Prisarix.Grasshopper.PrisarixDefalut.Category, Prisarix.Grasshopper.PrisarixDefalut.SubCategoryDownloadImport)
        {
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.quarternary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(Key.RETURN, Key.RETURN, Key.RETURN, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.SetData(0, returnBackMessageJson);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }


        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("185d192b-ab0f-4f39-942c-68ea24ac3490");
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Adds a Key.SHOW_WEB_VIEWER entry after the base menu items; clicking it calls
            // Menu_DoubleClick.
            GH_DocumentObject.Menu_AppendItem(menu, Key.SHOW_WEB_VIEWER, new EventHandler(this.Menu_DoubleClick));
        }

        private void Menu_DoubleClick(object sender, System.EventArgs e)
        {
            // Each click builds a new form, so repeated clicks open separate windows.
            Eto.Forms.Form form = new Eto.Forms.Form();
            form.Size = new Eto.Drawing.Size(1200, 980);
            form.Resizable = false;
            Eto.Forms.WebView myWebView = new Eto.Forms.WebView();

            var urlLocation = Path.Combine(Prisarix.Grasshopper.PrisarixPath.Bin, Key.SP_HTML);
            myWebView.BrowserContextMenuEnabled = true;
            // new Uri on the combined path yields a file URI when the path is absolute.
            var path11 = new Uri(urlLocation);

            myWebView.Url = path11;
            // The 900-high web view and the 40-high button are stacked with zero spacing inside a
            // fixed, non-resizable 1200 by 980 window.
            myWebView.Size = new Eto.Drawing.Size(1200, 900);
            var button = new Eto.Forms.Button(OnButtonClick);
            button.Size = new Eto.Drawing.Size(60, 40);
            button.Text = Key.SHOW_WEB_VIEWER;
            var myDynamicLayout = new DynamicLayout();
            myDynamicLayout.Spacing = new Eto.Drawing.Size(0, 0);
            myDynamicLayout.AddRow(myWebView);
            myDynamicLayout.AddRow(button);
            form.Content = myDynamicLayout;
            // Show opens the form without blocking, so the menu handler returns at once.
            form.Show();
        }

    }
}
