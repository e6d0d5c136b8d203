using System.IO;
using Eto.Stub;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    // Jobs that open the plug-in's Eto windows, under the Eto platform stand-in started on the
    // test's own thread, as Rhino starts its platform before the plug-in loads.
    public class EtoDialogTests
    {
        public EtoDialogTests()
        {
            StubPlatform.Start();
            StubPlatform.ModalTimeout = TimeSpan.FromSeconds(5);
        }

        // Web Viewer's menu item shows a window with a web view on map.html beside the plug-in.
        [Fact]
        public void WebViewerMenuItemShowsTheViewerWindow()
        {
            var shown = new List<Eto.Forms.Form>();
            var views = new List<Eto.Forms.WebView>();
            EventHandler<Eto.WidgetCreatedEventArgs> created = (s, e) =>
            {
                if (e.Instance is Eto.Forms.Form form) form.Shown += (_, __) => shown.Add(form);
                if (e.Instance is Eto.Forms.WebView view) views.Add(view);
            };
            Eto.Platform.Instance.WidgetCreated += created;
            try { Definition.Run("place W = Web Viewer\nmenu W = Show Web Viewer"); }
            finally { Eto.Platform.Instance.WidgetCreated -= created; }

            Assert.Single(shown);
            Assert.Equal(new Uri(Path.Combine(PrisarixPath.Bin, "map.html")), views.Single().Url);
        }

        // The License button without a valid token opens the licensing dialog; a login there asks
        // the account server stand-in, which refuses, and the dialog shows the refusal.
        [Fact]
        public void LicensingDialogLoginShowsTheRefusal()
        {
            EventHandler<Eto.WidgetCreatedEventArgs> created = (s, e) =>
            {
                if (e.Instance is LicensingDialog dialog) dialog.Shown += (_, __) =>
                {
                    dialog.Children.OfType<Eto.Forms.TextBox>().First().Text = "ada@example.org";
                    dialog.Children.OfType<Eto.Forms.PasswordBox>().First().Text = "secret";
                    dialog.Children.OfType<Eto.Forms.Button>().First(b => b.Text == "Login").PerformClick();
                };
            };
            var errors = new StringWriter();
            var stderr = Console.Error;
            Eto.Platform.Instance.WidgetCreated += created;
            Console.SetError(errors);
            try { new LicenseComponent().OnButtonClick(null, null); }
            finally { Console.SetError(stderr); Eto.Platform.Instance.WidgetCreated -= created; }

            Assert.Contains("Prisarix: Authentication failed:\nWrong username or password.", errors.ToString().Replace("\r", ""));
        }
    }
}
