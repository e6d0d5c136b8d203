/*
 * Builds an Eto dialog with three tabs: login, registration, and a two-step password reset. It
 * checks input as the user types and, when a button is clicked, records the chosen action and
 * raises an event with the entered values for the caller to act on. Callers answer those events
 * and steer the visuals back through StartBusy/EndBusy or BeginBusy, ShowForgotStep2, GoToLoginTab
 * and ShowLoggedInSafe. The Update* methods recompute each action button's enabled state and
 * feedback label from the current field values, and UpdateDefaultAndEnabled ties them to the
 * selected tab and reset step. After sign-in, the bottom bar is rebuilt to show the email and a
 * wallet balance fetched through PrisarixAuth, with a refresh button.
 */
#nullable enable
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Prisarix.UserAuth;
using Prisarix.Grasshopper; // RegisterRequest

namespace Prisarix.Grasshopper
{
    public class LicensingDialog : Dialog
    {
        // Public state
        public string? ChosenAction = null; // "login" | "register" | "forgot_otp" | "forgot_reset"
        /// <summary>
        /// Starts true and becomes false only when a click handler's validation passes, so a dialog
        /// closed without such a click reads as canceled; nothing in this class sets it back to
        /// true.
        /// </summary>
        public bool Canceled = true;

        /// <summary>
        /// Set by ShowLoggedInSafe on the calling thread and read by the Refresh click handler,
        /// which does nothing while this is null or empty.
        /// </summary>
        private string? _currentUserEmail;

        // ---- Login fields ----
        private readonly TextBox _loginEmail = new();
        private readonly PasswordBox _loginPassword = new();
        /// <summary>
        /// Feedback labels start hidden in the orange-red error color; UpdateLoginEnabled hides
        /// this one whenever a login field changes.
        /// </summary>
        private readonly Label _loginFeedback = new Label { TextColor = Colors.OrangeRed, Visible = false };

        // ---- Register fields ----
        private readonly TextBox _regFirstName = new();
        private readonly TextBox _regLastName = new();
        private readonly TextBox _regEmail = new();
        private readonly PasswordBox _regPassword = new();
        private readonly PasswordBox _regPasswordConfirm = new();
        /// <summary>
        /// These four options reach RegisterRequest.IntendedUse and IntendedUseText through
        /// SelectedValue; registration stays disabled while SelectedIndex is below zero.
        /// </summary>
        private readonly DropDown _regUse = new()
        {
            DataStore = new List<string> { "Academic", "Commercial", "NGO", "Other" }
        };
        private readonly TextBox _regAffiliation = new();
        private readonly Label _regFeedback = new Label { TextColor = Colors.OrangeRed, Visible = false };

        // ---- Forgot Password fields ----
        private readonly TextBox _forgotEmail = new();
        /// <summary>
        /// The placeholder has four characters, matching the minimum code length that
        /// UpdateForgotStep2Enabled accepts after trimming.
        /// </summary>
        private readonly TextBox _forgotOtp = new() { PlaceholderText = "0000" };
        private readonly PasswordBox _forgotPassword = new();
        private readonly PasswordBox _forgotConfirm = new();
        private readonly Label _forgotFeedback = new Label { TextColor = Colors.OrangeRed, Visible = false };

        // Panels to swap content inside Forgot Password tab
        private readonly StackLayout _forgotStep1Panel = new();
        private readonly StackLayout _forgotStep2Panel = new();

        private readonly TabControl _tabs = new();

        // Tab pages
        private TabPage? _loginPage;
        private TabPage? _registerPage;
        private TabPage? _forgotPage;

        /// <summary>
        /// All four action buttons start disabled; the Update* methods enable them once their
        /// fields pass, and UpdateDefaultAndEnabled shows only the ones for the current tab and
        /// step.
        /// </summary>
        private readonly Button _loginButton =
            new Button { Text = "Login", Enabled = false };

        private readonly Button _registerButton =
            new Button { Text = "Register", Enabled = false };

        private readonly Button _forgotSendCodeButton =
            new Button { Text = "Send Code", Enabled = false };

        private readonly Button _forgotResetButton =
            new Button { Text = "Reset Password", Enabled = false, Visible = false };

        /// <summary>
        /// Assigned in the constructor before the first AdjustHeightForTab call, which dereferences
        /// it with the null-forgiving operator; ShowLoggedInSafe later replaces its items.
        /// </summary>
        private StackLayout? _buttonsBar;

        // ---- Spinner / busy ----
        private readonly Spinner _busy = new Spinner { Enabled = false, Visible = false };
        private readonly Label _busyLabel = new Label
        {
            Text = "",
            Visible = false,
            TextColor = Colors.Gray
        };

