/*
 * Builds one map visualization settings object from ten optional inputs and outputs it. Solve
 * starts from a fresh MapVisualizationSettings and overwrites a property only when the matching
 * input actually supplies data, so unconnected inputs keep whatever defaults that class sets.
 * Input indices in Solve must follow the registration order in RegisterInputParams.
 */
using System;
using Grasshopper;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Prisarix.Grasshopper._5_Utilities
{
    public class MapVisualizationSettingsComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.primary;

        public MapVisualizationSettingsComponent() : base("Map Settings", "Map Settings", "Map Settings", PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Gradient", "Gradient", "Gradient", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max", "Max", "Max", GH_ParamAccess.item);
            pManager.AddNumberParameter("Min", "Min", "Min", GH_ParamAccess.item);
            pManager.AddParameter(new GH_ToggleParam("Legend", "Legend", "Legend", this, true));
            pManager.AddCurveParameter("Legend Bound", "Legend Bound", "Legend Bound", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Legend Count", "Legend Count", "Legend Count", GH_ParamAccess.item);
            pManager.AddTextParameter("Legend Title", "Legend Title", "Legend Title", GH_ParamAccess.item);
            pManager.AddNumberParameter("Title Font Scale", "Title Font Scale", "Title Font Scale", GH_ParamAccess.item);
            pManager.AddParameter(new GH_ToggleParam("Label", "Label", "Label", this, false));
            pManager.AddIntervalParameter("Linewidth Range", "Linewidth Range", "Linewidth Range", GH_ParamAccess.item);

            // With every input optional, the component solves with any subset connected, and
            // GetData simply returns false for the empty ones.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MapSettingsParam());
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            // These initial values are only buffers for GetData. Each assignment below runs only
            // when GetData succeeds, so none of these defaults ever reaches mapSettings.
            GH_Gradient gh_gradient = null;
            double maxValue = double.MaxValue;
            double minValue = 0;
            Curve legendBound = null;
            int legendCount = 5;
            string legendTitle = "Legend";
            double titleFontScale = 1;
            bool labelValues = false;
            bool legendValues = false;
            Interval lineWidthRange = new Interval(1, 10);
            MapVisualizationSettings mapSettings = new MapVisualizationSettings();

            // Indices 0 to 9 follow the order in RegisterInputParams, so Legend is 3 and Label is
            // 8. Reordering inputs there means changing these indices too. The gradient is stored
            // as a new GH_Gradient built from the input, not as the input object itself.
            if (DA.GetData(0, ref gh_gradient)) mapSettings.Gradient = new GH_Gradient(gh_gradient);
            if (DA.GetData(1, ref maxValue)) mapSettings.MaxValue = maxValue;
            if (DA.GetData(2, ref minValue)) mapSettings.MinValue = minValue;
            if (DA.GetData(3, ref legendValues)) mapSettings.LegendValues = legendValues;
            // DuplicateCurve gives the settings their own curve, so later changes to the upstream
            // curve leave it untouched.
            if (DA.GetData(4, ref legendBound)) mapSettings.LegendBound = legendBound.DuplicateCurve();
            if (DA.GetData(5, ref legendCount)) mapSettings.LegendCount = legendCount;
            if (DA.GetData(6, ref legendTitle)) mapSettings.LegendTitle = legendTitle;
            if (DA.GetData(7, ref titleFontScale)) mapSettings.TitleFontScale = titleFontScale;
            if (DA.GetData(8, ref labelValues)) mapSettings.LabelValues = labelValues;
            if (DA.GetData(9, ref lineWidthRange)) mapSettings.LineWidthRange = lineWidthRange;
            
            DA.SetData(0, mapSettings);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.prisarix2_icon_MapVisualizationSettingsComponent; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies this component in saved definitions by this fixed GUID, so
            // changing it breaks existing files.
            get { return new Guid("6639D6C2-5A9C-41DC-B20C-CF139EBEC79E"); }
        }
    }
}
