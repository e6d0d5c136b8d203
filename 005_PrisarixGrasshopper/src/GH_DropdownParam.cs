using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// A text input whose value is picked from a fixed list of items with a menu on the canvas
    /// (see DropdownUI and ParamUI). The selected items are the persistent values, so the input
    /// works with nothing wired to it; a wired source overrides them.
    /// </summary>
    public class GH_DropdownParam : GH_PersistentParam<GH_String>
    {
        public GH_BeautifulComponent Component;

        public List<string> Items;

        /// <summary>
        /// Text shown for each item, by index; items beyond it fall back to ItemDisplay or the
        /// item itself.
        /// </summary>
        public IList<string> Labels;

        public Func<string, string> ItemDisplay;

        /// <summary>
        /// The item that stands for all others, e.g. "all": picking it drops the other picks and
        /// picking any other item drops it.
        /// </summary>
        public string ItemIndicateAll;

        public bool Multiple;

        /// <summary>
        /// Values that are not among the items are kept, e.g. metadata keys that the placeholder
        /// items don't name.
        /// </summary>
        public bool AcceptAnyValue;

        /// <summary>
        /// The picked items are written under the input on the canvas.
        /// </summary>
        public bool ShowSelection;

        /// <summary>
        /// The menu stays open after an item is clicked, so several items can be picked in turn.
        /// </summary>
        public bool KeepMenuOpen;

        public List<string> SelectedItems = new List<string>();

        public GH_DropdownParam(IEnumerable<string> list, string name, string nickname, string description,
            GH_BeautifulComponent input = null,
            IEnumerable<string> values = null,
            string value = null,
            string itemIndicateAll = null,
            bool multiple = false,
            IList<string> labels = null,
            Func<string, string> display = null,
            bool selectAll = false,
            bool sortItems = false,
            GH_ParamAccess access = GH_ParamAccess.item,
            bool acceptAnyValue = false,
            bool showSelection = true,
            bool keepMenuOpen = false)
            : base(name, nickname, description, PrisarixDefault.Category, PrisarixDefault.SubCategoryParams)
        {
            Items = list?.ToList() ?? new List<string>();
            Labels = labels;
            ItemDisplay = display;
            if (sortItems)
                Items = Items.OrderBy(DisplayText).ToList();
            ItemIndicateAll = itemIndicateAll;
            Multiple = multiple;
            AcceptAnyValue = acceptAnyValue;
            ShowSelection = showSelection;
            KeepMenuOpen = keepMenuOpen;
            Access = access;
            Component = input;
            input?.UseParamUI();

            IEnumerable<string> selection = values;
            if (selection == null && selectAll)
                selection = Items.Where(x => x != ItemIndicateAll);
            if (selection == null && value != null)
                selection = new[] { value };
            if (selection == null && ItemIndicateAll != null)
                selection = new[] { ItemIndicateAll };
            SetSelection(selection ?? Items.Take(1));
        }

        public string DisplayText(string item)
        {
            int index = Items.IndexOf(item);
            if (Labels != null && index >= 0 && index < Labels.Count && Labels[index] != null)
                return Labels[index];
            return ItemDisplay != null ? ItemDisplay(item) : item;
        }

        /// <summary>
        /// Replaces the selection without telling the component; with Multiple off only the first
        /// value is kept.
        /// </summary>
        public void SetSelection(IEnumerable<string> values)
        {
            var selection = values.Where(x => x != null && (AcceptAnyValue || Items.Contains(x))).Distinct().ToList();
            if (!Multiple && selection.Count > 1)
                selection = selection.Take(1).ToList();
            SelectedItems = selection;
            PersistentData.Clear();
            foreach (var item in SelectedItems)
                PersistentData.Append(new GH_String(item), new GH_Path(0));
        }

        /// <summary>
        /// Picks or unpicks one item as a menu click does, then tells the owning component.
        /// </summary>
        public void ToggleItem(string item)
        {
            var selection = new List<string>(SelectedItems);
            if (!Multiple)
            {
                selection = new List<string> { item };
            }
            else if (selection.Contains(item))
            {
                // The last pick stays, so the input never ends up empty.
                if (selection.Count > 1)
                    selection.Remove(item);
            }
            else if (item == ItemIndicateAll)
            {
                selection = new List<string> { item };
            }
            else
            {
                selection.Remove(ItemIndicateAll);
                selection.Add(item);
            }
            SetSelection(selection);
            Component?.OnValuesChanged();
        }

        /// <summary>
        /// The picks saved in a file are the persistent values read back.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool read = base.Read(reader);
            SelectedItems = PersistentData.AllData(true).Select(x => ((GH_String)x).Value).ToList();
            return read;
        }

        public override void CreateAttributes()
        {
            m_attributes = new GH_FloatingDropdownParamAttributes(this);
        }

        public override Guid ComponentGuid => new Guid("0d4f4a1e-7c58-4d33-a4f5-4f1d4b0a8c26");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override GH_GetterResult Prompt_Singular(ref GH_String value)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_String> values)
        {
            return GH_GetterResult.cancel;
        }
    }
}
