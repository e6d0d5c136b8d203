/*
 * Provides a Grasshopper component that outputs a colour gradient, optionally with its colours in
 * reverse order and with alpha values spread across an input range. The component holds one
 * GH_Gradient, which is changed through the context menu, presets and saved states. The Gradient
 * property subscribes to that object's events, so edits either expire the solution or redraw the
 * canvas. Each solve derives a new gradient from the held one. A default gradient and a numbered
 * preset list are stored as XML in the "grasshopper_gradients" settings, and the held gradient is
 * also written to document archives and undo states.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Generic;
using System;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    public class GH_GradientControl : GH_BeautifulComponent, IGH_StateAwareObject
    {
        /// <summary>
        /// Always read and written through the Gradient property, except in Read, so that the event
        /// subscriptions follow the current instance.
        /// </summary>
        protected GH_Gradient m_gradient;

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        /// <summary>
        /// A new component starts with the Heat gradient; the stored DefaultGradient is used only
        /// when an archive lacks its gradient chunk.
        /// </summary>
        public GH_GradientControl() :
          base("Prisarix Gradient",
            "Prisarix Gradient",
            "Represents a multiple colour gradient with customized transparency.",
            PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities)
        {
            this.Gradient = GH_Gradient.Heat();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Reverse", "Reverse", "Reverse", GH_ParamAccess.item, false);
            pManager.AddIntervalParameter("Transparency Range", "Transparency Range", "Transparency Range", GH_ParamAccess.item);
            // Because the interval input is optional, an unconnected input leaves it without data,
            // and the solve then skips the transparency step.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Gradient", "Gradient", "Gradient", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            #region Get Reverse
            bool reverse = false;
            DA.GetData(0, ref reverse);
            #endregion

            #region Get Transparency Range
            // The 0 to 255 interval is only a placeholder; the transparency step runs only when
            // GetData actually returned a value.
            bool isIntervalNew = false;
            Interval interval = new Interval(0, 255);
            if (DA.GetData(1, ref interval)) isIntervalNew = true;
            #endregion

            // The result is built from the stored gradient into a local one, leaving the stored
            // gradient unchanged between solves.
            GH_Gradient gradient = Gradient;
            // The parameter positions stay where they are and the grips' colours are laid onto
            // them in reverse index order.
            if (reverse)
            {
                GH_Gradient inverseGradient = new GH_Gradient { Linear = gradient.Linear, Locked = gradient.Locked };
                List<double> parameters = new List<double>();
                for (int i = Gradient.GripCount - 1; i >= 0; i--)
                {
                    parameters.Add(Gradient.Grip(i).Parameter);
                }
                parameters.Sort();

                // The grip with the highest index takes the smallest remaining parameter. For
                // example, grips 0, 1 and 2 at 0, 0.3 and 1 become colours of grip 2 at 0, grip 1
                // at 0.3 and grip 0 at 1.
                for (int i = Gradient.GripCount - 1; i >= 0; i--)
                {
                    GH_Grip grip = Gradient.Grip(i);
                    inverseGradient.AddGrip(parameters[0], grip.ColourLeft, grip.ColourRight);
                    parameters.RemoveAt(0);
                }

                gradient = inverseGradient;
            }

            // Alpha rises linearly with grip index from the interval minimum and replaces both
            // side colours' alpha for each grip.
            if (isIntervalNew)
            {
                GH_Gradient newGradient = new GH_Gradient { Linear = gradient.Linear, Locked = gradient.Locked };
                // The interval length is divided into GripCount - 1 equal steps. For example, 0 to
                // 255 with three grips gives a step of 127.5.
                double interpolation = interval.Length / (gradient.GripCount - 1);

                for (int i = 0; i < gradient.GripCount; i++)
                {
                    GH_Grip grip = gradient.Grip(i);
                    // The value is truncated, so that example yields alphas 0, 127 and 255.
                    // Color.FromArgb throws unless the value lies from 0 to 255, so the interval
                    // must stay within that range.
                    int transp_value = (int)(interval.Min + i * interpolation);
                    newGradient.AddGrip(grip.Parameter, Color.FromArgb(transp_value, grip.ColourLeft), Color.FromArgb(transp_value, grip.ColourRight));
                }

                gradient = newGradient;
            }

            DA.SetData(0, gradient);
        }

        public override void CreateAttributes()
       => m_attributes = new GH_GradientControlAttributes(this);

        public override Guid ComponentGuid => new Guid("{15A87CC5-CDFA-4F42-97DC-A334CD803D7D}");

        protected override Bitmap Icon => Resources.prisarix2_icon_GradientComponent;

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendObjectName(menu);
            Menu_AppendSeparator(menu);

            // The check state of the Locked and Linear Interpolation items shows the held
            // gradient's current flags.
            Menu_AppendItem(menu, "Locked", new EventHandler(Menu_LockedClicked), true, Gradient.Locked);
            Menu_AppendItem(menu, "Linear Interpolation", new EventHandler(Menu_LinearInterpolationClicked), null, true, Gradient.Linear);
            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Set As Default", new EventHandler(Menu_SetDefaultClicked));
            ToolStripMenuItem item = Menu_AppendItem(menu, "Presets");
            if (item.DropDown is ToolStripDropDownMenu) ((ToolStripDropDownMenu)item.DropDown).ShowImageMargin = false;

            // Each preset item stores its list position in Index, which Menu_SetPresetClicked
            // later uses to delete or apply that preset.
            List<GH_Gradient> presets = GradientPresets;
            for (int i = 0; i <= presets.Count - 1; i++)
            {
                GH_GradientMenuItem menuItem = new GH_GradientMenuItem();
                menuItem.DisplayStyle = ToolStripItemDisplayStyle.None;
                menuItem.Text = "GRADIENT PRESET";
                menuItem.Margin = new Padding(1);
                menuItem.Gradient = presets[i];
                menuItem.Index = i;
                menuItem.MouseDown += new MouseEventHandler(Menu_SetPresetClicked);
                item.DropDownItems.Add(menuItem);
            }
            Menu_AppendItem(item.DropDown, "Add Current Gradient", new EventHandler(Menu_AddPresetClicked));
            Menu_AppendSeparator(menu);

            Menu_AppendRuntimeMessages(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendObjectHelp(menu);

            return true;
        }

        private void Menu_LockedClicked(object sender, EventArgs e)
        {
            // The lock toggle records no undo event and does not expire the solution; it only
            // redraws.
            Gradient.Locked = !Gradient.Locked;
            Instances.RedrawCanvas();
        }

        private void Menu_LinearInterpolationClicked(object sender, EventArgs e)
        {
            // The undo event is recorded before the flag flips, so undo restores the previous
            // interpolation mode.
            RecordUndoEvent("Gradient Mode");
            Gradient.Linear = !Gradient.Linear;
        }

        private void Menu_SetDefaultClicked(object sender, EventArgs e)
        {
            DefaultGradient = m_gradient;
        }

        private void Menu_AddPresetClicked(object sender, EventArgs e)
        {
            // If no presets are stored, the getter returns the eight built-in presets. Adding the
            // current gradient then writes those built-ins to settings together with it.
            List<GH_Gradient> list = GradientPresets;
            if (list == null) list = new List<GH_Gradient>();

            list.Add(m_gradient);
            GradientPresets = list;
        }

        private void Menu_SetPresetClicked(object sender, MouseEventArgs e)
        {
            GH_GradientMenuItem choice = (GH_GradientMenuItem)sender;
            if (choice.DeleteRequested)
            {
                DialogResult dlg = MessageBox.Show("Are you sure you want to delete the Gradient Preset?", "Delete Preset", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
                if (dlg != DialogResult.Yes) return;

                List<GH_Gradient> list = GradientPresets;
                // Removing the last stored preset leaves the settings empty, so the next read
                // falls back to the built-in presets.
                list.RemoveAt(choice.Index);
                GradientPresets = list;
            }
            else
            {
                RecordUndoEvent("Set Gradient");
                // The preset's gradient object itself becomes the held gradient, and the setter
                // moves the event subscriptions to it.
                Gradient = choice.Gradient;
                ExpireSolution(true);
            }
        }

        public GH_Gradient Gradient
        {

            get { return m_gradient; }
            set
            {
                // A null assignment is ignored, so the component always keeps its current
                // gradient.
                if (value == null) return;
                if (m_gradient != null)
                {
                    // Detaching from the old gradient stops its later edits from expiring or
                    // redrawing this component.
                    m_gradient.GradientChanged -= new GH_Gradient.GradientChangedEventHandler(GradientChanged);
                    m_gradient.SelectionChanged -= new GH_Gradient.SelectionChangedEventHandler(SelectionChanged);
                    m_gradient = null;
                }
                if (value == null) return;
                m_gradient = value;
                m_gradient.GradientChanged += new GH_Gradient.GradientChangedEventHandler(GradientChanged);
                m_gradient.SelectionChanged += new GH_Gradient.SelectionChangedEventHandler(SelectionChanged);
            }
        }

        private void GradientChanged(object sender, GH_GradientChangedEventArgs e)
       => ExpireSolution(true);

        private void SelectionChanged(object sender, GH_GradientChangedEventArgs e)
       => Instances.RedrawCanvas();

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The gradient goes into its own "Gradient" chunk, which Read looks up by that name.
            GH_IWriter chunk = writer.CreateChunk("Gradient");
            Gradient.Write(chunk);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            GH_IReader chunk = reader.FindChunk("Gradient");
            if (chunk == null)
            {
                reader.AddMessage("Gradient chunk is missing, archive is corrupt", GH_Message_Type.error);
                // After a missing chunk the component takes the default gradient.
                m_gradient = null;
                Gradient = DefaultGradient;
            }
            else Gradient.Read(chunk);
            return base.Read(reader);
        }

        /// <summary>
        /// Reads and writes go straight to the persistent settings, so every component shares one
        /// default.
        /// </summary>
        public static GH_Gradient DefaultGradient
        {
            get
            {
                GH_SettingsServer server = new GH_SettingsServer("grasshopper_gradients");
                // Each failure case falls back to the Spectrum gradient: no settings, no "default"
                // key, an empty value or XML that does not parse.
                if (server.Count == 0) return GH_Gradient.Spectrum();
                if (!server.ConstainsEntry("default")) return GH_Gradient.Spectrum();
                string xmlData = server.GetValue("default", String.Empty);
                if (string.IsNullOrEmpty(xmlData)) return GH_Gradient.Spectrum();
                GH_Gradient result = Xml2Gradient(xmlData);
                if (result == null) return GH_Gradient.Spectrum();
                return result;
            }
            set
            {
                if (value == null)
                {
                    // A null value is stored as a gradient with a single white grip at 0.5.
                    value = new GH_Gradient();
                    value.AddGrip(0.5, Color.White);
                }
                GH_SettingsServer server = new GH_SettingsServer("grasshopper_gradients");
                server.SetValue("default", Gradient2Xml(value));
                server.WritePersistentSettings();
            }
        }

        /// <summary>
        /// Presets are stored under the keys "preset:0", "preset:1" and so on, in list order.
        /// </summary>
        public static List<GH_Gradient> GradientPresets
        {
            get
            {
                GH_SettingsServer server = new GH_SettingsServer("grasshopper_gradients");
                List<GH_Gradient> presets = new List<GH_Gradient>();
                if (server.Count > 0)
                {
                    // The scan stops at the first missing index, so only an unbroken run of keys
                    // starting at 0 is read.
                    for (int i = 0; i <= 0x7fffffff; i++)
                    {
                        string key = "preset:" + Convert.ToString(i);
                        if (server.ConstainsEntry(key))
                        {
                            string xmlData = server.GetValue(key, String.Empty);
                            // Entries that are empty or fail to parse are skipped, but the scan
                            // goes on to the next key.
                            if (!string.IsNullOrEmpty(xmlData))
                            {
                                GH_Gradient gradient = Xml2Gradient(xmlData);
                                if (gradient != null) presets.Add(gradient);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // With no readable stored presets, the eight built-in gradients are returned
                // instead.
                if (presets.Count == 0)
                {
                    presets.Add(GH_Gradient.SoGay());
                    presets.Add(GH_Gradient.GreyScale());
                    presets.Add(GH_Gradient.EarthlyBrown());
                    presets.Add(GH_Gradient.Forest());
                    presets.Add(GH_Gradient.Traffic());
                    presets.Add(GH_Gradient.Heat());
                    presets.Add(GH_Gradient.Spectrum());
                    presets.Add(GH_Gradient.Zebra());
                }
                return presets;
            }
            set
            {
                GH_SettingsServer server = new GH_SettingsServer("grasshopper_gradients");
                // The old run of consecutive keys is deleted first, so a shorter new list leaves
                // no stale entries behind.
                for (int i = 0; i <= 0x7fffffff; i++)
                {
                    string key = "preset:" + Convert.ToString(i);
                    if (server.ConstainsEntry(key))
                    {
                        server.DeleteValue(key);
                    }
                    else
                    {
                        break;
                    }
                }
                if (value == null || value.Count == 0)
                {
                    server.WritePersistentSettings();
                }
                else
                {
                    for (int i = 0; i <= value.Count - 1; i++)
                    {
                        string key = "preset:" + Convert.ToString(i);
                        server.SetValue(key, Gradient2Xml(value[i]));
                    }
                    server.WritePersistentSettings();
                }
            }
        }

        private static string Gradient2Xml(GH_Gradient grad)
        {
            GH_LooseChunk assoc = new GH_LooseChunk("gradient");
            // Returns null when the gradient fails to write into the chunk.
            return grad.Write(assoc) ? assoc.Serialize_Xml() : null;
        }

        private static GH_Gradient Xml2Gradient(string xml)
        {
            GH_LooseChunk assoc = new GH_LooseChunk("gradient");
            assoc.Deserialize_Xml(xml);

            GH_Gradient grad = new GH_Gradient();
            // Returns null when the XML does not read back into a gradient; callers treat that as
            // a missing entry.
            return grad.Read(assoc) ? grad : null;
        }

        /// <summary>
        /// Used as the component's saved state, holding only the gradient as XML.
        /// </summary>
        public string SaveState()
        {
            GH_LooseChunk assoc = new GH_LooseChunk("gradient");
            m_gradient.Write(assoc);
            return assoc.Serialize_Xml();
        }

        public void LoadState(string state)
        {
            GH_LooseChunk assoc = new GH_LooseChunk("gradient");
            assoc.Deserialize_Xml(state);
            // The state is read into the current gradient object in place, keeping its
            // subscriptions, and the solution is then expired.
            m_gradient.Read(assoc);
            ExpireSolution(false);
        }
    }
}
