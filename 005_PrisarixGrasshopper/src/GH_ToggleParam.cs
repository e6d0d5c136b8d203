using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// A boolean input drawn as a toggle on its component (see ToggleUI and ParamUI). The toggle
    /// state is the persistent value, so the input works with nothing wired to it; a wired source
    /// overrides it as for any other persistent parameter.
    /// </summary>
    public class GH_ToggleParam : GH_PersistentParam<GH_Boolean>
    {
        public GH_BeautifulComponent Component;

        public bool Toggle { get; private set; }

        public GH_ToggleParam(string name, string nickname, string description, GH_BeautifulComponent component, bool value = false)
            : base(name, nickname, description, PrisarixDefault.Category, PrisarixDefault.SubCategoryParams)
        {
            Access = GH_ParamAccess.item;
            Component = component;
            component?.UseParamUI();
            Toggle = value;
            SetPersistentData(new GH_Boolean(value));
        }

        /// <summary>
        /// Sets the toggle and its persistent value; a change tells the owning component and
        /// expires its solution.
        /// </summary>
        public void SetToggle(bool value)
        {
            bool changed = value != Toggle;
            Toggle = value;
            SetPersistentData(new GH_Boolean(value));
            if (changed)
                Component?.OnValuesChanged();
        }

        /// <summary>
        /// The toggle saved in a file is the persistent value read back.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool read = base.Read(reader);
            Toggle = PersistentData.AllData(true).Select(x => ((GH_Boolean)x).Value).FirstOrDefault();
            return read;
        }

        public override Guid ComponentGuid => new Guid("6f0a6a59-3a0e-4f38-8d67-2f4d1c9e5b71");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override GH_GetterResult Prompt_Singular(ref GH_Boolean value)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Boolean> values)
        {
            return GH_GetterResult.cancel;
        }
    }
}