        // ---- Wallet UI ----
        private readonly Label _walletLabel = new Label
        {
            Text = "Loading wallet...",
            TextColor = Colors.Gray
        };

        private readonly Button _refreshWalletButton = new Button
        {
            Text = "Refresh"
        };

        // ---------------- Events exposed to parent ----------------
        public event Action<string, string>?                LoginRequested;          // email, password
        public event Action<string>?                         RequestOtpRequested;     // email
        public event Action<string, string, string>?         ResetPasswordRequested;  // email, otp, newPassword
        public event Action<RegisterRequest>?               RegisterRequested;

        // ---------------- Public UI Helpers (marshal to UI thread) ----------------
        public void ShowLoggedInSafe(string email)
        {
            // Stored before the Application check, so Refresh can use it even when the UI update
            // below is not queued.
            _currentUserEmail = email; // remember for refresh button

            var app = Application.Instance;
            // With no Eto application instance, nothing is queued and the bar keeps its current
            // contents.
            if (app == null) return;

            // AsyncInvoke queues the work on the UI thread and returns at once, so this method can
            // be called from a background continuation.
            app.AsyncInvoke(() =>
            {
                // Skip the update if, by the time the queued work runs, the dialog has been hidden
                // or the label no longer sits in a layout.
                if (!this.Visible) return;
                if (_busyLabel?.Parent == null) return;

                _busy.Enabled = false;
                _busy.Visible = false;
                _busyLabel.Text = $"Signed in as {email}";
                _busyLabel.TextColor = Colors.ForestGreen;
                _busyLabel.Visible = true;

                if (_buttonsBar != null)
                {
                    // Clearing removes the spinner, the spacer and all four action buttons, so
                    // afterwards the bar holds only the status label and the wallet row.
                    _buttonsBar.Items.Clear();

                    // Left side: "Signed in as ..."
                    _buttonsBar.Items.Add(new StackLayoutItem(_busyLabel, expand: true));

                    // Right side: "Wallet: ..." + "Refresh"
                    var walletRow = new TableLayout
                    {
                        Spacing = new Size(5, 0),
                        Rows =
                        {
                            new TableRow(
                                new Label { Text = "Wallet:" },
                                _walletLabel,
                                _refreshWalletButton
                            )
                        }
                    };

                    _buttonsBar.Items.Add(new StackLayoutItem(walletRow, expand: false));
                }

                // Requests a redraw so the rebuilt bar appears.
                Invalidate();

                // Called from inside the queued work, so FetchWallet starts on the UI thread and
                // its first label changes happen there.
                FetchWallet(email);
            });
        }

        /// <summary>
        /// async void: callers cannot await it or observe its exceptions, so failures are caught
        /// here and shown as "Error" in the label, with details written to the Rhino command line.
        /// </summary>
        private async void FetchWallet(string email)
        {
            _walletLabel.Text = "Loading...";
            // Refresh stays disabled until the finally block, so the button cannot start a second
            // overlapping fetch.
            _refreshWalletButton.Enabled = false;
            try 
            {
                var balances = await Prisarix.UserAuth.PrisarixAuth.GetWalletBalanceAsync(email);
                
                // A null or empty result is shown as "0 Tokens" rather than as a blank label.
                if (balances == null || balances.Count == 0)
                {
                    _walletLabel.Text = "0 Tokens";
                }
                else
                {
                    // Format: "<amount> <token>, <amount> <token>"
                    var sb = new System.Text.StringBuilder();
                    // Example: entries A→3 and B→7 produce "3 A, 7 B"; the order follows the
                    // collection's enumeration order.
                    foreach (var kvp in balances)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append($"{kvp.Value} {kvp.Key}");
                    }
                    _walletLabel.Text = sb.ToString();
                }
            }
            catch (Exception ex) 
            {
                _walletLabel.Text = "Error";
                // The message gives a short line, and ToString then adds the exception type and
                // stack trace.
                Rhino.RhinoApp.WriteLine("Wallet error: " + ex.Message);
                Rhino.RhinoApp.WriteLine("Wallet error details: " + ex.ToString());
            }
            finally 
            {
                _refreshWalletButton.Enabled = true;
            }
        }

