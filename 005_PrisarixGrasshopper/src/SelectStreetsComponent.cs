/*
 * Splits the curves of a street network into a selected set and a remaining "trimmed" set, and
 * outputs both with their metadata plus the coordinate reference passed through. SolveInstance
 * converts the network's ways to polylines only when the network's Guid changes, caches them in
 * streets, and rebuilds the mouse selector over them on every solve. The selection is kept as
 * street names. The menu handlers and Read fill selectedStreetNames, and Read also sets
 * menuSelectionActive so that the next solve rebuilds selectedStreets from those names once before
 * the flag is cleared. Write stores the names so the selection survives saving the document.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;
using Prisarix.Core.Engine;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    public class SelectStreetsComponent : GH_BeautifulComponent
    {
        public SelectStreetsComponent() : base(PrisarixLocalizeString.SelectStreetsName,
                PrisarixLocalizeString.SelectStreetsNickName, PrisarixLocalizeString.SelectStreetsDescription, PrisarixDefalut.Category, 
                PrisarixDefalut.SubCateogryCreateEdit) 
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary ;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        /// <summary>
        /// Guid of the network last converted; comparing against it lets SolveInstance skip
        /// reconverting and reattaching metadata for the same network on every solve.
        /// </summary>
        Guid streetGuid;
        List<PolylineCurve> streets;
        /// <summary>
        /// Curves currently chosen. It starts empty, so until something is selected every street is
        /// output as trimmed.
        /// </summary>
        List<PolylineCurve> selectedStreets=new();
        /// <summary>
        /// Null until the first solve, which is why SelectAll and DeselectAll return early when it
        /// is missing.
        /// </summary>
        HandleLineCurveMouseSelection<PolylineCurve> mouseSelector;

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(PrisarixLocalizeString.TrimmedStreetCurvesName,
                PrisarixLocalizeString.TrimmedStreetCurvesNickName,
                PrisarixLocalizeString.TrimmedStreetCurvesDescription, GH_ParamAccess.list);

            pManager.AddParameter(new MetadataParam(), PrisarixLocalizeString.TrimmedStreetMetadataName, PrisarixLocalizeString.TrimmedStreetMetadataNickName,
                PrisarixLocalizeString.TrimmedStreetMetadataDescription, GH_ParamAccess.list);

            pManager.AddCurveParameter(PrisarixLocalizeString.SelectStreetCurvesName,
                PrisarixLocalizeString.SelectStreetCurvesNickName,
                PrisarixLocalizeString.SelectStreetCurvesDescription, GH_ParamAccess.list);

            pManager.AddParameter(new MetadataParam(), PrisarixLocalizeString.SelectStreetMetadataName, PrisarixLocalizeString.SelectStreetMetadataNickName,
                PrisarixLocalizeString.SelectStreetMetadataDescription, GH_ParamAccess.list);

            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input 1 gives the UTM zone and transforms used to place the network's ways in Rhino
            // world coordinates.
            WorldOrigin worldOriginUTM = new WorldOrigin();
            DA.GetData(1, ref worldOriginUTM);

            (string utmZone, Rhino.Geometry.Transform utmToWorld, Rhino.Geometry.Transform worldToUTM) = PrisarixGhHelpers.GetUtmVector(worldOriginUTM);

            StreetNetwork streetNetwork = new StreetNetwork();

            DA.GetData(0, ref streetNetwork);

            // For an unchanged Guid the cached streets list is not reassigned, so curves held in
            // selectedStreets remain the same objects as those in streets.
            if (streetNetwork.Guid != streetGuid)
            {
                streetGuid = streetNetwork.Guid;
                (streets, List<Metadata> metadatas) = PrisarixGhHelpers.ExtractWaysToRhinoCurves(streetNetwork.RouterDb, utmZone, utmToWorld, streetNetwork.ExtractedMeta);
                for (int i = 0; i < streets.Count; i++)
                {
                    // Clears the dictionary and stores the curve's own metadata under METADATA_GH,
                    // where GetMetadata and the name lookups read it.
                    PrisarixGhHelpers.AttachMetadata(streets[i], metadatas[i]);
                }
            }

            // Rebuilt on each solve from the current streets, passing each curve's point at half
            // its length alongside the curves.
            mouseSelector = new HandleLineCurveMouseSelection<PolylineCurve>(streets,
                    streets.Select(x => x.PointAtNormalizedLength(0.5)).ToList());

            List<Curve> returnCurves;
            List<Metadata> returnMetadatas;
            List<Curve> trimmedCurves;

            // Runs only after Read. A street is selected when its Key.Name is among the saved
            // names, and a street without a name never is; the selector's per-curve flags are set
            // to the same result so the mouse selection agrees.
            if (menuSelectionActive && selectedStreetNames != null)
            {
                HashSet<string> inputStreetsNameHashSet = selectedStreetNames.ToHashSet();

                selectedStreets = streets.Where(x =>
                {
                    if(x.TryGetString(Key.Name, out string name))
                    {
                        return inputStreetsNameHashSet.Contains(name);
                    }
                    return false;
                }).ToList();

                mouseSelector.selectedEdges = streets.ToDictionary(k => k, v => v.TryGetString(Key.Name, out string name) && inputStreetsNameHashSet.Contains(name));
            }

            // Cleared on every solve, so later solves keep selectedStreets as the menu or mouse
            // left it instead of rebuilding it from names.
            menuSelectionActive = false;

            // Matching is by name, not by curve. Example: if two segments are both named "X" and
            // only one is selected, both drop out of the trimmed output while only the selected
            // one is returned.
            List<string> currentStreetNames = selectedStreets.Select(x => x.GetString(Core.Data.Key.Name)).ToList();

            trimmedCurves = streets.Where(x => !currentStreetNames.Contains(x.GetString(Core.Data.Key.Name))).Select(k => k as Curve).ToList();
            returnCurves = selectedStreets.Select(k => k as Curve).ToList();
            returnMetadatas = selectedStreets.Select(k => k.GetMetadata()).ToList();

            List<Metadata> trimmedMetadatas = trimmedCurves.Select(x => x.GetMetadata()).ToList();

            // Outputs: trimmed curves and their metadata, selected curves and their metadata, then
            // the coordinate reference unchanged.
            DA.SetDataList(0, trimmedCurves);
            DA.SetDataList(1, trimmedMetadatas);
            DA.SetDataList(2, returnCurves);
            DA.SetDataList(3, returnMetadatas);
            DA.SetData(4, worldOriginUTM);


        }

        /// <summary>
        /// Empties the selected curves whenever the base reports changed values; the next solve
        /// then returns every street as trimmed.
        /// </summary>
        protected override void ValuesChanged()
        {
            base.ValuesChanged();
            selectedStreets.Clear();
        }

        protected override Bitmap Icon => PrisarixIcons.MeasureStation;

        public override Guid ComponentGuid => new Guid(PrisarixGuid.SelectStreetsComponent);

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendItem(menu, PrisarixLocalizeString.ScMenuSelectAll, new EventHandler(SelectAll));
            Menu_AppendItem(menu, PrisarixLocalizeString.ScMenuDeselectAll, new EventHandler(DeselectAll));
            Menu_AppendItem(menu, PrisarixLocalizeString.ScMenuClearSelection, new EventHandler(ClearSelection));
        }

        /// <summary>
        /// Marks every edge in the selector, reads the selection back, and records the names so
        /// Write can save them. ExpireSolution(true) re-solves to output the new sets.
        /// </summary>
        void SelectAll(object sender, EventArgs e)
        {
            if (mouseSelector == null) return;
            mouseSelector.SelectAll();
            selectedStreets = mouseSelector.GetSelectedEdges().ToList();
            selectedStreetNames = selectedStreets.Select(x => x.GetString(Core.Data.Key.Name)).ToArray();
            ExpireSolution(true);
        }

        /// <summary>
        /// The selector is cleared, and selectedStreets is read back from the selector afterwards.
        /// </summary>
        void DeselectAll(object sender, EventArgs e)
        {
            if (mouseSelector == null) return;
            mouseSelector.SelectNone(selectedStreets);
            selectedStreets = mouseSelector.GetSelectedEdges().ToList(); 
            selectedStreetNames = selectedStreets.Select(x => x.GetString(Core.Data.Key.Name)).ToArray();
            ExpireSolution(true);
        }

        /// <summary>
        /// Empties both the curve list and the name array but leaves the selector's own per-curve
        /// flags as they were.
        /// </summary>
        void ClearSelection(object sender, EventArgs e)
        {
            selectedStreets.Clear();
            selectedStreetNames = new string[] { };
            ExpireSolution(true);
        }

        /// <summary>
        /// Set only by Read and cleared by the next solve, which uses it to rebuild the selection
        /// from selectedStreetNames.
        /// </summary>
        bool menuSelectionActive = false;
        string[] selectedStreetNames;

        public override bool Write(GH_IWriter writer)
        {
            // Saved as text, one JSON array of the selected names.
            if (selectedStreetNames != null)
                writer.SetString("NamesOfSelectedStreets", Newtonsoft.Json.JsonConvert.SerializeObject(selectedStreetNames));
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("NamesOfSelectedStreets"))
            {
                // The stored names are matched against Key.Name in SolveInstance.
                selectedStreetNames = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(reader.GetString("NamesOfSelectedStreets"));
            }
            // Set even when no names were stored; if selectedStreetNames is still null,
            // SolveInstance skips the rebuild and just clears the flag.
            menuSelectionActive = true;
            return base.Read(reader);
        }
    }
}
