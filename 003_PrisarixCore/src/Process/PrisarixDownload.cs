/*
 * Downloads the resource behind a URI to a file, a memory stream or a string, either blocking or
 * in the background, always using the URI as rewritten by DataServer.Map. Each method builds its
 * own WebClient, and most of them reset the shared _completed and _error flags and route progress
 * events to ProgressHandler. Background string downloads finish in CompletedHandlerString, which
 * stores the text that ResultJson later parses. Callers poll DownloadCompleted, then check
 * DownloadError. One instance holds one set of flags, so overlapping downloads on the same
 * instance overwrite each other's state.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

using System.Threading.Tasks;

namespace Prisarix.Core.Process;

public class PrisarixDownload {
    /// <summary>
    /// Volatile because event handlers on other threads write these flags while callers poll them.
    /// </summary>
    private volatile bool _completed;
    private volatile bool _error;
    private string _uri;
    private string _localPath;
    private string _resultString;
    public bool DownloadCompleted { get { return _completed; } set { _completed = value; } }
    public bool DownloadError { get { return _error; } }
    public string Uri { get { return _uri; } }
    public string LocalPath { get { return _localPath; } }
    /// <summary>
    /// Parses _resultString again on each read, so it is meaningful only after a successful string
    /// download.
    /// </summary>
    public JObject ResultJson { get { return JObject.Parse(_resultString); } }
    public PrisarixDownload(string uri) {
        _uri = DataServer.Map(uri);
    }
    public void StartDownloadToFile(string localPath) {
        try {
            System.Net.WebClient wc = new System.Net.WebClient();
            _completed = false;
            _error = false;
            _localPath = localPath;
            wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(CompletedHandler);
            wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressHandler);
            // A synchronous DownloadFile does not raise DownloadFileCompleted, so the flags are
            // set here and in the catch.
            wc.DownloadFile(new Uri(_uri), _localPath); // throws exception if there is an error; we catch it
            _completed = true;
        } catch {
            // Any exception, including a malformed URI thrown by new Uri, still marks the download
            // completed, so pollers stop waiting and then see the error.
            _completed = true;
            _error = true;
        }
    }

    /// <summary>
    /// Blocks until the whole body is in memory; localPath is only recorded in LocalPath and
    /// nothing is written to disk.
    /// </summary>
    public MemoryStream DownloadToStream(string localPath) {
        System.Net.WebClient wc = new System.Net.WebClient();
        _completed = false;
        _error = false;
        _localPath = localPath;
        wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(CompletedHandler);
        wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressHandler);
        return new MemoryStream(wc.DownloadData(new Uri(_uri)));
    }

    public async Task<MemoryStream> DownloadToStreamAsync(string localPath, CancellationToken token) {
        var client = new WebClient();

        // Set up progress updates if desired 
        _completed = false;
        _error = false;
        _localPath = localPath;
        client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(CompletedHandler);
        client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressHandler);

       
        // Errors surface as exceptions from this await, not through the _error flag.
        byte[] data = await client.DownloadDataTaskAsync(new Uri(_uri));

        return new MemoryStream(data);
    }
    public Task DownloadToFileAsync(string localPath) {
        System.Net.WebClient wc = new System.Net.WebClient();
        _completed = false;
        _error = false;
        _localPath = localPath;
        wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(CompletedHandler);
        wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressHandler);
        // The caller awaits the returned task to know when the file is written and whether the
        // download failed.
        return wc.DownloadFileTaskAsync(new Uri(_uri), _localPath);
    }

    /// <summary>
    /// The result arrives on the completion event; poll DownloadCompleted, then read DownloadError.
    /// </summary>
    public void StartDownloadToStringAsync() {
        System.Net.WebClient wc = new System.Net.WebClient();
        _completed = false;
        _error = false;
        wc.DownloadStringCompleted += new System.Net.DownloadStringCompletedEventHandler(CompletedHandlerString);
        wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressHandler);
        // Returns at once; the result and flags arrive later through CompletedHandlerString.
        wc.DownloadStringAsync(new Uri(_uri));
    }

    public void StartDownloadToStringSync() {
        using (WebClient wc = new WebClient()) {
            try {
                // Blocks the caller; the flags are final when this method returns.
                string result = wc.DownloadString(_uri);
                _resultString = result;
                _completed = true;
                _error = false;
            } catch {
                _completed = true;
                _error = true;
            }
        }
    }

    /// <summary>
    /// Maps WebClient's 0 to 100 percentage onto a 0 to 1 fraction; for example, 45 becomes 0.45.
    /// </summary>
    void ProgressHandler(object sender, DownloadProgressChangedEventArgs e) {
        // custom progress handler 
        Utility.UpdateEtoProgressBar((double)e.ProgressPercentage / (double)100);
    }

    void CompletedHandler(Object sender, AsyncCompletedEventArgs e) {
        if (e.Error != null) {
            _error = true;
        } else {
            Console.WriteLine("Successfully downloaded to file {0}", _localPath);
        }
        _completed = true;
    }

    void CompletedHandlerString(Object sender, DownloadStringCompletedEventArgs e) {
        if (e.Error == null) {
            // The text is stored before _completed is set, so a poller that sees completion also
            // sees the string.
            _resultString = e.Result;
            _completed = true;
        } else {
            Console.WriteLine(e.Error.Message);
            _error = true;
            _completed = true;
        }
    }
}
