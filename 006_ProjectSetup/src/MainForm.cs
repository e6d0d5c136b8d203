/*
 * Shows a map dialog where the user picks a latitude/longitude box, then fetches data layers for
 * that box into a folder they choose. On first show, map script and image assets are saved to a
 * temporary folder and a local HTML page is loaded into a WebView. The page reports its selection
 * by changing its document title, which is parsed into the bound fields. Typed coordinates and the
 * toolbar buttons push commands back to the page through ExecuteScript. The download button checks
 * the box size, asks for a file name, and runs the requested layers on a background task that
 * shares results through the layer lists, the error list and _downloadError, marshalling every
 * control update onto the UI thread.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Core.Process;
using Color = Eto.Drawing.Color;

namespace ProjectSetup;

/// <summary>
/// The result state (Folder, FileNameStr, SuccessfulLayers, DownloadErrors) is public, so what the
/// last run saved stays readable from outside the dialog after it closes.
/// </summary>
public class MainForm : Dialog
{
    private WebView webView;

    private ProgressBar progressBar;
    private Label progressLabel;
    /// <summary>
    /// The current selection in degrees, written by page messages and by valid typed input and read
    /// by the download steps. When minLat and maxLat are both zero, the download button takes that
    /// to mean no selection has arrived yet.
    /// </summary>
    private double minLat, minLon, maxLat, maxLon;
    /// <summary>
    /// These are set only by title messages with seven or more parts; until one arrives both stay
    /// null.
    /// </summary>
    private string? granularity;
    private string? layersStr;
    /// <summary>
    /// Both lists are cleared at the start of each run and filled per layer by
    /// RunFullDownloadProcess on the background thread, then read on the UI thread by DownloadData
    /// once the task has finished.
    /// </summary>
    public List<string> DownloadErrors { get; private set; } = new List<string>();
    public List<string> SuccessfulLayers { get; private set; } = new List<string>();
    /// <summary>
    /// Set from the save dialog just before a download: Folder gets the directory and FileNameStr
    /// only the file name.
    /// </summary>
    public string Folder = string.Empty;
    public string FileNameStr = string.Empty;
    /// <summary>
    /// A unique folder under the system temp path that holds map.html and its assets; OnClosing
    /// deletes it.
    /// </summary>
    private string? tempFolder;
    private PixelLayout progressBarLayout;

    /// <summary>
    /// Written by the background task, either in its catch or at the end of RunFullDownloadProcess.
    /// DownloadData reads it after the await and then resets it to null, so an error never carries
    /// into the next run.
    /// </summary>
    private Exception? _downloadError;

    private string? runId;

    public MainForm()
    {
        Title = "Prisarix.io Project Setup";
        ClientSize = new Size(1100, 700);
        InitializeComponents();
    }

    /// <summary>
    /// Chains to the default constructor, so the layout exists before runId is stored.
    /// </summary>
    public MainForm(string runId) : this()
    {
        this.runId = runId;
    }

    /// <summary>
    /// While isManualSelection is true, BOUNDS messages from the page are ignored; only the clear
    /// button sets it back to false. ignoreTextChange mutes BoundsInput_TextChanged while the code
    /// itself rewrites the text boxes.
    /// </summary>
    private bool isManualSelection = false;
    private bool ignoreTextChange = false;

    private TextBox txtMinLat, txtMinLon, txtMaxLat, txtMaxLon;
    private Button btnDownload, btnDraw, btnEdit, btnClear;
    private Label lblStatus;

    private void InitializeComponents()
    {
        // Text Inputs for coordinates
        webView = new WebView();
        txtMinLat = new TextBox { PlaceholderText = "Min Lat" };
        txtMinLon = new TextBox { PlaceholderText = "Min Lon" };
        txtMaxLat = new TextBox { PlaceholderText = "Max Lat" };
        txtMaxLon = new TextBox { PlaceholderText = "Max Lon" };

        // All four boxes share one handler that re-reads all four, so nothing reaches the page
        // until every box holds a valid number.
        txtMinLat.TextChanged += BoundsInput_TextChanged;
        txtMinLon.TextChanged += BoundsInput_TextChanged;
        txtMaxLat.TextChanged += BoundsInput_TextChanged;
        txtMaxLon.TextChanged += BoundsInput_TextChanged;

        // Draw Button (Icon)
        btnDraw = new Button { Text = "✏", ToolTip = "Draw Area", Size = new Size(32, 32) };
        // These scripts call functions that the loaded page must define; they do nothing before
        // the page has loaded.
        btnDraw.Click += (s, e) => webView.ExecuteScript("startDraw();");

        // Edit Button (Icon)
        btnEdit = new Button { Text = "🔧", ToolTip = "Edit Area", Size = new Size(32, 32) };
        btnEdit.Click += (s, e) => webView.ExecuteScript("startEdit();");

        // Clear Button (Icon)
        btnClear = new Button { Text = "❌", ToolTip = "Clear Selection", Size = new Size(32, 32) };
        btnClear.Click += BtnClear_Click;

        // Download Button
        btnDownload = new Button { Text = "Download Project Data", BackgroundColor = Colors.LightBlue };
        btnDownload.Click += BtnDownload_Click;

        // Progress
        progressBar = new ProgressBar { Visible = true, Height = 5 };
        progressBar.Value = 0;

        progressLabel = new Label
        {
            Text = "test",
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        // This panel will position the progressBar and label so they overlap
        progressBarLayout = new PixelLayout();

        // Progress bar fills width
        progressBarLayout.Add(progressBar, 0, 0);
        // Both controls sit at the origin of a PixelLayout, so the label overlays the bar; the
        // SizeChanged handler below stretches the bar and recenters the label.
        progressBarLayout.Add(progressLabel, 0, 0); // Initial position (centered later)

        // DownloadData shows this panel and hides it again when it ends.
        progressBarLayout.Visible = false;

        progressBarLayout.SizeChanged += (s, e) =>
        {
            progressBar.Width = progressBarLayout.Width; // Fill
                                                         // Center label
            var x = (progressBarLayout.Width - progressLabel.Width) / 2;
            // Centering example: with a layout 800 wide and a label 120 wide, x = (800 - 120) / 2
            // = 340; y centers the label on height the same way.
            var y = (progressBarLayout.Height - progressLabel.Height) / 2;
            progressBarLayout.Move(progressLabel, x, y);
        };

        // Status bar
        lblStatus = new Label { Text = "Ready", VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center };

        // === Main layout ===
        // Toolbar
        var toolbar = new TableLayout
        {
            Padding = new Padding(10),
            Spacing = new Size(5, 5),
            Rows = {
                new TableRow(
                    btnDraw,
                    btnEdit,
                    btnClear,
                    new TableCell(lblStatus, true),
                    btnDownload
                )
            }
        };

        // Coordinate Inputs Layout
        var coordinatesLayout = new TableLayout
        {
            Padding = 10,
            Spacing = new Size(10, 5),
            Rows = {
                new TableRow(
                    new Label { Text = "Min Lat:", VerticalAlignment = VerticalAlignment.Center }, new TableCell(txtMinLat, true),
                    new Label { Text = "Min Lon:", VerticalAlignment = VerticalAlignment.Center }, new TableCell(txtMinLon, true),
                    new Label { Text = "Max Lat:", VerticalAlignment = VerticalAlignment.Center }, new TableCell(txtMaxLat, true),
                    new Label { Text = "Max Lon:", VerticalAlignment = VerticalAlignment.Center }, new TableCell(txtMaxLon, true)
                )
            }
        };

        // Combine top toolbars
        var topToolbar = new TableLayout
        {
            Rows = {
                coordinatesLayout,
            }
        };

        // Use TableLayout for simpler structure
        var mainTable = new TableLayout();
        mainTable.Rows.Add(topToolbar);
        // Only the map row has ScaleHeight, so it takes all spare height while the input, progress
        // and toolbar rows keep their natural size.
        mainTable.Rows.Add(new TableRow(new TableCell(webView, true)) { ScaleHeight = true });
        mainTable.Rows.Add(new TableRow(new TableCell(progressBarLayout, true)));
        mainTable.Rows.Add(toolbar);

        Content = mainTable;

        // Load HTML after the dialog has a valid handle (on Shown event)
        Shown += async (s, e) => await LoadMapAsync();
    }

    /// <summary>
    /// Fetches each stylesheet, script and image one after another and writes it beside map.html in
    /// a new temp folder. It then copies download_page.html from the program's directory into that
    /// folder and points the WebView at it. A failure in any fetch or file write jumps to the
    /// catch, which only shows a message: the title handler is never attached and no page is
    /// loaded.
    /// </summary>
    private async Task LoadMapAsync()
    {
        // A fresh GUID per dialog means two open dialogs never share or delete each other's files.
        tempFolder = Path.Combine(Path.GetTempPath(), "OsmMapViewer_" + Guid.NewGuid());
        Directory.CreateDirectory(tempFolder);

        try
        {
            using (var client = new HttpClient())
            {
                // Download Leaflet CSS and JS from CDN
                var leafletCss = await client.GetStringAsync("https://unpkg.com/leaflet@1.9.4/dist/leaflet.css");
                File.WriteAllText(Path.Combine(tempFolder, "leaflet.css"), leafletCss);

                var leafletJs = await client.GetStringAsync("https://unpkg.com/leaflet@1.9.4/dist/leaflet.js");
                File.WriteAllText(Path.Combine(tempFolder, "leaflet.js"), leafletJs);

                // Download Leaflet Control Geocoder (search) CSS and JS from CDN
                var geocoderCss = await client.GetStringAsync("https://unpkg.com/leaflet-control-geocoder@2.4.0/dist/Control.Geocoder.css");
                File.WriteAllText(Path.Combine(tempFolder, "Control.Geocoder.css"), geocoderCss);

                var geocoderJs = await client.GetStringAsync("https://unpkg.com/leaflet-control-geocoder@2.4.0/dist/Control.Geocoder.js");
                File.WriteAllText(Path.Combine(tempFolder, "Control.Geocoder.js"), geocoderJs);

                // Download Leaflet Draw CSS and JS from CDN
                var drawCss = await client.GetStringAsync("https://unpkg.com/leaflet-draw@1.0.4/dist/leaflet.draw.css");
                File.WriteAllText(Path.Combine(tempFolder, "leaflet.draw.css"), drawCss);

                var drawJs = await client.GetStringAsync("https://unpkg.com/leaflet-draw@1.0.4/dist/leaflet.draw.js");
                File.WriteAllText(Path.Combine(tempFolder, "leaflet.draw.js"), drawJs);

                // Download marker images
                var markerIcon = await client.GetByteArrayAsync("https://unpkg.com/leaflet@1.9.4/dist/images/marker-icon.png");
                File.WriteAllBytes(Path.Combine(tempFolder, "marker-icon.png"), markerIcon);

                var markerIcon2x = await client.GetByteArrayAsync("https://unpkg.com/leaflet@1.9.4/dist/images/marker-icon-2x.png");
                File.WriteAllBytes(Path.Combine(tempFolder, "marker-icon-2x.png"), markerIcon2x);

                var markerShadow = await client.GetByteArrayAsync("https://unpkg.com/leaflet@1.9.4/dist/images/marker-shadow.png");
                File.WriteAllBytes(Path.Combine(tempFolder, "marker-shadow.png"), markerShadow);

                var sprites = await client.GetByteArrayAsync("https://unpkg.com/leaflet-draw@1.0.4/dist/images/spritesheet.png");
                File.WriteAllBytes(Path.Combine(tempFolder, "spritesheet.png"), sprites);

                var sprites2x = await client.GetByteArrayAsync("https://unpkg.com/leaflet-draw@1.0.4/dist/images/spritesheet-2x.png");
                File.WriteAllBytes(Path.Combine(tempFolder, "spritesheet-2x.png"), sprites2x);
            }

            // The page source is read from the folder that holds the executing assembly, not from
            // the working directory.
            var html = File.ReadAllText(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "download_page.html"));

            // Subscribing before Url is set means title changes made during the first load also
            // reach the handler.
            webView.DocumentTitleChanged += WebView_DocumentTitleChanged;

            // Save HTML and load
            var htmlPath = Path.Combine(tempFolder, "map.html");
            File.WriteAllText(htmlPath, html);
            // A Uri built from an absolute local path becomes a file: URI, so the page loads from
            // the temp folder next to its assets.
            webView.Url = new Uri(htmlPath);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error loading map: {ex.Message}", "Error", MessageBoxType.Information);
        }
    }

    /// <summary>
    /// The page passes messages by setting its title to pipe-separated text. For example,
    /// 'BOUNDS|40.0|-74.2|40.1|-74.0' splits into five parts, where parts 1 to 4 are minLat,
    /// minLon, maxLat and maxLon. Titles with any other prefix, or with fewer than five parts, are
    /// ignored. A parse error is only written to the console.
    /// </summary>
    private void WebView_DocumentTitleChanged(object? sender, WebViewTitleEventArgs e)
    {
        try
        {
            if (e.Title == null) return;

            if (e.Title.StartsWith("BOUNDS|"))
            {
                // A BOUNDS message never overrides a box the user typed or one that arrived as
                // MANUAL.
                if (isManualSelection) return;
                var parts = e.Title.Split('|');
                if (parts.Length >= 5)
                {
                    UpdateBoundsFromMessage(parts);
                }
            }
            else if (e.Title.StartsWith("MANUAL|"))
            {
                // The flag is set before the length check, so even a MANUAL title with too few
                // parts switches to manual mode.
                isManualSelection = true;
                var parts = e.Title.Split('|');
                if (parts.Length >= 5)
                {
                    UpdateBoundsFromMessage(parts);
                }
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error parsing bounds: " + ex.Message);
        }
    }

    /// <summary>
    /// Parses with the invariant culture, so the page must use '.' as the decimal separator. If
    /// part 3 fails, minLat and minLon already hold their new values when the exception reaches the
    /// title handler's catch.
    /// </summary>
    private void UpdateBoundsFromMessage(string[] parts)
    {
        minLat = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
        minLon = double.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
        maxLat = double.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture);
        maxLon = double.Parse(parts[4], System.Globalization.CultureInfo.InvariantCulture);

        // A message with only five or six parts keeps the granularity and layers from an earlier
        // message.
        if (parts.Length >= 7)
        {
            granularity = parts[5];
            layersStr = parts[6];
        }

        // Invoke runs the control updates on the UI thread, whichever thread raised the title
        // event.
        Application.Instance.Invoke(() =>
        {
            // Without this flag, each assignment below would fire BoundsInput_TextChanged, which
            // would switch on manual mode and send the box back to the page as a new rectangle.
            ignoreTextChange = true;
            txtMinLat.Text = minLat.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
            txtMinLon.Text = minLon.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
            txtMaxLat.Text = maxLat.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
            txtMaxLon.Text = maxLon.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
            ignoreTextChange = false;

            var latDiff = Math.Abs(maxLat - minLat);
            var lonDiff = Math.Abs(maxLon - minLon);
            // Example: 40.0 to 40.1 by -74.2 to -74.0 gives 0.1 × 0.2 = 0.02 sq deg. Math.Abs
            // keeps the result positive even if min and max are swapped.
            var area = latDiff * lonDiff;
            lblStatus.Text = $"Selected Area: {area:F6} sq deg";
        });
    }

    private void BoundsInput_TextChanged(object? sender, EventArgs e)
    {
        if (ignoreTextChange) return;

        // The invariant culture needs '.' decimals here as well; if any box is empty or not a
        // number, the handler does nothing.
        if (double.TryParse(txtMinLat.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double mLat) &&
            double.TryParse(txtMinLon.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double mLon) &&
            double.TryParse(txtMaxLat.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double xLat) &&
            double.TryParse(txtMaxLon.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double xLon))
        {
            // Simple validation
            if (mLat < -90 || mLat > 90 || xLat < -90 || xLat > 90 || mLon < -180 || mLon > 180 || xLon < -180 || xLon > 180)
            {
                // Out-of-range input returns silently and leaves the stored bounds and the drawn
                // rectangle unchanged. Whether min is below max isn't checked.
                return;
            }

            minLat = mLat;
            minLon = mLon;
            maxLat = xLat;
            maxLon = xLon;
            // Typing switches on manual mode, so later BOUNDS messages from the page can't
            // overwrite the typed box.
            isManualSelection = true;

            // Send to JS
            webView.ExecuteScript($"drawRectangle({minLat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {minLon.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {maxLat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {maxLon.ToString(System.Globalization.CultureInfo.InvariantCulture)});");
        }
    }

    /// <summary>
    /// Turns the page's BOUNDS updates back on and asks the page to remove its rectangle. The
    /// stored bound fields keep their values until the next message.
    /// </summary>
    private void BtnClear_Click(object? sender, EventArgs e)
    {
        isManualSelection = false;
        webView.ExecuteScript("clearRectangle();");
    }

    /// <summary>
    /// Rejects a missing or oversized box, asks for a target file, then awaits DownloadData with
    /// the button disabled. The finally block restores the button and the bar whether the download
    /// succeeds or throws.
    /// </summary>
    private async void BtnDownload_Click(object? sender, EventArgs e)
    {
        if (minLat == 0 && maxLat == 0)
        {
            MessageBox.Show("Please wait for the map to load", "Info", MessageBoxType.Information);
            return;
        }

        var latDiff = Math.Abs(maxLat - minLat);
        var lonDiff = Math.Abs(maxLon - minLon);

        // Each side is limited on its own: 0.2° by 0.3° is refused because the longitude span
        // exceeds 0.25, even though its area is small.
        if (latDiff > 0.25 || lonDiff > 0.25)
        {
            MessageBox.Show("Area too large. Please zoom in more. Max area: 0.25° x 0.25°",
                "Warning", MessageBoxType.Information);
            return;
        }

        var centerLat = (minLat + maxLat) / 2;
        var centerLon = (minLon + maxLon) / 2;

        // The suggested name joins the bounds with underscores in the current culture's number
        // format; for the box above that is '40.1_40_-74_-74.2'.
        var tempFileNameStr = $"{maxLat}_{minLat}_{maxLon}_{minLon}";
        var dialog = new SaveFileDialog { FileName = tempFileNameStr };
        // Cancelling the save dialog returns before any state or control changes.
        if (dialog.ShowDialog(this) != DialogResult.Ok) return;

        btnDownload.Enabled = false;
        progressBar.Indeterminate = true;
        lblStatus.Text = "Downloading...";

        FileNameStr = Path.GetFileName(dialog.FileName);
        Folder = Path.GetDirectoryName(dialog.FileName);

        try
        {
            await DownloadData(Folder, dialog.FileName);
            lblStatus.Text = $"Download Complete";
        }
        catch (Exception ex)
        {
            lblStatus.Text = $"Download Error";
            MessageBox.Show($"Error downloading OSM data:\n{ex.Message}", "Error", MessageBoxType.Information);
        }
        finally
        {
            btnDownload.Enabled = true;
            progressBar.Indeterminate = false;
            progressBar.Value = 0;
            // The status returns to Ready only if neither the try nor the catch replaced the
            // 'Downloading...' text.
            if (lblStatus.Text == "Downloading...") lblStatus.Text = "Ready";
        }
    }

    /// <summary>
    /// Streams the OpenStreetMap API map call for the current box to filePath in 8 KB chunks. The
    /// bbox query is ordered minLon, minLat, maxLon, maxLat and uses invariant formatting. HTTP 400
    /// becomes a message asking for a smaller area; any other failing status throws from
    /// EnsureSuccessStatusCode.
    /// </summary>
    private async Task DownloadOsmData(string filePath)
    {
        var url = $"https://api.openstreetmap.org/api/0.6/map?bbox={minLon.ToString(System.Globalization.CultureInfo.InvariantCulture)},{minLat.ToString(System.Globalization.CultureInfo.InvariantCulture)},{maxLon.ToString(System.Globalization.CultureInfo.InvariantCulture)},{maxLat.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

        using var client = new HttpClient();
        client.Timeout = TimeSpan.FromMinutes(5);
        client.DefaultRequestHeaders.Add("User-Agent", "EtoFormsOsmViewer/1.0");

        // ResponseHeadersRead returns once the headers arrive, so the body is read piece by piece
        // from the stream below instead of being buffered whole.
        var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        
        if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
        {
            throw new Exception("The selected area is too large or too complex (too many elements) for the OpenStreetMap API.\n\nPlease zoom in further to select a smaller area.");
        }

        response.EnsureSuccessStatusCode();

        // Without a Content-Length header the total is -1, and the bar stays indeterminate for the
        // whole transfer.
        var totalBytes = response.Content.Headers.ContentLength ?? -1L;
        var canReportProgress = totalBytes != -1L;

        using var contentStream = await response.Content.ReadAsStreamAsync();
        using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

        var buffer = new byte[8192];
        long totalRead = 0;
        int bytesRead;

        if (canReportProgress)
        {
            // The bar switches to a 0-100 scale only when the total size is known.
            Application.Instance.Invoke(() =>
            {
                progressBar.Indeterminate = false;
                progressBar.MaxValue = 100;
            });
        }

        while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            await fileStream.WriteAsync(buffer, 0, bytesRead);
            totalRead += bytesRead;

            if (canReportProgress)
            {
                // Example: 4,096 read of 16,384 gives 409,600 / 16,384 = 25. Multiplying by 100 in
                // long arithmetic before dividing keeps small fractions from truncating to 0.
                var progress = (int)((totalRead * 100) / totalBytes);
                Application.Instance.Invoke(() =>
                {
                    progressBar.Value = progress;
                });
            }
        }
    }

    /// <summary>
    /// Shows the overlaid progress bar, runs RunFullDownloadProcess on a pool thread, then builds
    /// the result message on the UI thread from SuccessfulLayers, DownloadErrors and
    /// _downloadError. An exception from the run is not rethrown here; it is stored in
    /// _downloadError and only decides which message is shown.
    /// </summary>
    private async Task DownloadData(string folder, string fileName)
    {
        btnDownload.Enabled = false;

        progressBarLayout.Visible = true;
        // The bar stays indeterminate until the first UpdateStatus call from the background run.
        progressBar.Indeterminate = true;
        progressBar.Value = 0;
        progressLabel.Text = "Preparing download...";

        // Use Task.Run to avoid blocking the UI thread with HTTP calls
        await Task.Run(() =>
        {
            try
            {
                RunFullDownloadProcess(folder, fileName);
            }
            catch (Exception ex)
            {
                _downloadError = ex;
            }
        });


        // With an error, the message reports partial success if at least one layer finished;
        // otherwise it lists only the failures.
        if (_downloadError != null)
        {
            // Show partial success if some layers were downloaded
            var sb = new StringBuilder();
            if (SuccessfulLayers.Count > 0)
            {
                sb.AppendLine("Download completed with some errors.");
                sb.AppendLine();
                sb.AppendLine("Successfully Downloaded:");
                foreach (var layer in SuccessfulLayers)
                {
                    sb.AppendLine($"  ✓ {layer}");
                }
                sb.AppendLine();
                sb.AppendLine("Failed Downloads:");
                foreach (var error in DownloadErrors)
                {
                    sb.AppendLine($"  ✗ {error}");
                }
                sb.AppendLine();
                sb.AppendLine($"Data saved to: {folder}");
            }
            else
            {
                sb.AppendLine("Download failed:");
                sb.AppendLine();
                foreach (var error in DownloadErrors)
                {
                    sb.AppendLine($"  ✗ {error}");
                }
            }
            MessageBox.Show(sb.ToString(), "Download Results", MessageBoxType.Warning);
            _downloadError = null;
        }
        else
        {
            var sb = new StringBuilder();
            sb.AppendLine("Data downloaded successfully to:");
            sb.AppendLine(folder);
            sb.AppendLine();
            sb.AppendLine("Downloaded Layers:");
            foreach (var layer in SuccessfulLayers)
            {
                sb.AppendLine($"  ✓ {layer}");
            }
            MessageBox.Show(sb.ToString(), "Success");
        }

        btnDownload.Enabled = true;

        progressBarLayout.Visible = false;
        progressBar.Indeterminate = false;
    }

    /// <summary>
    /// Runs on the background thread, and every control change goes through Invoke. Each requested
    /// layer has its own try/catch, so a failure is recorded and later layers still run. OSM and
    /// climate run before census blocks because the block step reuses their file paths. Project
    /// settings are written at the end whatever failed, and the collected failures become
    /// _downloadError.
    /// </summary>
    private void RunFullDownloadProcess(string folder, string fileNameStr)
    {
        SuccessfulLayers.Clear();
        DownloadErrors.Clear();

        // Parse requested layers
        var requestedLayers = layersStr!.Split(',')
            .Select(s => s.Trim())
            .Where(s => !string.IsNullOrEmpty(s))
            .ToArray();

        // totalSteps counts each non-empty name after trimming, so 'a, b,,' gives 2. If no
        // seven-part message has set layersStr, the Split above throws; DownloadData's task
        // catches that into _downloadError before any layer runs.
        int totalSteps = requestedLayers.Length;
        int currentStep = 0;

        // Top and bottom are latitudes and right and left are longitudes; every layer call below
        // receives these copies.
        var top = maxLat;
        var bottom = minLat;
        var right = maxLon;
        var left = minLon;

        // File Paths - using folder + fileNameStr
        var filePath = Path.Combine(folder, fileNameStr);
        // Each path stays empty unless its layer sets it, and the settings file records the paths
        // exactly as they stand at the end.
        var osmFilePath = string.Empty;
        var climateFilePath = string.Empty;
        var blocksFilePath = string.Empty;
        var elevationFilePath = string.Empty;
        var overtureFilePath = string.Empty;

        // Metadata
        var usaCoord = new WorldOrigin(left, bottom, right);

        // Failures are gathered here for _downloadError, and DownloadErrors receives the same text
        // for display.
        var exceptions = new List<Exception>();

        // --- Steps ---
        if (requestedLayers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_OSM))
        {
            try
            {
                currentStep++;
                UpdateStatus($"({currentStep}/{totalSteps}) Downloading OSM...");
                // An existing .osm file is reused first, then a .pbf; the download runs only when
                // neither exists.
                var osmExist = File.Exists(filePath + Key.OSM_EXTENSION);
                var pbfExist = File.Exists(filePath + Key.OSM_PBF_EXTENSION);

                if (osmExist) osmFilePath = filePath + Key.OSM_EXTENSION;
                else if (pbfExist) osmFilePath = filePath + Key.OSM_PBF_EXTENSION;
                else
                {
                    // If TryDownloadSmall returns false, the file at the path it gave back is
                    // deleted and DownloadOsm.Run supplies the final path instead.
                    if (!DownloadOsm.TryDownloadSmall(filePath, top, bottom, right, left, out osmFilePath))
                    {
                        File.Delete(osmFilePath);
                        osmFilePath = DownloadOsm.Run(CancellationToken.None, new Prisarix.Core.ProgressBar('#', '-'), 0.2, filePath, top, bottom, right, left, true);
                    }
                }
                SuccessfulLayers.Add("OSM");
            }
            catch (Exception ex)
            {
                var errorMessage = $"OSM Download failed: {ex.Message}";
                exceptions.Add(new Exception(errorMessage, ex));
                DownloadErrors.Add(errorMessage);
            }
        }

        if (requestedLayers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_CLIMATE))
        {
            try
            {
                currentStep++;
                UpdateStatus($"({currentStep}/{totalSteps}) Downloading Climate...");
                // Reads an embedded CSV resource and returns the written file through
                // climateFilePath, which the census step checks.
                DownloadClimate.Run(CancellationToken.None, new Prisarix.Core.ProgressBar('#', '-'), 0.1, folder, Utility.GetEmbeddedResourceStream("Prisarix.Core.Resources.USA_TMYx_EPW.csv"), top, bottom, right, left, out climateFilePath, true);
                SuccessfulLayers.Add("Climate");
            }
            catch (Exception ex)
            {
                var errorMessage = $"Climate Download failed: {ex.Message}";
                exceptions.Add(new Exception(errorMessage, ex));
                DownloadErrors.Add(errorMessage);
            }
        }

        if (requestedLayers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_CENSUS))
        {
            try
            {
                currentStep++;
                UpdateStatus($"({currentStep}/{totalSteps}) Downloading Census Blocks...");

                // The fixed values 45, 55, 70 and 75 mark stages within the census step.
                // UpdateStatus has already turned indeterminate mode off, so they show on the bar.
                Application.Instance.Invoke(() =>
                {
                    progressBar.Value = 45;
                });

                blocksFilePath = filePath + Key.BLOCK_EXTENSION;
                List<Location> blocks;

                // A saved block file may lack the extra metadata, so with both the OSM and the
                // climate files the blocks are downloaded and enriched again.
                if (File.Exists(blocksFilePath) && (string.IsNullOrEmpty(osmFilePath) || string.IsNullOrEmpty(climateFilePath)))
                {
                    Application.Instance.Invoke(() =>
                    {
                        progressBar.Value = 75;
                    });
                    // The cache is the protobuf list of Location written by the else branch below.
                    using (var fs = File.OpenRead(blocksFilePath))
                    {
                        blocks = ProtoBuf.Serializer.Deserialize<List<Location>>(fs);
                    }
                }
                else
                {
                    blocks = DownloadBlocks.Run(top, bottom, right, left, folder, granularity!);

                    Application.Instance.Invoke(() =>
                    {
                        progressBar.Value = 55;
                    });

                    // Enrichment needs both layers requested and both paths set; if either is
                    // missing, the raw blocks are saved instead.
                    if (requestedLayers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_OSM) && requestedLayers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_CLIMATE) && !string.IsNullOrEmpty(osmFilePath) && !string.IsNullOrEmpty(climateFilePath))
                    {
                        UpdateStatus($"({currentStep}/{totalSteps}) Completing Block Metadata...");
                        string embeddedModelPath = Path.Combine(AppContext.BaseDirectory, "Resources", Key.PRISARIX_ONNX_MODEL_FILENAME_TRAVELER);
                        ProcessBlocks.CompleteBlockMeta(blocks, folder, osmFilePath, embeddedModelPath, climateFilePath, granularity!, usaCoord.Utm);
                    }

                    Application.Instance.Invoke(() =>
                    {
                        progressBar.Value = 70;
                    });
                    // The blocks are saved whether or not they were enriched, so the cache branch
                    // above can load them on a later run.
                    using (var fs = File.Create(blocksFilePath))
                    {
                        ProtoBuf.Serializer.Serialize(fs, blocks);
                    }
                    Application.Instance.Invoke(() =>
                    {
                        progressBar.Value = 75;
                    });
                }
                SuccessfulLayers.Add("Census Blocks");
            }
            catch (Exception ex)
            {
                var errorMessage = $"Census Blocks Download failed: {ex.Message}";
                exceptions.Add(new Exception(errorMessage, ex));
                DownloadErrors.Add(errorMessage);
            }
        }

        if (requestedLayers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_ELEVATION))
        {
            try
            {
                currentStep++;
                UpdateStatus($"({currentStep}/{totalSteps}) Downloading Elevation Grid...");
                elevationFilePath = filePath + Key.ELEVATION_EXTENSION;
                ElevationGrid elevation;

                // A saved grid is loaded as it is. Otherwise a TIFF for the box is fetched into
                // the folder, turned into a grid in usaCoord's UTM, and cached for next time.
                if (File.Exists(elevationFilePath))
                {
                    using (var fs = File.OpenRead(elevationFilePath))
                    {
                        elevation = ProtoBuf.Serializer.Deserialize<ElevationGrid>(fs);
                    }
                }
                else
                {
                    string tif = TiffExtensions.DownloadTiffFile.DownloadUsgs3DepTiffForBounds((left, right, bottom, top), 2, folder, 200, null, 8192, false);
                    elevation = ElevationExtensions.BuildElevationGridFromTiff((left, right, bottom, top), 200, usaCoord.Utm, tif);

                    using (var fs = File.Create(elevationFilePath))
                    {
                        ProtoBuf.Serializer.Serialize(fs, elevation);
                    }
                }
                SuccessfulLayers.Add("Elevation");
            }
            catch (Exception ex)
            {
                var errorMessage = $"Elevation Download failed: {ex.Message}";
                exceptions.Add(new Exception(errorMessage, ex));
                DownloadErrors.Add(errorMessage);
            }
        }

        if (requestedLayers.Contains(Key.PROJECTSETTING_DATA_LAYER_NAME_OVERTURE))
        {
            try
            {
                currentStep++;
                UpdateStatus($"({currentStep}/{totalSteps}) Downloading Overture...");
                overtureFilePath = filePath + "_overture" + Key.PARQUET_EXTENSION;

                // An existing parquet file is reused, and the path is recorded either way.
                if (!File.Exists(overtureFilePath))
                {
                    Overture.Download(new Prisarix.Core.ProgressBar('#', '-'), 0.15, top, bottom, left, right, overtureFilePath);
                }
                SuccessfulLayers.Add("Overture");
            }
            catch (Exception ex)
            {
                var errorMessage = $"Overture Download failed: {ex.Message}";
                exceptions.Add(new Exception(errorMessage, ex));
                DownloadErrors.Add(errorMessage);
            }
        }

        // --- Save Metadata ---
        try
        {
            UpdateStatus($"Saving Project Settings...");
            // The settings are written even when every layer failed, holding empty paths for
            // layers that were skipped or failed.
            var project = new PrisarixProjectSetting
            {
                Folder = folder, // Save selected folder
                Granularity = granularity,
                Top = top,
                Bottom = bottom,
                Left = left,
                Right = right,
                OsmFilePath = osmFilePath,
                BlockFilePath = blocksFilePath,
                ElevationFilePath = elevationFilePath,
                OvertureFilePath = overtureFilePath,
                CoordinateReference = usaCoord
            };

            string jsonContent = project.ToJson();
            // The file is saved beside the layer files as the base path plus
            // '_project_setting.json'.
            File.WriteAllText(filePath + "_project_setting.json", jsonContent);

            Application.Instance.Invoke<int>(() => progressBar.Value = 100);
        }
        catch (Exception ex)
        {
            exceptions.Add(new Exception($"Failed to save project settings: {ex.Message}", ex));
        }

        // A single failure is kept as it is, with the original exception as inner; several are
        // merged into one exception whose message lists each failure.
        if (exceptions.Count > 0)
        {
            if (exceptions.Count == 1)
                _downloadError = exceptions[0];
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine("Multiple errors occurred:");
                foreach (var ex in exceptions) sb.AppendLine($"- {ex.Message}");
                _downloadError = new Exception(sb.ToString());
            }
        }
    }

    /// <summary>
    /// Deletes the temp folder and everything in it, swallowing any error so closing goes ahead.
    /// Directory.Exists returns false for null, which covers a dialog closed before LoadMapAsync
    /// ran.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        // Clean up temp files
        try
        {
            if (Directory.Exists(tempFolder))
                Directory.Delete(tempFolder, true);
        }
        catch { }

        base.OnClosing(e);
    }

    /// <summary>
    /// Called from the background run. Invoke puts the label change on the UI thread and ends
    /// indeterminate mode, so the fixed values set later become visible.
    /// </summary>
    private void UpdateStatus(string msg)
    {
        Application.Instance.Invoke(() =>
        {
            progressLabel.Text = msg;
            progressBar.Indeterminate = false;
        });
    }
}
