/*
 * Turns Prisarix location blocks, a street network and optional transit into trips, or reloads
 * trips from disk, inside a Grasshopper component. Solve copies its inputs into static fields and
 * passes the blocks, networks and origin straight to the outputs. It only goes further when the
 * Calibration toggle is on. Then it either reads an existing trip file, or opens a modal progress
 * dialog that calls the static Run, which reads those same static fields to run the OD simulation
 * and the travel flow. Because the fields are static, every instance shares them, and Run and
 * RunTravelFlowOnly see whatever the latest Solve left there. A second component turns a sparse
 * voxel grid into one mesh of boxes.
 */
using Eto.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Solve prepares the shared static run state, and the static Run does the heavy computation
    /// inside a progress dialog.
    /// </summary>
    public class PrisarixSimulationEngineComponent : GH_BeautifulComponent
    {
        public PrisarixSimulationEngineComponent() : base(
            Key.PrisarixPalnningEngineName,
            Key.PrisarixPalnningEngineName,
            Key.PrisarixPalnningEngineName,
            PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        {
            // When the bin folder exists, the dropdown choices become the python folder key
            // instead of the install option. They are static, so every later instance sees them.
            if (Directory.Exists(PrisarixPath.Bin))
            {
                options = new[] { Key.PrisarixPythonFolder };
            }
        }

        /// <summary>
        /// Static run state, written by Solve and read by Run and RunTravelFlowOnly. It lasts
        /// across solutions and is shared by every instance of the component.
        /// </summary>
        private static List<Location> dataPrisarix = new List<Location>();
        private static StreetNetwork dataStreet = new StreetNetwork();
        private static TransitNetwork dataTransit = new TransitNetwork();
        private static PrisarixODMatrix dataODMatrix = new PrisarixODMatrix();

        /// <summary>
        /// Solve builds these paths from the bin folder and the UTM zone of the world origin.
        /// </summary>
        private static string destinationNetworkFileName = string.Empty;
        private static string originNetworkFileName = string.Empty;
        private static string transitFeedFileName = string.Empty;
        private static string _transitStopFileName = string.Empty;
        private static string _transitTagFileName = string.Empty;

        private static bool solveShortestPath = true;
        /// <summary>
        /// Both stay -1 until Solve maps the chosen season and weekday to indices.
        /// </summary>
        private static int dataSeason = -1;
        private static int dataWeekday = -1;
        private static bool pythonEnviromentExist = true;

        private static List<int> dataModes = new List<int>();
        private static bool _debug = false;
        private static bool _purgeQuality = true;
        private static ODCalibration calibration = null;

        // solver toggles
        private static bool modeSubstitution = false;
        private static bool multimodalSolver = true;
        private static bool imperfectCognitionSolver = true;
        private static List<int> dataTripPeriod = new List<int>();
        private static List<int> modesCalibration = new List<int>();

        /// <summary>
        /// Choices for the python environment dropdown; the constructor may replace them.
        /// </summary>
        private static string[] options = new[] { Key.InstallPythonEngine };
        /// <summary>
        /// Trips from the latest load or run, which RunTravelFlowOnly feeds back into the travel
        /// flow.
        /// </summary>
        private static List<Trip> loadTrips = new List<Trip>();

        /// <summary>
        /// Solve reads inputs by index (0 directory through 19 Calibration), and the Optional flags
        /// below are also set by number. Adding or moving a parameter shifts every later index.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Directory", "Directory", "Choose the output directory to store lots and trips.", GH_ParamAccess.item, Key.DefaultDirectory);
            pManager.AddTextParameter("File Name", "File Name", "Input the name of trip file.  Sample Names: 'testID'", GH_ParamAccess.item);
            pManager.AddParameter(new BlockParam(), "Prisarix Location", "UL", "Prisarix Locations", GH_ParamAccess.list);
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new PublicTransitNetworkParam());
            // Index 4 is the transit network, so it may be left unconnected.
            pManager[4].Optional = true;
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddParameter(new SeasonParam(this, Key.SeasonOptions.Take(4).ToList(), false, Key.SeasonOptions[1]));
            pManager.AddParameter(new WeekdayParam(this, Key.WeekdayOptions.Take(2).ToList(), false, Key.WeekdayOptions[1]));
            pManager.AddParameter(new TimeOfDayParam(this, Key.TimeOfDayOptions.Last(), true));
            pManager.AddParameter(new ModeParam(this, Key.ModeOptions.Last(), null, true, null, false), "Mode", "M", "Select Travel Mode for SIMULATION or CALIBRATION.\nPlease use travel behaviour component giving feedback to demand model.", GH_ParamAccess.list);
            // Index 9 is the mode list. Leaving it empty turns shortest path solving off in Solve.
            pManager[9].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Mode Substitution", "Mode Substitution", "Allow mode substitution.", this, false));
            pManager.AddParameter(new GH_ToggleParam("MultiModal Solver", "MultiModal Solver", "Allow multiple transportation to solve path (experimental).", this, true));
            pManager.AddParameter(new GH_ToggleParam("Solver Imperfect Cognition", "Imperfect Cognition", "Slightly randomize route outcome to replicate human cognition.", this, false));
            pManager.AddNumberParameter("Represent Population", "Scale", "How many population does one individual agent represent (suggested at 10 in dense city).", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Agent Sampling per Block", "Sample Size", "Agent sampling per block (suggested range between 100 to 1000).", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Generate Trips in Period", "Trip Period", "Generate recursive trips at designated period. The period should be at least larger than one hour.", GH_ParamAccess.list);
            // Index 15 is the integer list that Solve reads as block indices to skip.
            pManager[15].Optional = true;
            pManager.AddParameter(new GH_DropdownParam(
                options, "Python Environment", "PyEnv",
                "Install a new python environment for Prisarix?",
                this, null, options.First(),
                null, false, null, null, false, false,
                GH_ParamAccess.item, false, true, false));
            pManager.AddParameter(new GH_ToggleParam("Save Trips", "Save Trips", "Save Trips Data to Designated Directory", this, true));
            pManager.AddParameter(new GH_ToggleParam("Skip Geometry", "Skip Geometry", "Skip Geometric Outputs.", this, false));
            pManager.AddParameter(new GH_ToggleParam("Calibration", "Calibration", "Run the routing engine as a persona-conditioned ABM calibration pass. Traveler agents are sampled per block, each carrying a demographic persona root that subdivides only when a new behavioural attribute is observed. Historical trips must first be ingested through Utility > Import OD.", this, false));
        }

        /// <summary>
        /// Solve writes outputs by index: 0 trips, 1 locations, 2 street network, 3 transit
        /// network, 4 coordinate reference.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), "Prisarix Trip", "Prisarix Trip", "Prisarix Trip", GH_ParamAccess.list);
            pManager.AddParameter(new BlockParam(), "Prisarix Locations", "Prisarix Locations", "Prisarix Locations", GH_ParamAccess.list);
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new PublicTransitNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            // The shared state is reset first. The street network becomes null, so a missing
            // street input is caught below. Transit becomes an empty network, so an unconnected
            // optional input carries nothing over from the previous solution.
            dataPrisarix.Clear();
            dataStreet = null;
            dataTransit = new TransitNetwork();
            dataModes.Clear();
            modesCalibration.Clear();
            calibration = null;

            string outDir, fileName, utmZone, season, weekday;
            List<int> skipIndices;
            List<string> tripPeriods, modes;
            outDir = string.Empty;
            fileName = string.Empty;
            utmZone = string.Empty;
            bool savingOutput = false, performCalibration = false;
            season = string.Empty;
            weekday = string.Empty;
            double agentRepresent = 10.0, agentPerBlock = 100.0;
            skipIndices = new List<int>();
            tripPeriods = new List<string>();
            modes = new List<string>();
            bool overwrite = false;
            WorldOrigin worldOrigin = null;

            // Retrieve inputs
            DA.GetData(0, ref outDir);
            DA.GetData(1, ref fileName);
            DA.GetDataList(2, dataPrisarix);
            DA.GetData(3, ref dataStreet);
            DA.GetData(4, ref dataTransit);
            DA.GetData(5, ref worldOrigin);
            DA.GetData(6, ref season);
            DA.GetData(7, ref weekday);
            DA.GetDataList(8, tripPeriods);
            // GetDataList returns false when nothing is connected. In that case no modes are
            // parsed and dataModes stays empty from the reset.
            if (!DA.GetDataList(9, modes)) solveShortestPath = false;
            else
            {
                solveShortestPath = true;
                dataModes = Key.ParseModeIndices(modes);
            }
            DA.GetData(10, ref modeSubstitution);
            DA.GetData(11, ref multimodalSolver);
            DA.GetData(12, ref imperfectCognitionSolver);
            // These write global Key settings, so they change sampling for every later run, not
            // only this component.
            if (DA.GetData(13, ref agentRepresent)) Key.AGENT_REPRESENT_POPULATION = agentRepresent;
            if (DA.GetData(14, ref agentPerBlock)) Key.MAX_AGENT_SAMPLE_PER_BLOCK = agentPerBlock;
            // The integer list at input 15 is read as the indices of blocks that should not
            // generate travellers.
            DA.GetDataList(15, skipIndices);
            utmZone = worldOrigin?.Utm ?? utmZone;
            DA.GetData(17, ref savingOutput);
            // Saving recomputes, so a saved file never comes from an earlier load.
            overwrite = savingOutput;
            DA.GetData(19, ref performCalibration);

            LabelUI.SetLabel(this, Key.CurrentWorkingJob + fileName);

            // Pass-through outputs are set before the Calibration check, so downstream components
            // get them even when no trips are made. Transit is output only when it has content.
            DA.SetData(4, worldOrigin);
            DA.SetDataList(1, dataPrisarix);
            DA.SetData(2, dataStreet);
            if (!dataTransit.IsEmpty) DA.SetData(3, dataTransit);

            // Everything below runs only with Calibration on and a street network present.
            if (!performCalibration) { return; }
            if (dataStreet is null) { Warning(Key.StreetNetworkInputError); return; }

            dataTripPeriod = Key.ParseTimeOfDayIndices(tripPeriods);
            // Every block's GenerateTraveler flag is reset on each solution, and skip indices
            // outside the list match nothing. Example: with 3 blocks and skip list {0, 2}, only
            // block 1 generates travellers.
            for (int i = 0; i < dataPrisarix.Count; i++)
            {
                if (skipIndices.Contains(i)) dataPrisarix[i].GenerateTraveler = false;
                else dataPrisarix[i].GenerateTraveler = true;
            }
            if (dataPrisarix.Count == 0) { Warning(Key.BlockInputError); return; }

            // The trip file path is the output directory plus the file name with the trip
            // extension added, e.g. testID becomes testID plus that extension inside outDir.
            var targetPath = Path.Combine(outDir, fileName + Key.TRIPS_EXTENSION);

            // Network and transit feed file names are formatted with the UTM zone and placed in
            // the bin folder.
            destinationNetworkFileName = Path.Combine(PrisarixPath.Bin, String.Format(Key.RoadNetworkDestinationFileName, utmZone));
            originNetworkFileName = Path.Combine(PrisarixPath.Bin, String.Format(Key.RoadNetworkOriginFileName, utmZone));
            transitFeedFileName = Path.Combine(PrisarixPath.Bin, String.Format(@Prisarix.Core.Data.Key.GTFSFeedFileName, utmZone));
            string _tsf = String.Format(@Prisarix.Core.Data.Key.GTFSStopFileName, utmZone);
            string _ttf = String.Format(@Prisarix.Core.Data.Key.GTFSTagFileName, utmZone);
            _transitStopFileName = System.IO.Path.Combine(PrisarixPath.Bin, _tsf);
            _transitTagFileName = System.IO.Path.Combine(PrisarixPath.Bin, _ttf);

            // The season index is 1-based, so an unknown season gives 0. The weekday index is
            // isWeekday (weekend 0, weekday 1), so an unknown weekday gives -1.
            dataSeason = Key.SeasonOptions.IndexOf(season) + 1;
            dataWeekday = Key.WeekdayOptions.IndexOf(weekday);

            // With Save Trips off and a file already at targetPath, trips are read back against
            // the current blocks instead of being simulated. As on the computed path, trips
            // without leg modes are dropped.
            if (!overwrite && File.Exists(targetPath))
            {
                loadTrips = TripExtension.LoadFromFile(targetPath, dataPrisarix);
                loadTrips = loadTrips.Where(o => o.AllLegMode != null).ToList();
                DA.SetDataList(0, loadTrips);
                Utility.UpdateEtoProgressBar(1);
                return;
            }

            // Run compute heavy task
            HandleEto.HandleEtoPlatform();
            // ShowModal blocks until Run returns. Run reads the static fields set above, so they
            // must all be assigned before this point.
            var runner = new ProgressDialog<(List<Trip> exactTrip, List<Trip> simulatedTrip)>(Run);
            runner.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
            (List<Trip> exactTrip, List<Trip> simulatedTrip) outputs = runner.Output;

            // Run hands back an empty simulated list, so loadTrips ends up holding the exact
            // trips. Only trips with AllLegMode set are kept, and that same filtered list is what
            // gets saved.
            var exactTrips = outputs.exactTrip;
            loadTrips = outputs.simulatedTrip;
            loadTrips.AddRange(exactTrips);
            loadTrips = loadTrips.Where(o => o.AllLegMode != null).ToList();

            DA.SetDataList(0, loadTrips);
            // Progress reaches 0.9 before saving and 1 after it.
            Utility.UpdateEtoProgressBar(0.9);

            if (savingOutput)
            {
                TripExtension.SaveToFile(loadTrips, targetPath);
            }
            Utility.UpdateEtoProgressBar(1);
        }

        protected override Bitmap Icon => Properties.Resources.PrisarixSimulationEngine;

        public override Guid ComponentGuid => new Guid("D83004F2-0DB4-45FC-A3BF-E6EDF50C9C86");

        /// <summary>
        /// Reruns only the travel flow, on the trips kept from the last Solve, using the shared
        /// networks and modes. Solve must have run first so these fields are filled.
        /// </summary>
        public static List<Trip> RunTravelFlowOnly(CancellationToken ct)
        {
            return SimulateTravelFlow.Run(ct, loadTrips, dataPrisarix, dataStreet, dataTransit,
                dataModes, modeSubstitution, dataTripPeriod, pythonEnviromentExist, null);
        }

        /// <summary>
        /// Runs the OD simulation and routing steps of Core's simulation engine, which itself
        /// returns only the OD matrix and travel flow; the routed trips, followed by their walking
        /// legs to and from transit stops, are the exact trips and no further simulated trips are made.
        /// </summary>
        public static (List<Trip>, List<Trip>) Run(CancellationToken ct)
        {
            List<Trip> simulatedTrip = new List<Trip>();
            // stateName is derived from the blocks and handed to ODSimulation.
            OnnxExtensions.OnnxNameFromBlocks(dataPrisarix, out var stateName);
            // The OD step's trips arrive through rawTrips, and the travel flow result is then
            // appended to that same list.
            ODSimulation.Run(ct, dataPrisarix, dataSeason, dataWeekday, false,
                PrisarixPath.Bin, Path.Combine(PrisarixPath.Bin, Key.PRISARIX_ONNX_MODEL_FILENAME_MODEDURATION), calibration,
                true, false, false, dataTripPeriod, new List<int>(), stateName, out var rawTrips);
            rawTrips.AddRange(SimulateTravelFlow.Run(ct, rawTrips, dataPrisarix, dataStreet, dataTransit,
                dataModes, multimodalSolver, dataTripPeriod, false, calibration));
            return (rawTrips, simulatedTrip);
        }
    }

    /// <summary>
    /// Turns a sparse voxel grid into a single mesh with one box per voxel.
    /// </summary>
    public class VoxeltoBox_Component : GH_Component
    {
        public VoxeltoBox_Component() : base(
          Key.VoxeltoBoxName,
          Key.VoxeltoBoxName,
          Key.VoxeltoBoxDescription,
          PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Voxel Grid", "VoxelGrid", "Create a voxel grid using Prisarix MASSING Fitting Components.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Getlob Mesh", "Getlob Mesh.", "Getlob Mesh", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SparseVoxelGrid voxelGrid = null;

            // Nothing is output when the grid input is missing.
            if (!DA.GetData(0, ref voxelGrid))
            { return; }

            Mesh UnifiedAttribMesh = Voxels_to_UnifiedMesh(voxelGrid.Voxels.Values.ToList(), voxelGrid.VoxelSize);

            DA.SetData(0, UnifiedAttribMesh);
        }

        /// <summary>
        /// Gives voxel counts per axis: the bounding box diagonal divided by the voxel size, made
        /// positive and rounded by Convert.ToInt32 (halves round to even). Example: diagonal (10,
        /// 3, 4) with size (2, 2, 2) gives {5, 2, 2}, because 1.5 rounds to 2.
        /// </summary>
        public int[] getIJKmax(BoundingBox ZBBox, Vector3d VSize)
        {
            int[] answer = {
                 Convert.ToInt32(Math.Abs(ZBBox.Diagonal.X / VSize.X)),
                 Convert.ToInt32(Math.Abs(ZBBox.Diagonal.Y / VSize.Y)),
                 Convert.ToInt32(Math.Abs(ZBBox.Diagonal.Z / VSize.Z))
             };

            return answer;
        }

        /// <summary>
        /// Each voxel becomes an axis-aligned cube of edge VSize centred on its Center, with one
        /// face per side. All cubes are appended into one mesh, so an empty list gives an empty
        /// mesh.
        /// </summary>
        public Mesh Voxels_to_UnifiedMesh(List<Voxel> VoxelPoints, float VSize)
        {
            Mesh discountMesh = new Mesh();

            var _xs = VSize / 2;
            var _ys = VSize / 2;
            var _zs = VSize / 2;

            for (int i = 0; i < VoxelPoints.Count; i++)
            {
                // Box
                var p000 = new Point3d((double)VoxelPoints[i].Center.X, (double)VoxelPoints[i].Center.Y, (double)VoxelPoints[i].Center.Z);
                // Corners run counter-clockwise on the bottom (z minus half) starting at (-x, -y),
                // then the same order on the top (z plus half). Example: centre (0,0,0) with size
                // 2 spans (-1,-1,-1) to (1,1,1).
                Mesh mesh1 = Mesh.CreateFromBox(new Point3d[8]{p000 - new Vector3d(_xs, _ys, _zs),
                                                               p000 - new Vector3d(-_xs, _ys, _zs),
                                                               p000 - new Vector3d(-_xs, -_ys, _zs),
                                                               p000 - new Vector3d(_xs, -_ys, _zs),
                                                               p000 + new Vector3d(-_xs, -_ys, _zs),
                                                               p000 + new Vector3d(_xs, -_ys, _zs),
                                                               p000 + new Vector3d(_xs, _ys, _zs),
                                                               p000 + new Vector3d(-_xs, _ys, _zs)
                                                                 }, 1, 1, 1);
                discountMesh.Append(mesh1);
            }
            return discountMesh;
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("8536EF8D-7122-43EE-A8FD-1C893F25877E");
    }


}
