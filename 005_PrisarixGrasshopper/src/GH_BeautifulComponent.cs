using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using System;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Base for Prisarix components. Subclasses that override Solve get the version check in
    /// SolveInstance; subclasses that override SolveInstance do not.
    /// </summary>
    public abstract class GH_BeautifulComponent : GH_Component
    {
        public string ButtonText;
        public Action<GH_Canvas, GH_CanvasMouseEvent> OnButtonClick;
        public string[] Labels;

        public bool HasBeautifulParams;

        /// <summary>
        /// Appended to the description of outputs that are there to inspect a value, not to feed
        /// other components.
        /// </summary>
        public const string ParameterParticipationHint_OutputOnly_Inspection = " (output for inspection only)";

        static GH_BeautifulComponent()
        {
            // An exception thrown here makes the type unusable for the rest of the session, since
            // any later use fails with TypeInitializationException.
            if (!DoomsdayDevice.IsValid())
            {
                throw new InvalidProgramException("Prisarix properties were tampered.");
            };
        }

        /// <summary>
        /// Null or empty ButtonText means there is no button, so it is neither laid out, drawn nor
        /// clickable.
        /// </summary>
        public bool HasButton => ButtonText != null && ButtonText.Length > 0;

        public bool HasLabel => Labels != null && Labels.Length != 0;

        public bool HasDoomsdayDevice => true;

        public GH_BeautifulComponent(string name, string nickname, string description,
                               string category, string subCategory) : base(name, nickname, description, category, subCategory) { }

        public override void CreateAttributes()
        {
            m_attributes = new GH_ComponentUIAttributes(this);
        }

        public void UseParamUI()
        {
            HasBeautifulParams = true;
        }

        protected virtual void Solve(IGH_DataAccess DA) { }

        /// <summary>
        /// Called when the user changes a toggle or dropdown input on the canvas.
        /// </summary>
        protected virtual void ValuesChanged() { }

        internal void OnValuesChanged()
        {
            ValuesChanged();
            ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (HasDoomsdayDevice && DoomsdayDevice.TimeOver())
            {
                Error("Your version of Prisarix is outdated. Please go to https://www.plugin-home.example or https://www.food4rhino.com/en/app/prisarix to get the latest version");
            }
            else Solve(DA);
        }

        public void Error(string message) => AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
        public void Warning(string message) => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);
    }

}
