/*
 * Lets the user pick a subset of block locations from the context menu and outputs the picked
 * blocks, the rest, and the coordinate reference passed through. Each solve removes duplicate
 * inputs, projects every block's point with the UTM transform from the WorldOrigin, and builds a
 * new SelectionGrid over them. The menu handlers change the grid, copy its selection into blocks
 * and the selected IDs into searializedBlocks, then re-run the solution. Write and Read persist
 * those IDs, and after a Read the next solve rebuilds the selection from them once.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Point3d = Rhino.Geometry.Point3d;
using Transform = Rhino.Geometry.Transform;

namespace Prisarix.Grasshopper
{
    public class SelectBlocksComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Current selection; it outlives each solve, since the grid is rebuilt every time.
        /// </summary>
        List<Location> blocks = new List<Location>();
        private SelectionGrid<Location> grid;
        /// <summary>
        /// IDs of the selected blocks, the only selection data that Write saves and Read restores.
        /// </summary>
        private string[] searializedBlocks;
        /// <summary>
        /// Set by Read and cleared at the end of the next solve, so stored IDs are applied only
        /// once.
        /// </summary>
        private bool UseSerializedBlocks;

        public SelectBlocksComponent()
          : base(Constants.SelectBlocks, Constants.SelectBlocks, Constants.SelectBlocks, PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), Constants.Locations, Constants.Locations, Constants.Locations, GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), Constants.Selection, Constants.Selection, Constants.Selection, GH_ParamAccess.list);
            pManager.AddParameter(new BlockParam(), Constants.Remains, Constants.Remains, Constants.Remains, GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WorldOrigin resCRS = new WorldOrigin();
            _ = DA.GetData(1, ref resCRS);
            (string utm, Transform M, Transform beforeM) = resCRS.GetUtmVector();
            string zone = utm;
            List<Location> originalBlocks = new List<Location>();
            // With no locations the component warns and returns without setting any output.
            if (!DA.GetDataList(0, originalBlocks))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Constants.ForgetInput);
                return;
            }
            // Distinct relies on Location equality, so a block given twice appears once in the
            // grid.
            var selectionBlocks = new List<Location>( originalBlocks.Distinct());
            grid = new SelectionGrid<Location>(
                selectionBlocks, //blocks
                selectionBlocks.Select(x => x.Pt.GetTransformPoint(M, zone)).ToList()); // points

            // useSearialized
            if (UseSerializedBlocks && searializedBlocks != null)
            {
                HashSet<string> selectedIds = searializedBlocks.ToHashSet();
                // Blocks are matched by ID; stored IDs with no matching block are ignored.
                blocks = selectionBlocks.Where(x => selectedIds.Contains(x.ID)).ToList();
                grid.State = selectionBlocks.ToDictionary(x => x, x => selectedIds.Contains(x.ID));
            }
            UseSerializedBlocks = false;

            DA.SetDataList(0, blocks);
            // Except also yields distinct items, so remains hold each unselected input block once.
            DA.SetDataList(1, originalBlocks.Except(blocks));
            DA.SetData(2, resCRS);
        }
        protected override void ValuesChanged()
        {
            base.ValuesChanged();
            // Emptying the selection makes the next solve output nothing as selected and every
            // block as remains.
            blocks.Clear();
        }
        protected override Bitmap Icon => Resource.SelectBlock;
        public override Guid ComponentGuid => new Guid(Constants.SelectBlocksGuid);

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // The item labelled with Constants.SelectBlocks runs SelectAll.
            Menu_AppendItem(menu, Constants.SelectBlocks, SelectAll);
            Menu_AppendItem(menu, Constants.SelectReverse, SelectReverse);
            Menu_AppendItem(menu, Constants.SelectNone, SelectNone);
        }
        private void SelectAll(object sender, EventArgs e)
        {
            if (grid == null) return;
            grid.SelectAll();
            blocks = grid.GetSelection().ToList();
            searializedBlocks = blocks.Select(x => x.ID).ToArray();
            ExpireSolution(true);
        }
        private void SelectReverse(object sender, EventArgs e)
        {
            if (grid == null) return;
            // The grid receives the current selection and inverts it.
            grid.Reverse(blocks);

            blocks = grid.GetSelection().ToList();
            searializedBlocks = blocks.Select(x => x.ID).ToArray();
            ExpireSolution(true);
        }
        private void SelectNone(object sender, EventArgs e)
        {
            // This handler does not touch the grid, so it runs even before the first solve.
            blocks.Clear();
            searializedBlocks = new string[0];
            ExpireSolution(true);
        }
        /// <summary>
        /// IDs are stored as text, one JSON array of the selected IDs.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Nothing is written when no selection was ever made or restored; Read then leaves
            // searializedBlocks null.
            if (searializedBlocks != null)
            {
                writer.SetString("idArray", Newtonsoft.Json.JsonConvert.SerializeObject(searializedBlocks));
            }
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("idArray"))
            {
                searializedBlocks = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(reader.GetString("idArray"));
            }
            // The flag is set even when no IDs were stored; SolveInstance also checks
            // searializedBlocks for null.
            UseSerializedBlocks = true;
            return base.Read(reader);
        }


    }
}
