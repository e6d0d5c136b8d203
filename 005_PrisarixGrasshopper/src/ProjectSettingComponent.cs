/*
 * Produces a PrisarixProjectSetting by one of two paths. The canvas button opens a modal setup
 * dialog on the UI thread, then loads and deletes the JSON settings file the dialog leaves in its
 * chosen folder. Alternatively, a JSON text input supplies folder, granularity, bounds and layers;
 * RunSetup then downloads or reuses cached data for each requested layer and writes a fresh
 * settings file. The component's fields carry these values and the loaded setting between the
 * button handler and later solves, so SolveInstance outputs whatever setting was produced last.
 * Every solve first requires a stored, unexpired login token.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ProjectSetup;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Core.Process;
using Rhino.UI;
using Prisarix.UserAuth;
using System.Text.Json;

namespace Prisarix.Grasshopper
{
    public class ProjectSettingComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// The text fields default to the string "null" rather than a null reference; the button
        /// handler restores these same defaults before each dialog run.
        /// </summary>
        string inputFolder = "null";
        string inputFileNameStr = "null";
        string inputGran = "null";
        string inputBoundString = "null";
        string inputLayerString = "osm"; // comma-separated
        /// <summary>
        /// Holds the dialog's download errors, read when the dialog closes and reported as warnings
        /// on each later solve until the next dialog run clears it.
        /// </summary>
        List<string> capturedErrors = null;
        /// <summary>
        /// The last loaded or generated setting, which SolveInstance outputs; it stays null until
        /// one load or setup succeeds.
        /// </summary>
        PrisarixProjectSetting projectSetting = null;
        public ProjectSettingComponent()
          : base("Project Setting", "Project Setting", "Project Setting", PrisarixDefault.Category, PrisarixDefault.SubCategoryDownloadImport)
        {
            ButtonUI.SetButtonText(this, "Run Setup App");
            ButtonUI.SetButtonClickHandler(this, ButtonClickHander);
        }

        /// <summary>
        /// Shows the setup dialog, then reads the settings JSON saved as
        /// folder/name_project_setting.json. The file is deleted right after reading, so each such
        /// file is consumed only once.
        /// </summary>
        void RunUISetupApp()
        {
            // The run id is the UTC time to the minute followed by a new GUID, and it is handed to
            // the dialog.
            var runId = DateTime.UtcNow.ToString("yyyyMMdd_HHmm_");
            runId += Guid.NewGuid().ToString();
            capturedErrors = null;

            RhinoApp.InvokeOnUiThread(new Action(() => {
                try
                {
                    var downloadForm = new MainForm(runId);
                    downloadForm.Resizable = true;

                    // The error list is copied into a field so SolveInstance can still report it
                    // after the dialog is gone.
                    downloadForm.Closing += (s, args) => {
                        // capture values from UI thread only
                        capturedErrors = downloadForm.DownloadErrors?.ToList();
                    };

                    downloadForm.Closed += (s, args) => {
                        // Closing the dialog schedules a re-solve, so the newly loaded setting and
                        // the captured errors reach the output.
                        RhinoApp.InvokeOnUiThread(new Action(() => ExpireSolution(true)));
                    };

                    downloadForm.ShowModal(RhinoEtoApp.MainWindow);

                    // Folder and file name are read after ShowModal returns, and they are the only
                    // dialog results the JSON read below depends on.
                    inputFolder = downloadForm.Folder;
                    inputFileNameStr = downloadForm.FileNameStr;
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine("Dialog crashed: " + ex?.ToString());
                }
            }));

            // If the dialog threw or was dismissed, the folder and name may still be "null", and
            // the read below then fails; nothing is loaded in that case.
            try
            {
                string jsonPath = Path.Combine(inputFolder, inputFileNameStr + "_project_setting.json");

                string jsonContent = File.ReadAllText(jsonPath);
                File.Delete(jsonPath);

                projectSetting = new PrisarixProjectSetting(jsonContent);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Project setting not loaded: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns the field values set from the JSON input into typed arguments for
        /// ProcessDownloads.
        /// </summary>
        void RunSetup()
        {
            var runId = DateTime.UtcNow.ToString("yyyyMMdd_HHmm_") + Guid.NewGuid().ToString();

            // Layer names are trimmed, empty entries are dropped, and names are matched
            // case-insensitively; for example " OSM, climate,," becomes {OSM, climate}.
            HashSet<string> layers = (inputLayerString ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            string[] splitBoundaryString = inputBoundString.Split(',');
            // Fewer than four comma-separated parts, such as the default text "null", end the run
            // with an error; any parts after the fourth are ignored.
            if (splitBoundaryString.Length < 4)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid boundary string");
                return;
            }

            // The parts are read in the order top, bottom, right, left, and each must be a number
            // in invariant-culture format.
            double top = double.Parse(splitBoundaryString[0], System.Globalization.CultureInfo.InvariantCulture);
            double bottom = double.Parse(splitBoundaryString[1], System.Globalization.CultureInfo.InvariantCulture);
            double right = double.Parse(splitBoundaryString[2], System.Globalization.CultureInfo.InvariantCulture);
            double left = double.Parse(splitBoundaryString[3], System.Globalization.CultureInfo.InvariantCulture);

            ProcessDownloads(inputFolder, inputGran, top, bottom, right, left, layers, runId);

        }

        /// <summary>
        /// Downloads or reuses the data for each requested layer, one layer after another, and then
        /// writes the resulting project setting. A failing layer only adds a warning, so later
        /// layers and the settings file still go ahead.
        /// </summary>
        void ProcessDownloads(string folder, string granularity,
            double top, double bottom, double right, double left,
            HashSet<string> layers, string runId
            )
        {
            string boundString = $"{top},{bottom},{right},{left}";

            // Every cached file name starts with this path, built from the bounds and granularity,
            // so a later run over the same area and granularity finds the files of an earlier one.
            string locationFilePath = Path.Combine(folder, boundString + "_" + granularity);

            WorldOrigin wo = new WorldOrigin(left, bottom, right);

            string osmFileName = string.Empty;
            string climateFileName = string.Empty;
            string blockFileName = string.Empty;
            string elevationFileName = string.Empty;
            var overtureFileName = string.Empty;

            if (layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_OSM))
            {
                try
                {
                    bool osmObjExists = File.Exists(locationFilePath + Key.OSM_EXTENSION);
                    bool pbfExists = File.Exists(locationFilePath + Key.OSM_PBF_EXTENSION);

                    // An existing OSM file is preferred over an existing PBF file, and either one
                    // skips downloading.
                    if (osmObjExists)
                        osmFileName = locationFilePath + Key.OSM_EXTENSION;
                    else if (pbfExists)
                        osmFileName = locationFilePath + Key.OSM_PBF_EXTENSION;
                    else
                    {
                        // The small download is tried first; if it fails, its output file is
                        // deleted before the full download with progress is run.
                        bool success = DownloadOsm.TryDownloadSmall(locationFilePath, top, bottom, right, left, out osmFileName);

                        if (!success)
                        {
                            File.Delete(osmFileName);
                            osmFileName = DownloadOsm.Run(new CancellationToken(), new Core.ProgressBar(), 0.2, locationFilePath, top, bottom, right, left);
                        }
                    }
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "OSM Download failed: " + e.Message);
                }
            }

            if (layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_CLIMATE))
            {
                try
                {
                    // Climate data is fetched on every run that requests this layer, with no cache
                    // check here, using a CSV embedded in the core assembly.
                    DownloadClimate.Run(new CancellationToken(), new Core.ProgressBar(), 0.1, folder, Utility.GetEmbeddedResourceStream("Prisarix.Core.Resources.USA_TMYx_EPW.csv"), top, bottom, right, left, out climateFileName);
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Climate Download failed: " + e.Message);
                }
            }

            if (layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_CENSUS))
            {
                try
                {
                    blockFileName = locationFilePath + Key.BLOCK_EXTENSION;

                    List<Location> blocks;

                    // A saved file may lack the extra metadata, so with both the OSM and the climate
                    // files the blocks are downloaded and enriched again.
                    if (File.Exists(blockFileName) && (String.IsNullOrEmpty(osmFileName) || String.IsNullOrEmpty(climateFileName)))
                    {
                        using (var file = File.OpenRead(blockFileName))
                        {
                            blocks = ProtoBuf.Serializer.Deserialize<List<Location>>(file);
                        }
                    }
                    else
                    {
                        blocks = DownloadBlocks.Run(top, bottom, right, left, folder, granularity);

                        // Without both the OSM and the climate files, the blocks are saved without
                        // the extra metadata.
                        if (!String.IsNullOrEmpty(osmFileName) && !String.IsNullOrEmpty(climateFileName))
                        {
                            // The model file is looked up in a Resources folder beside the
                            // assembly that contains this component.
                            var modelPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", Key.PRISARIX_ONNX_MODEL_FILENAME_TRAVELER);

                            ProcessBlocks.CompleteBlockMeta(blocks, folder,
                                osmFileName, modelPath, climateFileName, granularity, wo.Utm);
                        }

                        // The block list is written over any earlier file with protobuf, so a
                        // later run can read it back when OSM or climate data is missing.
                        using (var file = File.Create(blockFileName))
                        {
                            ProtoBuf.Serializer.Serialize(file, blocks);
                        }
                    }
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Blocks Download failed: " + e.Message);                    
                }
            }

            if (layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_ELEVATION))
            {
                try
                {
                    elevationFileName = locationFilePath + Key.ELEVATION_EXTENSION;

                    ElevationGrid elevationGrid;
                    // An existing elevation grid file is deserialized instead of downloading
                    // again.
                    if (File.Exists(elevationFileName))
                    {
                        using (var file = File.OpenRead(elevationFileName))
                        {
                            elevationGrid = ProtoBuf.Serializer.Deserialize<ElevationGrid>(file);
                        }
                    }
                    else
                    {
                        // The bounds tuple is ordered left, right, bottom, top for both the TIFF
                        // download and the grid build, and both use the same cell size constant.
                        string tiffPath = TiffExtensions.DownloadTiffFile.DownloadUsgs3DepTiffForBounds((left, right, bottom, top), 2.0, folder, Key.ELEVATION_GRID_CELL_SIZE);
                        elevationGrid = ElevationExtensions.BuildElevationGridFromTiff((left, right, bottom, top), Key.ELEVATION_GRID_CELL_SIZE, wo.Utm, tiffPath);

                        using (var file = File.Create(elevationFileName))
                        {
                            ProtoBuf.Serializer.Serialize(file, elevationGrid);
                        }
                    }
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Elevation Download failed: " + e.Message);
                }

            }

            if (layers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_OVERTURE))
            {
                try
                {
                    // The Overture file is downloaded only when it is missing; its existence alone
                    // counts as cached.
                    overtureFileName = locationFilePath + "_overture" + Key.PARQUET_EXTENSION;
                    if (!File.Exists(overtureFileName))
                    {
                        // This call takes left before right, unlike the other downloads in this
                        // method.
                        Overture.Download(
                            new Core.ProgressBar(),
                            0.15,
                            top, bottom, left, right,
                            overtureFileName);
                    }
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Overture Download failed: " + e.Message);
                }
            }

            try
            {
                // Paths stay empty for layers that were not requested.
                var ps = new PrisarixProjectSetting()
                {
                    Folder = folder,
                    Granularity = granularity,
                    Top = top,
                    Bottom = bottom,
                    Left = left,
                    Right = right,
                    OsmFilePath = osmFileName,
                    BlockFilePath = blockFileName,
                    ElevationFilePath = elevationFileName,
                    OvertureFilePath = overtureFileName,
                    CoordinateReference = wo,
                };

                string jsonString = ps.ToJson();
                // The settings are saved twice, next to the data files and as runId.json beside
                // the assembly; projectSetting changes only when both writes succeed.
                File.WriteAllText(locationFilePath + "_project_setting.json", jsonString);

                string? projectFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                File.WriteAllText(Path.Combine(projectFolder, runId + ".json"), jsonString);

                projectSetting = ps;
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to save project settings: " + e.Message);
            }

        }

        /// <summary>
        /// Resetting the fields and disconnecting input 0 stops a connected JSON input from running
        /// RunSetup on the next solve and replacing the dialog's result.
        /// </summary>
        void ButtonClickHander(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            inputFolder = "null";
            inputGran = "null";
            inputBoundString = "null";
            inputLayerString = "osm";
            projectSetting = null;

            Params.Input[0].RemoveAllSources();
            (Params.Input[0]).OnDisplayExpired(true);

            this.ExpirePreview(true);

            RunUISetupApp();
            // The solution is expired here once the dialog returns, and again from the dialog's
            // Closed handler.
            ExpireSolution(true);
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "Json", "Json", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Console output from this solve and the code it calls goes to the Rhino command line.
            Console.SetOut(RhinoApp.CommandLineOut);

            // A missing or expired token ends the solve with an error and no output, and the JSON
            // input is not read.
            var token = PrisarixAuth.TryLoadToken();
            if (token is null)
            {
                string msg = "No token found. Click the button to Login/Register.";
                Error(msg);
            }
            else if (PrisarixAuth.IsExpired(token))
            {
                string msg = $"Token expired on {token.ExpiresAtUtc:u}. Please Login/Register.";
                Error(msg);
            }
            else
            {
                // token is valid
                string jsonInput = string.Empty;
                // Without JSON input no download runs, and the setting last loaded from the
                // dialog, if any, is output.
                if (DA.GetData(0, ref jsonInput))
                {
                    var inputSetting = new PrisarixProjectSetting(jsonInput);

                    inputFolder = inputSetting.Folder;
                    inputGran = inputSetting.Granularity;
                    // Bounds are taken only when Top is a real value; otherwise inputBoundString
                    // keeps its previous text, which is "null" after a button click and then fails
                    // RunSetup's four-part check.
                    if (!Double.IsNaN(inputSetting.Top) && !Double.IsPositiveInfinity(inputSetting.Top))
                    {
                        inputBoundString = GeoProcessing.GetBoundString(inputSetting.Top, inputSetting.Bottom, inputSetting.Right, inputSetting.Left);
                    }

                    // Layer names are deduplicated case-insensitively and joined with commas; when
                    // none are given, only OSM is requested.
                    if (inputSetting.Layers is not null && inputSetting.Layers.Count > 0)
                    {
                        inputLayerString = String.Join(",", inputSetting.Layers.Distinct(StringComparer.OrdinalIgnoreCase));
                    }
                    else
                    {
                        inputLayerString = Prisarix.Core.Data.Key.PROJECTSETTING_DATA_LAYER_NAME_OSM;
                    }

                    RunSetup();
                }

                if (capturedErrors != null && capturedErrors.Count > 0)
                {
                    foreach (var err in capturedErrors)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, err);
                    }
                }

                // projectSetting can still be null here, for example after a failed setup, and is
                // output as it is.
                DA.SetData(0, projectSetting);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ProjectSettingComponent;

        public override Guid ComponentGuid => new Guid("97424642-ee79-4800-a3ff-45ecbb965dc7");

    }
}
