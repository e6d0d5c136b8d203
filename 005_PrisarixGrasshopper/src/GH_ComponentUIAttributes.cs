/*
 * Canvas attributes for GH_BeautifulComponent that add optional parameter widgets, a button and
 * labels to the standard component look. Layout lets ParamUI and ButtonUI adjust the bounds, then
 * places the output parameters against InnerBounds. Render draws the extras only in the Objects
 * channel and only when zoomed in far enough. Mouse-down clicks go first to the parameter widgets,
 * then to the button, then to the base class.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System.Drawing;

namespace Prisarix.Grasshopper
{
    public class GH_ComponentUIAttributes : GH_ComponentAttributes
    {
        public RectangleF InnerBounds
        {
            get { return m_innerBounds; }
            set { m_innerBounds = value; }
        }
        public RectangleF ButtonBounds;

        public GH_BeautifulComponent Component => Owner as GH_BeautifulComponent;

        public GH_ComponentUIAttributes(GH_BeautifulComponent component) : base(component) { }

        protected override void Layout()
        {
            base.Layout();

            if (Component.HasBeautifulParams)
            {
                ParamUI.ModifyBounds(this);
            }
            if (Component.HasButton)
            {
                ButtonUI.ModifyBounds(this);
                // ButtonBounds is read only after ModifyBounds has run, so it reflects whatever
                // layout ModifyBounds produced.
                ButtonBounds = ButtonUI.GetButtonBounds(this);
            }

            // Outputs are laid out again against InnerBounds as it stands after the custom steps,
            // so they line up with the adjusted body.
            LayoutOutputParams(Owner, InnerBounds);
        }


        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // Custom parts are drawn only in the Objects pass, after the base component has been
            // rendered.
            if (channel != GH_CanvasChannel.Objects)
                return;

            if (CentralSettings.CanvasZuiZoomLevel >= GH_Canvas.ZoomFadeLow) // zoomed out enough, don't need to render these
                return;

            if (Component.HasBeautifulParams)
            {
                ParamUI.Render(this, graphics);
            }

            if (Component.HasButton)
            {
                ButtonUI.Render(this, graphics);
            }

            if (Component.HasLabel)
            {
                LabelUI.Render(this, graphics);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // This uses the same zoom cutoff as Render, so widgets that are not drawn cannot be
            // clicked. At that zoom the base handler is skipped too.
            if (CentralSettings.CanvasZuiZoomLevel >= GH_Canvas.ZoomFadeLow) // zoomed out enough, don't need to render these
                return GH_ObjectResponse.Ignore;

            if (Component.HasBeautifulParams)
            {
                var paramResponse = ParamUI.RespondToMouseDown(this, e);
                // The first handler that returns anything other than Ignore decides the response,
                // and the base class sees the click only if neither the widgets nor the button
                // claimed it.
                if (paramResponse != GH_ObjectResponse.Ignore)
                    return paramResponse;
            }
            if (Component.HasButton)
            {
                var buttonResponse = ButtonUI.RespondToMouseDown(this, sender, e);
                if (buttonResponse != GH_ObjectResponse.Ignore)
                    return buttonResponse;
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
