/*
 * Shows a license summary dialog with the time remaining, the expiry in local time and the user's
 * wallet balances. The constructor builds the layout and fills the expiry texts from the given UTC
 * time. The wallet is fetched asynchronously through PrisarixAuth.GetWalletBalanceAsync once the
 * dialog appears. After it closes, callers read Canceled and ChosenAction to learn whether the
 * user chose logout.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using Rhino;
using Prisarix.UserAuth;

namespace Prisarix.Grasshopper
{
  public class LicenseStatusDialog : Dialog
  {
    /// <summary>
    /// Set to "logout" only by the Logout button; it stays null on any other close.
    /// </summary>
    public string? ChosenAction;
    /// <summary>
    /// Starts true, so closing with Close, Escape or the window frame all count as cancel; only
    /// Logout clears it.
    /// </summary>
    public bool Canceled = true;

    readonly DateTime _expiresAtUtc;
    readonly string _userName;
    readonly Label _expiresLabel;
    readonly Label _remainingLabel;
    readonly Label _walletLabel;

    public LicenseStatusDialog(DateTime expiresAtUtc, string userName)
    {
      Title = "Prisarix – License Status";
      Resizable = false;
      ShowInTaskbar = true;
      Topmost = true;
      Padding = new Padding(24, 20, 24, 20);
      MinimumSize = new Size(520, 0);
      ClientSize = new Size(560, 260);

      _expiresLabel = new Label
      {
        Font = new Font(SystemFont.Bold, 14),
        TextColor = Colors.ForestGreen
      };
      _remainingLabel = new Label
      {
        Font = new Font(SystemFont.Bold, 14),
        TextColor = Colors.ForestGreen
      };
      _walletLabel = new Label
      {
        Font = new Font(SystemFont.Bold, 14),
        TextColor = Colors.ForestGreen,
        Text = "Loading wallet..."
      };

      _expiresAtUtc = expiresAtUtc;
      _userName = userName;

      // Info Panel
      var infoPanel = new Panel
      {
        BackgroundColor = Color.FromArgb(232, 247, 237, 255)
      };

      infoPanel.Content = new StackLayout
      {
        Padding = new Padding(16),
        Spacing = 8,
        Items =
        {
          new Label { Text = "License active", Font = new Font(SystemFont.Bold, 16), TextColor = Colors.ForestGreen },
          _remainingLabel,
          _expiresLabel,
          new StackLayoutItem(new Panel { Height = 1, BackgroundColor = Colors.Gray }, true),
          new Label { Text = "Wallet Balance:", Font = new Font(SystemFont.Bold, 12), TextColor = Colors.ForestGreen },
          _walletLabel
        }
      };

      // Buttons
      var closeButton = new Button { Text = "Close" };
      var logoutButton = new Button { Text = "Logout" };

      Content = new TableLayout
      {
        Padding = new Padding(0),
        Spacing = new Size(0, 14),
        Rows =
        {
          new TableRow(infoPanel),
          new TableRow(new TableLayout
          {
            Spacing = new Size(8, 0),
            Rows =
            {
              new TableRow(
                new TableCell(closeButton, false),
                new TableCell(null, true),
                new TableCell(logoutButton, false)
              )
            }
          })
        }
      };

      // Enter triggers Logout and Escape triggers Close, so each key runs the same handler as its
      // button.
      DefaultButton = logoutButton;
      AbortButton = closeButton;

      closeButton.Click += (_, __) =>
      {
        Canceled = true;
        Close();
      };

      logoutButton.Click += (_, __) =>
      {
        ChosenAction = "logout";
        Canceled = false;
        Close();
      };

      // The expiry texts are computed once here and are not refreshed while the dialog stays open.
      UpdateTexts();
      // The wallet request starts only after the dialog is displayed, so "Loading wallet..." shows
      // until it completes.
      Shown += (_, __) => FetchWallet();
    }

    /// <summary>
    /// Errors are caught here because an async void method gives the caller no task to observe
    /// them; failures go to the label, the Rhino command line and a message box.
    /// </summary>
    async void FetchWallet()
    {
      try
      {
        var wallet = await PrisarixAuth.GetWalletBalanceAsync(_userName);
        if (wallet == null || wallet.Count == 0)
        {
          _walletLabel.Text = "0 Tokens";
        }
        else
        {
          var sb = new System.Text.StringBuilder();
          // Each entry is written as value then key, separated by commas; for example, entries A=5
          // and B=2 give "5 A, 2 B".
          foreach (var kvp in wallet)
          {
            if (sb.Length > 0) sb.Append(", ");
            sb.Append($"{kvp.Value} {kvp.Key}");
          }
          _walletLabel.Text = sb.ToString();
        }
      }
      catch (Exception ex)
      {
        _walletLabel.Text = "Error loading wallet";
        RhinoApp.WriteLine("Wallet error: " + ex.Message);
        // The message box is queued through AsyncInvoke, so it runs later from the UI loop rather
        // than inside this catch block.
        Application.Instance.AsyncInvoke(() =>
        {
          MessageBox.Show(this, "Failed to load wallet:\n" + ex.Message, "Wallet Error", MessageBoxButtons.OK, MessageBoxType.Error);
        });
      }
    }

    void UpdateTexts()
    {
      var localExpire = _expiresAtUtc.ToLocalTime();
      var remaining = _expiresAtUtc - DateTime.UtcNow;
      // An expiry that has already passed would give a negative span, so it is clamped to keep the
      // displayed time from going below zero.
      if (remaining < TimeSpan.Zero) remaining = TimeSpan.Zero;

      _remainingLabel.Text = $"Time remaining: {FormatRemaining(remaining)}";
      _expiresLabel.Text = $"Expires: {localExpire:G}";
    }

    static string FormatRemaining(TimeSpan t)
    {
      var parts = new List<string>();
      // t.Days is only the whole-day part: 2.5 days gives "2 days" and exactly one day gives "1
      // day".
      if (t.Days > 0) parts.Add($"{t.Days} day{(t.Days == 1 ? "" : "s")}");
      return string.Join(" ", parts);
    }
  }
}
