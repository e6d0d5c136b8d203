/*
 * Builds a resizable, topmost dialog with a feedback label, a close button, a text area for a
 * licence key and a validate button. The key-checking handler loads the trimmed text into the
 * shared SingletonLic instance and colours the text by the validation result.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Threading;
using Prisarix.Core;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// GUI for Licensing
    /// </summary>
    public class LicensingDialog : Dialog
    {
        /// <summary>
        /// Public, so code outside the dialog can read or preset the entered key.
        /// </summary>
        public TextArea EnterLicKeyHere_TxtArea;
        public bool Canceled = false;
        public Label LicensingFeedback;

        public LicensingDialog()
        {
            // Create controls for dialog.
            this.Resizable = true;
            this.Title = "Verify Prisarix License";
            this.ClientSize = new Size(500, 300);
            this.ShowInTaskbar = true;
            this.Topmost = true;

            //##########
            //MAIN UI
            //##########

            this.EnterLicKeyHere_TxtArea = new TextArea() { Enabled = true, ReadOnly = false };
            this.LicensingFeedback = new Label() { Text = "Enter Key Below:", Width = -1 };
            var CloseButton = new Button { Text = "Close", Height = 20 };
            var LicenseValidationButton = new Button { Text = "Validate", Height = 20 };

            var cts = new CancellationTokenSource();
            var ui = SynchronizationContext.Current;
            // LicenseValidation_Click runs when CloseButton is clicked, and the handler on
            // LicenseValidationButton has an empty body.
            CloseButton.Click += LicenseValidation_Click;
            LicenseValidationButton.Click += (e, a) => { };

            this.Closing += (e, a) => { };
            var layout = new DynamicLayout { Padding = 10, Spacing = new Size(5, 5) };

            // header:
            layout.BeginVertical();
            layout.BeginHorizontal();
            layout.Add(LicensingFeedback);
            // An empty cell that scales in both directions takes up the spare width, which pushes
            // CloseButton to the right edge of the header row.
            layout.Add(null, true, true);
            layout.Add(CloseButton);
            layout.EndHorizontal();
            layout.EndVertical();

            layout.BeginVertical();
            // A null entry adds an empty row between the header and the key area.
            layout.Add(null);
            layout.EndVertical();

            // main UI:
            layout.BeginVertical();
            // Scaling in both directions lets the key area grow when the resizable dialog is
            // enlarged.
            layout.Add(EnterLicKeyHere_TxtArea, true, true);
            layout.Add(new Label(), false, false);
            layout.Add(LicenseValidationButton, true, false);
            layout.EndVertical();

            this.Content = layout;
        }

        void LicenseValidation_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Surrounding whitespace is trimmed, so a key pasted with trailing newlines still
                // loads. Text that is blank after trimming does nothing.
                string key = EnterLicKeyHere_TxtArea.Text.Trim();
                if (!string.IsNullOrEmpty(key))
                {
                    // The key is stored in the shared SingletonLic instance before validation, so
                    // ValidateLic checks this key.
                    SingletonLic.Instance.LoadLicFromBase64(key);
                    if (SingletonLic.Instance.ValidateLic())
                    {
                        EnterLicKeyHere_TxtArea.TextColor = Colors.Green;
                    }
                    else
                    {
                        EnterLicKeyHere_TxtArea.TextColor = Colors.Red;
                    }
                    // Forces a repaint, so the new text colour shows at once.
                    this.Invalidate();
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from loading or validating goes to the Rhino command line instead
                // of leaving the handler.
                Rhino.RhinoApp.WriteLine("Error reporting bug to Prisarix: " + ex.Message);
            }
        }


    }

}