        // ---------------- Constructor ----------------
        public LicensingDialog()
        {
            // ---------------- Dialog basics ----------------
            Title = "Prisarix Account";
            Resizable = false; // fixed width/height
            ShowInTaskbar = true;
            Topmost = true;
            Padding = new Padding(24, 20, 24, 20);
            // Width stays at these values; AdjustHeightForTab recomputes the height within 280 to
            // 900.
            MinimumSize = new Size(600, 0); // initial; height is adjusted dynamically
            ClientSize  = new Size(640, 370); // initial; height is adjusted dynamically

            // ---------------- Pages ----------------
            _loginPage = BuildLoginPage();

            _registerPage = BuildRegisterPage();

            _forgotPage = BuildForgotPasswordPage();

            // This order fixes the tab indices (0 login, 1 register, 2 forgot password) that
            // UpdateDefaultAndEnabled, the Shown handler, the GoTo methods and the Email and
            // Password properties compare against.
            _tabs.Pages.Add(_loginPage);
            _tabs.Pages.Add(_registerPage);
            _tabs.Pages.Add(_forgotPage);

            // ---------------- Bottom buttons bar ----------------
            _buttonsBar = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Items =
                {
                    // Left side: spinner + 'Signed in as ...'
                    new StackLayoutItem(_busy, false),
                    new StackLayoutItem(_busyLabel, false),

                    // Flexible middle spacer
                    new StackLayoutItem(null, true),

                    new StackLayoutItem(_registerButton, false),
                    new StackLayoutItem(_loginButton,    false),
                    new StackLayoutItem(_forgotSendCodeButton, false),
                    new StackLayoutItem(_forgotResetButton, false),
                }
            };

            // ---------------- Root layout ----------------
            Content = new TableLayout
            {
                Padding = new Padding(0),
                Spacing = new Size(0, 12),
                Rows =
                {
                    new TableRow(_tabs) { ScaleHeight = true },
                    new TableRow(_buttonsBar) { ScaleHeight = false }
                }
            };

            // ---------------- Event wiring ----------------
// Update enabled + default button when user switches tabs
            _tabs.SelectedIndexChanged += (_, __) =>
                UpdateDefaultAndEnabled();

            // Enable/disable inline action buttons as user types
            _loginEmail.TextChanged      += (_, __) => UpdateLoginEnabled();
            _loginPassword.TextChanged   += (_, __) => UpdateLoginEnabled();

            // Every register input re-runs the full register check, so the feedback list changes
            // with each keystroke or selection.
            _regFirstName.TextChanged    += (_, __) => UpdateRegisterEnabled();
            _regLastName.TextChanged     += (_, __) => UpdateRegisterEnabled();
            _regEmail.TextChanged        += (_, __) => UpdateRegisterEnabled();
            _regPassword.TextChanged     += (_, __) => UpdateRegisterEnabled();
            _regPasswordConfirm.TextChanged += (_, __) => UpdateRegisterEnabled();
            _regUse.SelectedIndexChanged += (_, __) => UpdateRegisterEnabled();
            _regUse.SelectedIndexChanged += (_, __) => UpdateRegisterEnabled();

            _regAffiliation.TextChanged  += (_, __) => UpdateRegisterEnabled();

            // The email box drives only the step 1 check, and the code and password boxes drive
            // only the step 2 check.
            _forgotEmail.TextChanged     += (_, __) => UpdateForgotStep1Enabled();
            _forgotOtp.TextChanged       += (_, __) => UpdateForgotStep2Enabled();
            _forgotPassword.TextChanged  += (_, __) => UpdateForgotStep2Enabled();
            _forgotConfirm.TextChanged   += (_, __) => UpdateForgotStep2Enabled();

            _loginButton.Click += (_, __) =>
            {
                // The click check is stricter than UpdateLoginEnabled: the button enables for any
                // non-blank email, but here an email without an inner "@" is rejected.
                if (!ValidateLoginInputs()) return;

                ChosenAction = "login";
                Canceled = false;
                _loginFeedback.Visible = false;

                // The email is trimmed, but the password is passed exactly as typed, so leading or
                // trailing spaces stay part of it.
                LoginRequested?.Invoke(
                    _loginEmail.Text?.Trim(),
                    _loginPassword.Text
                );
            };
                
            _registerButton.Click += (_, __) =>
            {
                // Re-running the register check at click time means the request is built only from
                // values that currently pass it.
                if (!ValidateRegister()) return;

                ChosenAction = "register";
                Canceled = false;
                _regFeedback.Visible = false;

                // Names, email and affiliation are trimmed and the password is kept as typed;
                // IntendedUse is null only when nothing is selected, which the check above already
                // rejects.
                var req = new RegisterRequest
                {
                    FirstName   = _regFirstName.Text?.Trim(),
                    LastName    = _regLastName.Text?.Trim(),
                    Email       = _regEmail.Text?.Trim(),
                    Password    = _regPassword.Text,
                    Affiliation = _regAffiliation.Text?.Trim(),
                    IntendedUse = _regUse.SelectedIndex >= 0 ? (string?)_regUse.SelectedValue : null
                };

                RegisterRequested?.Invoke(req);
            };

