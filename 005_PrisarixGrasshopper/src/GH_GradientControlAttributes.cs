/*
 * Draws and handles mouse input for a resizable canvas object that shows the owner's editable
 * colour gradient. Layout places the input parameters on the left and pins the output to the right
 * edge. It then fits m_gradientBox into the space left over, and Render and every mouse handler
 * read that box, so it must be laid out first. A left press accepted by Gradient.MouseDown starts
 * a drag tracked in m_dragmode, which the first move promotes and the release ends. A right-click
 * near a grip opens a colour picker, and a double-click opens the full gradient editor.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Prisarix.Grasshopper
{
    public class GH_GradientControlAttributes : GH_ResizableAttributes<GH_GradientControl>
    {
        /// <summary>
        /// Drag state: 0 idle, 1 pressed but not yet moved, 2 dragging; the undo record is taken
        /// only on the 1 to 2 step, so a click without movement leaves no undo entry.
        /// </summary>
        private int m_dragmode = 0;
        /// <summary>
        /// Canvas-space area of the gradient strip, rebuilt by Layout; Empty when the object is too
        /// narrow to show it.
        /// </summary>
        private RectangleF m_gradientBox;

        public GH_GradientControlAttributes(GH_GradientControl gradient) : base(gradient)
        {
            // Initial size only; Layout keeps the width the user resizes to but always forces the
            // height back to 64.
            Bounds = new Rectangle(0, 0, 250, 64);
        }

        public override void AppendToAttributeTree(List<IGH_Attributes> attributes)
        {
            // The object goes in before its parameters so the canvas treats the parameters as
            // children it can hit-test and draw.
            attributes.Add(this);
            foreach (var item in Owner.Params)
                item.Attributes.AppendToAttributeTree(attributes);
        }
        protected override Size MinimumSize => new Size(100, 64);
        /// <summary>
        /// Only the right edge is a sizing border, so resizing is horizontal; the same 8 px is kept
        /// clear of the gradient in Layout.
        /// </summary>
        protected override Padding SizingBorders => new Padding(0, 0, 8, 0);

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (Owner.Gradient.MouseDown(m_gradientBox, e.CanvasLocation))
                {
                    m_dragmode = 1;
                    // Capture routes the following move and up events here even after the cursor
                    // leaves the object.
                    return GH_ObjectResponse.Capture;
                }
                // Press not taken by the gradient: repaint and let the base class handle selection
                // or moving the object.
                sender.Invalidate();
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (m_dragmode == 1)
                {
                    // Autosave and undo are recorded once, before the first change of the drag, so
                    // undo returns to the pre-drag gradient.
                    Owner.TriggerAutoSave();
                    Owner.RecordUndoEvent("Gradient Change");
                    m_dragmode = 2;
                }

                if (m_dragmode == 2)
                {
                    Owner.Gradient.MouseMove(m_gradientBox, e.CanvasLocation);
                    return GH_ObjectResponse.Capture;
                }
            }
            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Any started press ends here whatever button is released, resetting the state for the
            // next drag.
            if (m_dragmode > 0)
            {
                Owner.Gradient.MouseUp(m_gradientBox, e.CanvasLocation, true);
                m_dragmode = 0;
                return GH_ObjectResponse.Release;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (m_gradientBox.Contains(e.CanvasLocation))
                {
                    // Grip within 10 px of the click; a negative index means none, and the event
                    // falls through to the base handler.
                    int i = Owner.Gradient.NearestGrip(m_gradientBox, e.CanvasLocation, 10);
                    if (i >= 0)
                    {
                        Owner.Gradient.DisplayGripColourPicker(Owner.Gradient.get_Grip(i));
                        return GH_ObjectResponse.Handled;
                    }
                }

            }
            return base.RespondToMouseUp(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            Owner.Gradient.DisplayGradientEditor();
            return GH_ObjectResponse.Handled;
        }

        protected override void Layout()
        {
            // Snapping the pivot to whole units keeps the drawn edges on pixel boundaries.
            Pivot = GH_Convert.ToPoint(Pivot);

            Bounds = new RectangleF((float)Pivot.X, (float)Pivot.Y, (float)Bounds.Width, 64);

            RectangleF componentRectangle = Bounds;
            componentRectangle.Inflate(-2f, -2f);
            GH_ComponentAttributes.LayoutInputParams(Owner, componentRectangle);

            // The first pass only yields the first input's width; the rectangle is shifted right
            // by that width plus 4 and inputs laid out again, e.g. Bounds.X 0, inset X 2, width 30
            // gives X 36.
            componentRectangle.X = componentRectangle.X + (Owner.Params.Input[0].Attributes.Bounds.Width + 4);

            GH_ComponentAttributes.LayoutInputParams(Owner, componentRectangle);

            RectangleF textRectangle = this.Bounds;
            textRectangle.X = textRectangle.Right;
            textRectangle.Width = 0;
            // A zero-width rectangle on the right edge gives the output a grip there without
            // taking any room.
            Owner.Params.Output[0].Attributes.Bounds = textRectangle;
            Owner.Params.Output[0].Attributes.Pivot = textRectangle.Location;

            // Example: bounds 0 to 250 by 64 with the first input ending at 40 gives a strip from
            // 42 to 242 wide and 3 to 61 high.
            float gradient_left = Owner.Params.Input[0].Attributes.Bounds.Right + 2;
            float gradient_right = Bounds.Right - 8;
            float gradient_top = Bounds.Top + 3;
            float gradient_bottom = Bounds.Bottom - 3;

            // Under about one pixel of width the box is Empty, so right-click hit tests on it
            // fail.
            if (gradient_right - 1 <= gradient_left)
                m_gradientBox = RectangleF.Empty;
            else
            {
                m_gradientBox = RectangleF.FromLTRB(gradient_left, gradient_top, gradient_right, gradient_bottom);
                m_gradientBox = GH_Convert.ToRectangle(m_gradientBox);
            }
        }

        public override string PathName => $"{Owner.NickName} ({Owner.Name})";

        public Rectangle GradientRectangle() => GH_Convert.ToRectangle(m_gradientBox);

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            switch (channel)
            {
                case GH_CanvasChannel.Wires:
                    foreach (IGH_Param source in Owner.Params.Input)
                        source.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
                    break;
                case GH_CanvasChannel.Objects:
                    var bounds = Bounds;
                    // IsVisible takes the rectangle by reference, so it is copied back; off-screen
                    // objects beyond a 10 px margin are skipped.
                    bool visible = canvas.Viewport.IsVisible(ref bounds, 10);
                    Bounds = bounds;
                    if (!visible) return;
                    var style = GH_Palette.Normal;
                    switch (Owner.RuntimeMessageLevel)
                    {
                        case GH_RuntimeMessageLevel.Warning: style = GH_Palette.Warning; break;
                        case GH_RuntimeMessageLevel.Error: style = GH_Palette.Error; break;
                    }
                    // Locked overrides the warning and error palettes.
                    if (Owner.Locked) style = GH_Palette.Locked;

                    GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, style);

                    foreach (IGH_Param param in Owner.Params.Input)
                        capsule.AddInputGrip(param.Attributes.InputGrip.Y);
                    foreach (IGH_Param param in Owner.Params.Output)
                        capsule.AddOutputGrip(param.Attributes.OutputGrip.Y);

                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    capsule.Render(graphics, Selected, Owner.Locked, Owner.Hidden);
                    // The capsule is disposed right after drawing.
                    capsule.Dispose();

                    // Drawing order puts background, then colours, shadow and outline, with grips
                    // last so they stay on top.
                    var rec = GradientRectangle();
                    Owner.Gradient.Render_Background(graphics, rec);
                    Owner.Gradient.Render_Gradient(graphics, rec);

                    GH_GraphicsUtil.ShadowRectangle(graphics, rec);
                    graphics.DrawRectangle(System.Drawing.Pens.Black, rec);

                    Owner.Gradient.Render_Grips(graphics, rec);

                    // Parameter text uses the style implied by the capsule's palette and state so
                    // it reads against that background.
                    var textStyle = GH_CapsuleRenderEngine.GetImpliedStyle(style, Selected, Owner.Locked, Owner.Hidden);

                    GH_ComponentAttributes.RenderComponentParameters(canvas, graphics, Owner, textStyle);
                    break;
            }
        }
    }
}
