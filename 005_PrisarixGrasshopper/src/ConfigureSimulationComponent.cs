/*
 * Turns the simulation settings chosen on the canvas into one SimulationConfig object and emits it
 * as a single item. Inputs are registered in a fixed order, and Solve reads them back by the same
 * indices, so inserting an input shifts every later read. Most values go into fields of the new
 * config. Residents-per-agent and max-agents-per-block are instead assigned to static members of
 * Key, which changes a setting shared by every reader of those members. Routing is switched on
 * only when a mode list arrives with at least one entry.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Parameters;
using System.IO;
using Prisarix.Core.Data;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    public class ConfigureSimulationComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Choices for the decider model dropdown; as declared, the array holds only the default
        /// model name, and it is passed straight to the dropdown.
        /// </summary>
        public string[] onnxModelFiles = { Key.DEFAULT_MODEL_NAME };
        public ConfigureSimulationComponent()
          : base(Key.CONFIG_SIMULATION, Key.CONFIG_SIMULATION, Key.CONFIG_SIMULATION, PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        {
            var deciderFolder = PrisarixPath.Bin;
            var exist = Directory.Exists(deciderFolder);
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
             new GH_DropdownParam(
                onnxModelFiles, 
                Key.DECIDER_MODEL, 
                Key.DECIDER_MODEL, 
                Key.DECIDER_MODEL, 
                this, 
                null, 
                Key.DEFAULT_MODEL_NAME));
                
          

            // Season offers the first four SeasonOptions with SeasonOptions[1] preselected.
            // Weekday offers the first two WeekdayOptions with index 1 preselected.
            pManager.AddParameter(new SeasonParam(this, Key.SeasonOptions.Take(4).ToList(), false, Key.SeasonOptions[1]));
            pManager.AddParameter(new WeekdayParam(this, Key.WeekdayOptions.Take(2).ToList(), false, Key.WeekdayOptions[1]));
            // Time of day is preset to the last TimeOfDayOptions entry and, unlike season and
            // weekday, is read as a list in Solve.
            pManager.AddParameter(new TimeOfDayParam(this, Key.TimeOfDayOptions.Last(), true));
            
            // The mode dropdown lists train, air, bicycle, drive and the default mode,
            // preselecting the default mode. Index 4 is then made optional so that an empty mode
            // input turns routing off in Solve.
            pManager.AddParameter(
            new GH_DropdownParam(
               new string[] {Key.TRAIN,
                            Key.AIR,
                            Key.BICYCLE,
                            Key.DRIVE,
                            Key.DEFAULT_MODE},
               Key.MODE,
               Key.MODE,
               Key.MODE,
               this,
               new[] { Key.DEFAULT_MODE },
               null,
               Key.DEFAULT_MODE, false, null, null, true));
            pManager[4].Optional = true;
            pManager.AddParameter(new GH_ToggleParam(Key.INCLUDE_TRANSIT_STOP_TRIPS, Key.INCLUDE_TRANSIT_STOP_TRIPS, Key.INCLUDE_TRANSIT_STOP_TRIPS, this, false));
            pManager.AddParameter(new GH_ToggleParam(Key.INCLUDE_RESIDENTS, Key.INCLUDE_RESIDENTS, Key.INCLUDE_RESIDENTS, this, true));
            pManager.AddParameter(new GH_ToggleParam(Key.INCLUDE_TOURISTS, Key.INCLUDE_TOURISTS, Key.INCLUDE_TOURISTS, this, false));
            // The defaults of 10 and 100 match the fallback values Solve holds before it reads
            // indices 8 and 9.
            pManager.AddNumberParameter(Key.RESIDENTS_PER_AGENT, Key.RESIDENTS_PER_AGENT, Key.RESIDENTS_PER_AGENT, GH_ParamAccess.item, 10);
            pManager.AddNumberParameter(Key.MAX_AGENTS_GENERATE_PER_BLOCK, Key.MAX_AGENTS_GENERATE_PER_BLOCK, Key.MAX_AGENTS_GENERATE_PER_BLOCK, GH_ParamAccess.item, 100);
            pManager.AddParameter(new GH_ToggleParam(Key.OVERWRITE_AGENTS, Key.OVERWRITE_AGENTS, Key.OVERWRITE_AGENTS, this, false));
            // Save file name (index 11) and blocks to skip (index 12, a list) are optional; when
            // they are empty, Solve leaves the config's own values in place.
            pManager.AddTextParameter(Key.SAVE_FILE, Key.SAVE_FILE, Key.SAVE_FILE, GH_ParamAccess.item);
            pManager[11].Optional = true;
            pManager.AddIntegerParameter(Key.BLOCKS_TO_NOT_SIMULATE, Key.BLOCKS_TO_NOT_SIMULATE, Key.BLOCKS_TO_NOT_SIMULATE, GH_ParamAccess.list);
            pManager[12].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            
            pManager.AddGenericParameter(Key.SIMULATION_CONFIG, Key.SIMULATION_CONFIG, Key.SIMULATION_CONFIG, GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            SimulationConfig config = new SimulationConfig();
            string deciderModelName = string.Empty;
            DA.GetData<string>(0, ref deciderModelName);
            // Stores the selected dropdown text, which is a model name rather than a resolved
            // path.
            config.onnxModelLocation = deciderModelName;
            string season = string.Empty;
            string weekday = string.Empty;
            var timeOfDay = new List<string>();
            DA.GetData<string>(1, ref season);
            DA.GetData<string>(2, ref weekday);
            DA.GetDataList<string>(3, timeOfDay);
            // Time-of-day strings are converted to indices by Key.ParseTimeOfDayIndices.
            config.analyzedTimeOfDayIndices = Key.ParseTimeOfDayIndices(timeOfDay);
            // IndexOf returns -1 for an unknown season, which gives 0; a match at position 1 gives
            // 2, so known seasons map to 1 and up.
            config.season1based = Key.SeasonOptions.IndexOf(season) + 1;
            // isWeekday holds the option's index: WeekdayOptions lists weekend first, so weekday is 1.
            config.isWeekday = Key.WeekdayOptions.IndexOf(weekday);
            var mode = new List<string>();
            // Both a failed read and an empty list leave modeIndices untouched and runRouting
            // false.
            if (!DA.GetDataList<string>(4, mode) || mode.Count == 0)
            {
                config.runRouting = false;
            }
            else
            {
                
                config.modeIndices = Key.ParseModeIndices(mode);
                config.runRouting = true;
            }
            
            
            // Passing config members by ref writes the toggles straight into the config; this only
            // compiles because they are fields, since C# cannot pass properties by ref.
            DA.GetData<bool>(5, ref config.tripsToFromTransitStops);
            DA.GetData<bool>(6, ref config.includeResidents);
            DA.GetData<bool>(7, ref config.includeTourists);
            var reppop = 10.0;
            var maxAgent = 100.0;
            // These assign static members of Key only when the read succeeds, so the value
            // persists for every later reader until another solve replaces it.
            if (DA.GetData<double>(8, ref reppop)) Key.AGENT_REPRESENT_POPULATION = reppop;
            if (DA.GetData<double>(9, ref maxAgent)) Key.MAX_AGENT_SAMPLE_PER_BLOCK = maxAgent;
            DA.GetData<bool>(10, ref config.overwriteTravelers);
            string filename = string.Empty;
            if (DA.GetData<string>(11, ref filename)) {
                   config.saveAsFileName = filename;
              }
            // Block indices are read into the list object the config already holds.
            DA.GetDataList<int>(12, config.nonTravelerBlockIndices);
            
            DA.SetData(0, config);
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
            get { return new Guid("330cf06b-6549-4b09-a0cf-7319a1a0dc2c"); }
        }
    }
}