            _forgotSendCodeButton.Click += (_, __) =>
            {
                // Re-checks the email at click time before asking the parent for a code.
                if (!ValidateForgotStep1()) return;

                ChosenAction = "forgot_otp";
                Canceled = false;
                _forgotFeedback.Visible = false;

                RequestOtpRequested?.Invoke(
                    _forgotEmail.Text?.Trim()
                );
            };

            _forgotResetButton.Click += (_, __) =>
            {
                if (!ValidateForgotStep2()) return;

                ChosenAction = "forgot_reset";
                Canceled = false;
                _forgotFeedback.Visible = false;

                // The email comes from the step 1 box, which is hidden in step 2 but keeps its
                // text, so the reset targets the address entered before ShowForgotStep2.
                ResetPasswordRequested?.Invoke(
                    _forgotEmail.Text?.Trim(),
                    _forgotOtp.Text?.Trim(),
                    _forgotPassword.Text
                );
            };

            // Wallet Refresh
            _refreshWalletButton.Click += (_, __) =>
            {
                // Does nothing until ShowLoggedInSafe has stored an email.
                if (!string.IsNullOrEmpty(_currentUserEmail))
                    FetchWallet(_currentUserEmail);
            };

            // Autofocus first editable field
            Shown += (_, __) =>
            {
                // Focuses the first input of the visible tab; on the forgot tab, the active step
                // decides between the email box and the code box.
                if (_tabs.SelectedIndex == 0) _loginEmail.Focus();
                else if (_tabs.SelectedIndex == 1) _regFirstName.Focus();
                else
                {
                    if (_forgotStep1Panel.Visible) _forgotEmail.Focus();
                    else _forgotOtp.Focus();
                }

                // Measures again once the window is actually shown, because measurements taken
                // during construction can fail and are ignored.
                AdjustHeightForTab();
            };

