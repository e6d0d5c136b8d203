using System.Drawing;

//<Custom using>
using System.IO;
using System.Net.Http;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using System.Linq;
using System.Threading.Tasks;
//</Custom using>

namespace Prisarix.Grasshopper;

/// <summary>
/// Presents workflow templates from local folders or a GitHub collection as a popup menu, and
/// imports the selected one into the current document.
/// </summary>
public class ImportPrisarixTemplateComponent : GH_BeautifulComponent
{
    public override GH_Exposure Exposure => GH_Exposure.primary;

    private ToolStripDropDownMenu  _templatesMenu = new ToolStripDropDownMenu();
    private TemplateCollection     _activeCollection;

    // ------------------------------------------------------------------ //
    // Initial (remote) load happens when the component is placed
    // ------------------------------------------------------------------ //
    public ImportPrisarixTemplateComponent()
      : base("Workflow Template",
             "Workflow Template",
             "Load workflow templates.",
             PrisarixDefault.Category,
             PrisarixDefault.SubCategoryDownloadImport)
    {
        // Do the first remote download asynchronously so the UI
        // doesn’t freeze while GitHub responds.
        InitializeTemplates();
    }

    // ---------------------------------------------------------------
    // (1)  First‑time: GitHub templates are added once, UI menu built
    // ---------------------------------------------------------------
    private void InitializeTemplates()
    {
        // The collection is filled in the background, so the menu built right after this may still
        // be empty. The click handler rebuilds the menu to pick up whatever has loaded by then.
        _activeCollection = new TemplateCollection();
        _activeCollection.Clear();

        // Fire‑and‑forget
        Task.Run(async () =>
        {
            await _activeCollection.LoadGitHubTemplatesAsync();   // add @GithubTemplates
        });

        // Prepare an (initially empty) menu – we rebuild on every click
        _templatesMenu = CreateTemplatesMenu(_activeCollection);

        ButtonUI.SetButtonText(this, "Pick a Template");
        // Rebuilding the menu on every click reflects any later change to the active collection.
        ButtonUI.SetButtonClickHandler(this, (canvas, e) =>
        {
            _templatesMenu = CreateTemplatesMenu(_activeCollection);
            _templatesMenu.Show(canvas, canvas.CursorControlPosition);
        });
    }

