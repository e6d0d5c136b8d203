/*
 * For one block, looks up the locations reachable by a chosen mode within the chosen duration
 * levels, using the block's AccessibleLocationsByMD table. Solve parses the mode and level
 * selections into indices. It stops with a warning if the table is null, and otherwise
 * concatenates the table entry for each (mode, level) pair.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class InspectBlockRelationComponent : GH_BeautifulComponent
    {
        public InspectBlockRelationComponent()
          : base("Inspect Block Relation", "Inspect Block Relation", "", PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam());
            // Only the first COUNT_OF_MODE mode options are offered, and the last duration level
            // is the default.
            pManager.AddParameter(new ModeParam(this, null, null, false, Key.ModeOptions.GetRange(0, Key.COUNT_OF_MODE)));
            pManager.AddParameter(new DurationLevelParam(this, Key.DurationLevels.Last(), true));
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), "Inspected Blocks", "Inspected Blocks", "Inspected Blocks", GH_ParamAccess.list);
        }



        protected override void Solve(IGH_DataAccess DA)
        {


            Location block = null;
            string modeOption = string.Empty;
            List<string> durationOptions = new List<string>();

            DA.GetData(0, ref block);
            DA.GetData(1, ref modeOption);
            var modeCode = Key.ParseModeOptionIndex(modeOption);
            DA.GetDataList(2, durationOptions);


            // A null table stops the solve with a warning and no output.
            if (block.AccessibleLocationsByMD == null)
            {
                Warning("Missing Block-Relation Information: Please go to 'Edit Block' component, and 'Assign Map' using Locations!");
                return;
            }


            var levelCodes = Key.ParseDurationLevelIndices(durationOptions);
            var resultBlocks = new List<Location>();

            foreach (var code in levelCodes)
            {
                // Valid codes run from 0 to COUNT_OF_DURATION_LEVELS - 1. A single bad code ends
                // the solve with an error, and the results already gathered for earlier codes are
                // discarded.
                if (code >= Key.COUNT_OF_DURATION_LEVELS || code < 0)
                {
                    Error("Unknown Selected Duration Level: Please check you selection!");
                    return;
                }

                // Lists for several levels are appended in the order of levelCodes, and duplicates
                // are not removed. For example, picking two levels outputs the first level's
                // locations followed by the second's.
                resultBlocks.AddRange(block.AccessibleLocationsByMD[(modeCode, code)]);
            }

            DA.SetDataList(0, resultBlocks);

        }

        protected override Bitmap Icon
        {
            get
            {
                return PrisarixIcon.Inspect_BlockRel;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("236777D5-F2BB-4240-99C0-7D9EDF9FC7AF"); }
        }
    }
}