            // Start unselected
            _regUse.SelectedIndex = -1;
            // Sets button visibility, the default button and the enabled states for the login tab
            // before the dialog is first shown.
            UpdateDefaultAndEnabled();
            AdjustHeightForTab();
        }

        // ---------------- Page builders ----------------
        private TabPage BuildLoginPage() {
            // The login page stacks a centered instruction, a two-row grid with 120-pixel
            // right-aligned labels, a right-aligned forgot-password link and the feedback label.
            var instructions = new
                Label { Text =
                                   "Sign in with your Prisarix account.", Wrap = WrapMode.Word, TextAlignment = TextAlignment.Center };

            var emailLabel = new
                Label { Text = "Email", Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            var passwordLabel = new
                Label { Text = "Password", Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

            var loginTable = new TableLayout {
                Spacing = new Size(12, 12),
                Rows        =
                {
                    new TableRow(emailLabel,    _loginEmail),
                    new TableRow(passwordLabel, _loginPassword)
                }
            };

            var forgot = new LinkButton { Text = "Forgot Password?" };
            // The link switches to the reset tab and copies the login email into it.
            forgot.Click += (_, __) => GoToForgotTab();

            return new TabPage {
                Text    = "Login",
                Content = new TableLayout {
                    Spacing     = new Size(0, 12),
                    Rows        =
                {
                    new TableRow(new TableCell(instructions, true)),
                    new TableRow(loginTable),
                    new TableRow(new TableCell(new TableLayout
                    {
                        Rows = { new TableRow(null, new TableCell(forgot)) },
                        Spacing = Size.Empty
                    })),
                    new TableRow(_loginFeedback)
                }
                }
            };
        }
        // ---------------- Forgot Password page + step panels ----------------
        private TabPage BuildForgotPasswordPage()
        {
            // The reset page keeps both step panels in its rows, with only one visible at a time,
            // above a shared feedback label.
            var instructions = new Label
            {
                Text = "Reset your password.",
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Center
            };

            // Step 1 labels/layout
            var emailLabel1 = new Label
            {
                Text = "Email",
                Width = 120,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            var step1Table = new TableLayout
            {
                Spacing = new Size(12, 12),
                Rows =
                {
                    new TableRow(
                        emailLabel1,
                        _forgotEmail
                    ),
                }
            };

            // Step 1 asks only for the email; the same _forgotEmail box also supplies the address
            // for the step 2 reset event.
            _forgotStep1Panel.Items.Add(new StackLayoutItem(new Label { Text = "Enter your email to receive a verification code." }, HorizontalAlignment.Center, false));
            _forgotStep1Panel.Items.Add(new StackLayoutItem(step1Table, HorizontalAlignment.Stretch, false));
            _forgotStep1Panel.Spacing = 12;

            // Step 2 labels/layout
            var otpLabel = new Label
            {
                Text = "Code",
                Width = 120,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            var newPwLabel = new Label
            {
                Text = "New Password",
                Width = 120,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            var confirmLabel = new Label
            {
                Text = "Confirm",
                Width = 120,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            var step2Table = new TableLayout
            {
                Spacing = new Size(12, 12),
                Rows =
                {
                    new TableRow(otpLabel,    _forgotOtp),
                    new TableRow(newPwLabel,  _forgotPassword),
                    new TableRow(confirmLabel, _forgotConfirm)
                }
            };

            // Step 2 groups the code, new password and confirmation, all checked together by
            // UpdateForgotStep2Enabled.
            _forgotStep2Panel.Items.Add(new StackLayoutItem(new Label { Text = "Enter the code sent to your email and your new password." }, HorizontalAlignment.Center, false));
            _forgotStep2Panel.Items.Add(new StackLayoutItem(step2Table, HorizontalAlignment.Stretch, false));
            _forgotStep2Panel.Spacing = 12;

            _forgotStep2Panel.Visible = false; // start in step 1

            return new TabPage
            {
                Text = "Forgot Password",
                Content = new TableLayout
                {
                    Spacing = new Size(0, 12),
                    Rows =
                    {
                        new TableRow(new TableCell(instructions, true)),

                        // only one of these is visible at a time
                        new TableRow(_forgotStep1Panel),
                        new TableRow(_forgotStep2Panel),

                        new TableRow(_forgotFeedback)
                    }
                }
            };
        }

        private TabPage BuildRegisterPage()
        {
            // The asterisks mark fields that UpdateRegisterEnabled requires; affiliation has no
            // asterisk and is never checked.
            var top = new Label { Text = "Create an Prisarix account. Fields with * are required.", Wrap = WrapMode.Word, TextAlignment = TextAlignment.Center };

            var firstNameLabel = new Label { Text = "First name *", Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            var lastNameLabel  = new Label { Text = "Last name *",  Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            var emailLabelR    = new Label { Text = "Email *",      Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            var pwLabel        = new Label { Text = "Password *",   Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            var pw2Label       = new Label { Text = "Confirm *",    Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            var useLabel       = new Label { Text = "Intended use *", Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            var robloxLabel    = new Label { Text = "Affiliation",    Width = 120, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

            var fields = new TableLayout {
                Spacing = new Size(12, 10),
                Rows        =
                {
                    new TableRow(firstNameLabel, _regFirstName),
                    new TableRow(lastNameLabel,  _regLastName),
                    new TableRow(emailLabelR,    _regEmail),
                    new TableRow(pwLabel,        _regPassword),
                    new TableRow(pw2Label,       _regPasswordConfirm),
                    new TableRow(useLabel,       _regUse),
                    new TableRow(robloxLabel,    _regAffiliation)
                }
            };

            return new TabPage {
                Text    = "Register",
                Content = new TableLayout {
                    Spacing     = new Size(0, 12),
                    Rows        =
                {
                    new TableRow(new TableCell(top, true)),
                    new TableRow(fields),
                    new TableRow(_regFeedback)
                }
                }
            };
        }

        // ---------------- UI state sync ----------------
        /// <summary>
        /// Update which tab is default + enable/disable buttons.
        /// Called when the tab or the forgot-password step changes.
        /// </summary>
        private void UpdateDefaultAndEnabled()
        {
            // Index 2 marks the forgot tab; for any index outside 0 to 2 all three flags are
            // false, and the default button falls to the reset branch.
            int idx = _tabs.SelectedIndex;
            bool isLogin    = (idx == 0);
            bool isRegister = (idx == 1);
            bool isForgot   = (idx == 2);

            // Buttons visible depending on active page
            _loginButton.Visible    = isLogin;
            _registerButton.Visible = isRegister;

            // Step panel visibility survives tab switches, so returning to the forgot tab resumes
            // whichever step was showing.
            bool forgotStep1Active = _forgotStep1Panel.Visible;
            _forgotSendCodeButton.Visible = isForgot && forgotStep1Active;
            _forgotResetButton.Visible    = isForgot && !forgotStep1Active;

            // Default button (Enter key triggers this one)
            if (isLogin)
                DefaultButton = _loginButton;
            else if (isRegister)
                DefaultButton = _registerButton;
            else
                DefaultButton = forgotStep1Active ? _forgotSendCodeButton : _forgotResetButton;

            // Recheck enabled states
            UpdateLoginEnabled();
            // Runs on every tab switch, so with empty register fields the full list of register
            // issues is already shown in that tab's feedback label.
            UpdateRegisterEnabled();
            // Only the active reset step's check runs; the other step's button is hidden anyway.
            if (forgotStep1Active)
                UpdateForgotStep1Enabled();
            else
                UpdateForgotStep2Enabled();

            // Ensure the window height fits current tab's needs (prevents clipping the feedback bar)
            AdjustHeightForTab();
        }

        /// <summary>
        /// Checks only that both fields are filled; ValidateLoginInputs checks the email format
        /// when the button is clicked.
        /// </summary>
        private void UpdateLoginEnabled()
        {
            bool ok = !string.IsNullOrWhiteSpace(_loginEmail.Text)
                      && !string.IsNullOrEmpty(_loginPassword.Text);
            _loginButton.Enabled = ok;
            _loginFeedback.Visible = false;
        }

        /// <summary>
        /// Collects every failing rule instead of stopping at the first, shows them one per line,
        /// and enables Register only when the list is empty; ValidateRegister reuses this as the
        /// click-time check.
        /// </summary>
        private void UpdateRegisterEnabled()
        {
            var issues = new List<string>();

            if (string.IsNullOrWhiteSpace(_regFirstName.Text)) issues.Add("First name is required.");
            if (string.IsNullOrWhiteSpace(_regLastName.Text))  issues.Add("Last name is required.");

            if (string.IsNullOrWhiteSpace(_regEmail.Text))
                issues.Add("Email is required.");
            else if (!_regEmail.Text.Contains("@") || _regEmail.Text.StartsWith("@") || _regEmail.Text.EndsWith("@"))
                issues.Add("Please enter a valid email address.");

            var pwd     = _regPassword.Text ?? string.Empty;
            var confirm = _regPasswordConfirm.Text ?? string.Empty;

            if (string.IsNullOrEmpty(pwd))
            {
                issues.Add("Password is required.");
                _regPassword.ToolTip = "Please enter a password.";
            }
            else
            {
                // Password rules run only on non-empty input; the returned message also becomes
                // the tooltip, which is cleared to empty once every rule passes.
                var pwIssue = DescribePasswordIssues(pwd);
                if (pwIssue != null)
                    issues.Add(pwIssue);

                _regPassword.ToolTip = pwIssue ?? string.Empty;
            }

            // An ordinal comparison means the confirm box must match character for character, case
            // included, with culture ignored.
            if (!string.Equals(pwd, confirm, StringComparison.Ordinal))
            {
                issues.Add("Passwords do not match.");
                _regPasswordConfirm.ToolTip = "Passwords do not match.";
            }
            else
            {
                _regPasswordConfirm.ToolTip = string.Empty;
            }

            // A selection is required because the drop-down starts with index -1.
            if (_regUse.SelectedIndex < 0)
                issues.Add("Please select your intended use.");

            _regFeedback.Text    = issues.Count == 0 ? string.Empty : string.Join("\n", issues);
            _regFeedback.Visible = issues.Count > 0;
            _registerButton.Enabled = (issues.Count == 0);
        }

        /// <summary>
        /// Any trimmed email containing "@" enables Send Code here, so even a lone "@" passes.
        /// </summary>
        private void UpdateForgotStep1Enabled()
        {
            var email = _forgotEmail.Text?.Trim();
            bool ok = !string.IsNullOrWhiteSpace(email) && email.Contains("@");
            _forgotSendCodeButton.Enabled = ok;
            _forgotFeedback.Visible = false;
        }

        /// <summary>
        /// Unlike registration, the new password here needs only 8 characters; no digit or letter
        /// rules apply.
        /// </summary>
        private void UpdateForgotStep2Enabled()
        {
            var otp     = _forgotOtp.Text?.Trim();
            var pw      = _forgotPassword.Text;
            var confirm = _forgotConfirm.Text;

            var issues = new List<string>();

            // Example: " 12 " trims to "12" and fails, while "1234" passes; there is no upper
            // limit and no digit-only check.
            if (string.IsNullOrWhiteSpace(otp) || otp.Length < 4)
                issues.Add("Enter valid code.");

            if (string.IsNullOrEmpty(pw))
                issues.Add("Password required.");
            else if (pw.Length < 8)
                issues.Add("Password too short.");

            // != compares ordinally, so a difference in case counts as a mismatch.
            if (pw != confirm)
                issues.Add("Passwords do not match.");

            // With no issues the join yields an empty string and the label is hidden.
            _forgotFeedback.Text = string.Join("\n", issues);
            _forgotFeedback.Visible = (issues.Count > 0);
            _forgotResetButton.Enabled = (issues.Count == 0);
        }

        // ---------------- Tab helpers & validation ----------------
        public void GoToLoginTab(string? emailToPrefill = null, bool showHint = true)
        {
            _tabs.SelectedIndex = 0;

            // A null or blank prefill leaves the existing email text in place.
            if (!string.IsNullOrWhiteSpace(emailToPrefill))
                _loginEmail.Text = emailToPrefill;

            // The password is always cleared, whatever was prefilled.
            _loginPassword.Text = string.Empty;

            if (showHint)
            {
                _loginFeedback.Text       = "Account created. Please sign in.";
                _loginFeedback.TextColor  = Colors.ForestGreen;
                _loginFeedback.Visible    = true;
            }
            else
            {
                _loginFeedback.Visible = false;
            }

            // Recomputes button visibility and enabled state after the fields above have changed.
            UpdateDefaultAndEnabled();
            _loginEmail.Focus();
        }

        public void GoToForgotTab()
        {
            // Copies the login email even when it is empty, then resets the flow to step 1 with
            // the code and passwords cleared.
            _tabs.SelectedIndex = 2;
            _forgotEmail.Text = _loginEmail.Text;

            // Reset to step 1
            _forgotStep1Panel.Visible = true;
            _forgotStep2Panel.Visible = false;
            _forgotOtp.Text = "";
            _forgotPassword.Text = "";
            _forgotConfirm.Text = "";
            _forgotFeedback.Visible = false;

            UpdateDefaultAndEnabled();
            _forgotEmail.Focus();
        }

        public void ShowForgotStep2()
        {
            // The parent calls this after a code has been requested; the step 1 email keeps its
            // value for the reset event.
            _forgotStep1Panel.Visible = false;
            _forgotStep2Panel.Visible = true;
            _forgotFeedback.Visible = false;

            UpdateDefaultAndEnabled();
            _forgotOtp.Focus();
        }

        private bool ValidateLoginInputs()
        {
            // Example: "  a@b " trims to "a@b" and passes, while "a@" fails with the valid-address
            // message.
            var email = _loginEmail.Text?.Trim();
            var pwd   = _loginPassword.Text;

            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(pwd))
            {
                _loginFeedback.Text    = "Please enter both email and password.";
                _loginFeedback.Visible = true;
                return false;
            }

            if (!email.Contains("@") || email.StartsWith("@") || email.EndsWith("@"))
            {
                _loginFeedback.Text    = "Please enter a valid email address.";
                _loginFeedback.Visible = true;
                return false;
            }

            _loginFeedback.Visible = false;
            return true;
        }

        private bool ValidateRegister()
        {
            // Re-runs the live check and reads the button state it leaves, so the click-time rule
            // always matches the one that enabled the button; the two methods below work the same
            // way.
            UpdateRegisterEnabled();
            return _registerButton.Enabled;
        }

        private bool ValidateForgotStep1()
        {
            UpdateForgotStep1Enabled();
            return _forgotSendCodeButton.Enabled;
        }

        private bool ValidateForgotStep2()
        {
            UpdateForgotStep2Enabled();
            return _forgotResetButton.Enabled;
        }

        // ---------------- Height adjuster: expand/contract to fit content (no clipping) ----------------
        private void AdjustHeightForTab()
        {
            try
            {
                // Content is the root TableLayout set in the constructor; if the cast or a
                // measurement throws, the catch leaves the size unchanged.
                var root = (TableLayout)Content;
                int paddingV = root.Padding.Top + root.Padding.Bottom;
                int spacingV = root.Spacing.Height;                                 // vertical spacing between rows
                // Measure tabs and bar with current width so wrapped text is accounted for
                var tabsPref = _tabs.GetPreferredSize(new SizeF(ClientSize.Width, int.MaxValue));
                var barPref  = _buttonsBar!.GetPreferredSize(new SizeF(ClientSize.Width, int.MaxValue));

                // The root has two rows, so one spacing gap is added. Example: tabs 300, bar 30,
                // padding 0 and spacing 12 give 342, which is within bounds; 950 is cut to 900 and
                // 200 is raised to 280.
                float target = tabsPref.Height + barPref.Height + paddingV + spacingV;
                target = Math.Max(280f, Math.Min(900f, target)); // sane bounds

                // The size is reassigned only when the height differs, so repeated calls with
                // unchanged content do not resize the window.
                if (ClientSize.Height != target)
                    ClientSize = new Size(ClientSize.Width, (int)target);
            }
            catch
            {
                // ignore measurement errors (e.g., during initial construction)
            }
        }

        // ---------------- Simple password rule checker (registration) ----------------
        private static string? DescribePasswordIssues(string? pwd)
        {
            pwd ??= string.Empty;
            var issues = new List<string>();

            // Each unmet rule adds a bullet. Example: "abcdefgh" yields the number and uppercase
            // bullets, while "Abcdefg1" yields null; the letter classes match ASCII letters only.
            if (pwd.Length < 8)
                issues.Add("• at least 8 characters");
            if (!Regex.IsMatch(pwd, @"\d"))
                issues.Add("• at least one number");
            if (!Regex.IsMatch(pwd, @"[A-Za-z]"))
                issues.Add("• at least one letter");

            if (!Regex.IsMatch(pwd, @"[A-Z]"))
                issues.Add("• at least one uppercase letter");

            if (issues.Count == 0) return null; // valid
            return "Password must include:\n" + string.Join("\n", issues);
        }

        /// <summary>
        /// Start a visual "busy" state (disables editing + shows spinner + label).
        /// Call this the instant the user clicks a button that kicks off network work.
        /// </summary>
        public void StartBusy(string? text)
        {
            // Show message
            _busyLabel.Text    = string.IsNullOrWhiteSpace(text) ? "Working…" : text;
            // Shown together with the spinner on the bottom bar's left side.
            _busyLabel.Visible = true;

            // Show/animate spinner
            _busy.Visible      = true;
            _busy.Enabled      = true;

            // Disable inputs so user can't mash buttons while waiting
            _tabs.Enabled                  = false;
            // Buttons disabled here are re-enabled only when EndBusy calls
            // UpdateDefaultAndEnabled, which recomputes them from the fields instead of restoring
            // earlier values.
            _loginButton.Enabled           = false;
            _registerButton.Enabled        = false;
            _forgotSendCodeButton.Enabled  = false;
            _forgotResetButton.Enabled     = false;

            Invalidate(); // force layout update in bottom bar
        }

        /// <summary>
        /// End the visual "busy" state and restore interactivity.
        /// </summary>
        public void EndBusy()
        {
            _busy.Enabled      = false;
            _busy.Visible      = false;
            _busyLabel.Visible = false;

            // Re-enabling the tabs restores editing and tab switching before the enabled states
            // are recomputed.
            _tabs.Enabled      = true;

            // Return focus-driven enable/disable state to normal
            UpdateDefaultAndEnabled();

            Invalidate();
        }

        /// <summary>
        /// Convenience: begin and return an IDisposable that will end the busy state
        /// when disposed. Useful if you want to write `using (dlg.BeginBusy("..." )) { ... }`.
        /// </summary>
        public IDisposable BeginBusy(string? text)
        {
            // Call visual start on UI thread safely even if we're not on it
            var app = Application.Instance;
            // Invoke waits until StartBusy has run on the UI thread, so the busy state is set
            // before the caller's work begins; without an application instance it runs on the
            // current thread.
            if (app != null)
                app.Invoke(() => StartBusy(text));
            else
                StartBusy(text);

            // Disposing the returned scope ends the busy state, so each BeginBusy is paired with a
            // single EndBusy.
            return new BusyScope(this);
        }

        private sealed class BusyScope : IDisposable
        {
            private readonly LicensingDialog _dlg;
            /// <summary>
            /// Set on the first Dispose, so later Dispose calls return without calling EndBusy
            /// again.
            /// </summary>
            private bool _disposed;

            public BusyScope(LicensingDialog dlg) => _dlg = dlg;

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;

                var app = Application.Instance;
                // AsyncInvoke does not wait, so Dispose returns before EndBusy has run.
                if (app != null)
                    app.AsyncInvoke(() => _dlg.EndBusy()); // UI-friendly
                else
                    _dlg.EndBusy();
            }
        }

        /// <summary>
        /// Tab 0 gives the login email; any other tab, including forgot password, gives the
        /// register email.
        /// </summary>
        public string? Email =>
            _tabs.SelectedIndex == 0 ? _loginEmail.Text?.Trim()    : _regEmail.Text?.Trim();

        /// <summary>
        /// Chosen by the same tab rule as Email and returned untrimmed.
        /// </summary>
        public string? Password =>
            _tabs.SelectedIndex == 0 ? _loginPassword.Text         : _regPassword.Text;

        public string? FirstName    => _regFirstName.Text?.Trim();
        public string? LastName     => _regLastName.Text?.Trim();

        public string? Affiliation  => _regAffiliation.Text?.Trim();
        /// <summary>
        /// Null until an intended-use option has been selected.
        /// </summary>
        public string? IntendedUseText => _regUse.SelectedIndex >= 0 ? (string?)_regUse.SelectedValue : null;
    }
}
