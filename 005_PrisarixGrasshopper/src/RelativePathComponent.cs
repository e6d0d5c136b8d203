/*
 * Outputs the folder of the saved Grasshopper document, or a path inside it when a file name is
 * given, and re-solves whenever the document's file path changes. AddedToDocument subscribes
 * OnPathChanged to the document's FilePathChanged event and RemovedFromDocument unsubscribes it,
 * so the output follows a save-as.
 */
using System;
using Prisarix.UserAuth;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Prisarix.Grasshopper
{
    public class RelativePathComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public RelativePathComponent() : base("Relative Path", "Relative Path", "Get the directory/file path relative to this gh file." +
            "Before using this component, this gh file needs to be saved locally.", PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Name", "File Name", "File Name", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Directory/File Path", "Directory/File Path", "The directory or file path relative to this gh file.");
        }
        protected override void Solve(IGH_DataAccess DA)
        {
            // An unsaved document has no path, so a warning is shown and no output is set.
            string docPath = OnPingDocument().FilePath;
            if (string.IsNullOrEmpty(docPath)) { Warning("Document path is empty"); return; }
            string directoryPath = System.IO.Path.GetDirectoryName(docPath);
            if (string.IsNullOrEmpty(directoryPath)) { Warning("Document directory could not be found"); return; }
            string fileName = string.Empty;
            // The optional name is joined with Path.Combine, so an absolute name replaces the
            // folder entirely.
            if (DA.GetData(0, ref fileName))
                directoryPath = System.IO.Path.Combine(directoryPath, fileName);

            DA.SetData(0, directoryPath);
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            if (document != null)
                document.FilePathChanged += OnPathChanged;
        }
        /// <summary>
        /// Expiring with a recompute updates the output as soon as the document is saved to a new
        /// location.
        /// </summary>
        public void OnPathChanged(object sender, GH_DocFilePathEventArgs args)
        {
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Unsubscribing stops the document from expiring a component that is no longer in it.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
            if (document != null)
                document.FilePathChanged -= OnPathChanged;
        }

        #region icon
        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_RelativePathComponent;
        public override Guid ComponentGuid => new Guid("{26183C0B-BE12-4F5D-9004-FF27EB4718C0}");
        #endregion
    }
}