    // ------------------------------------------------------------------ //
    // Component inputs – list is optional
    // ------------------------------------------------------------------ //
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("Directories", "Dir",
            "Additional folders to import templates from", GH_ParamAccess.list);
        // The list input is optional, so an unconnected input reaches Solve as an empty list and
        // falls back to GitHub.
        pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter("Directories", "Directories",  "Directories",  GH_ParamAccess.list);
        pManager.AddTextParameter("Templates",   "Templates",    "Templates found from folders", GH_ParamAccess.list);
    }

    // ------------------------------------------------------------------ //
    // SOLVE – may add local‑folder templates, then rebuild the menu
    // ------------------------------------------------------------------ //
    protected override void Solve(IGH_DataAccess DA)
    {
        var rawDirs = new System.Collections.Generic.List<string>();
        DA.GetDataList(0, rawDirs);

        // ----------------------------------------------------------------
        // Build a *fresh* collection:
        //   • zero or more local folders already on disk
        //   • or the GitHub pseudo‑folder when no folder is given
        // ----------------------------------------------------------------
        var col = new TemplateCollection();
        // Each solve starts from an empty collection, so templates from earlier runs never
        // persist.
        col.Clear();                                  // wipe the defaults

        // Folders that do not exist are silently ignored; if none remain, the collection ends up
        // empty rather than falling back to GitHub.
        if (rawDirs.Count > 0)
        {
            foreach (string dir in  rawDirs.Where(f => Directory.Exists(f)).ToList())
            {               
                col.Add(dir);             
            }
            col.SyncTemplateFolders();
        }
        else
        {
            // If no local folders are configured we still want the GitHub
            // “folder” populated, because UI handler expects *some* dictionary.
            Task.Run(async () => await col.LoadGitHubTemplatesAsync()).Wait();
        }

        // Replacing the field here makes both the button menu and the outputs use this solve's
        // collection.
        _activeCollection = col;           // archive for the UI button
        _templatesMenu    = CreateTemplatesMenu(_activeCollection);

        // Outputs:
        DA.SetDataList(0, _activeCollection.AllTemplates().Select(x=>x.Contains("://") ? x.Substring(0, x.LastIndexOf('/')) : Path.GetDirectoryName(x)).Distinct());
        DA.SetDataList(1, _activeCollection.AllTemplates());
    }

    // ------------------------------------------------------------------ //
    // UI sub‑menus
    // ------------------------------------------------------------------ //
 private ToolStripDropDownMenu CreateTemplatesMenu(TemplateCollection collection)
        {
            var dropDown = new ToolStripDropDownMenu();
            foreach (var folder in collection.Keys)
            {
                // Null or empty folders get no submenu. If every folder is empty, a disabled
                // placeholder item is shown instead.
                if (collection[folder] != null && collection[folder].Count > 0)
                    dropDown.Items.Add(CreateFolderStripMenuItem(folder, collection[folder]));
            }
            if (dropDown.Items.Count == 0)
                Menu_AppendItem(dropDown, "No Templates Found").Enabled = false;
            return dropDown;
        }

        private ToolStripMenuItem CreateFolderStripMenuItem(string folder, System.Collections.Generic.List<Template> templates)
        {
            string rootName;
            // URL keys and the GitHub pseudo-folder share a single display name; local folders
            // show their directory name.
            if (folder.StartsWith("http") || folder == "GitHub Templates")
                rootName = "GitHub Templates";
            else
                rootName = new DirectoryInfo(folder).Name;

            var rootMenuItem = new ToolStripMenuItem(rootName);
            foreach (var tmpl in templates)
            {
                var menuItem = Menu_AppendItem(rootMenuItem.DropDown, tmpl.Name, (s, e) =>
                {
                    // The template is read back from the menu item's Tag, which is set just after
                    // the item is created.
                    var selectedTemplate = (Template)((s as ToolStripDropDownItem).Tag);
                    if (selectedTemplate.IsRemote)
                    {
                        string localTemp = DownloadRemoteTemplate(selectedTemplate.FilePath);
                        if (!string.IsNullOrEmpty(localTemp))
                        {
                            this.ImportGHDocument(localTemp);
                        }
                    }
                    else
                    {
                        this.ImportGHDocument(selectedTemplate.FilePath);
                    }
                    // Expiring the solution re-runs Solve after the import so outputs and the menu
                    // are rebuilt.
                    ExpireSolution(true);
                });
                menuItem.Tag = tmpl;
                menuItem.ToolTipText = tmpl.FilePath;
            }
            return rootMenuItem;
        }

        /// <summary>
        /// Blocking download into the temp folder under the template's file name, so a repeated name
        /// overwrites the earlier copy. On any failure the user sees a message box and the method
        /// returns null.
        /// </summary>
        private string DownloadRemoteTemplate(string url)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var response = client.GetAsync(Prisarix.Core.Process.DataServer.Map(url)).Result;
                    response.EnsureSuccessStatusCode();
                    var bytes = response.Content.ReadAsByteArrayAsync().Result;
                    string localTemp = Path.Combine(Path.GetTempPath(), Uri.UnescapeDataString(Path.GetFileName(url)));
                    File.WriteAllBytes(localTemp, bytes);
                    return localTemp;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Failed to download template: " + ex.Message);
                return null;
            }
        }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_TemplateComponent;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override System.Guid ComponentGuid => new System.Guid("BFCBFE11-2AA5-459C-9DDF-C4E37A50A481");
}
