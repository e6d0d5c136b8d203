using System;
using System.Threading;
using System.Threading.Tasks;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper;

public class ProgressDialog<T> : Eto.Forms.Dialog
{
    public Eto.Forms.TextArea Status;
    ProgressBar pbar;
    public Eto.Forms.Label StepInfo;
    public Eto.Forms.Spinner Spinner;
    T output;
    Task<T> task;
    /// <summary>
    /// The job's result; where the job failed, reading it throws the job's own exception.
    /// </summary>
    public T Output { get => task.IsFaulted ? task.GetAwaiter().GetResult() : output; set => output = value; }
    /// <summary>
    /// Setting Progress repaints the bar immediately.
    /// </summary>
    public float Progress { get => pbar.Progress; set { pbar.Progress = value; pbar.Invalidate(); } }
    internal void SetStepInfo(string value) { StepInfo.Text = value; }

    public bool Canceled = false;
    public ProgressDialog(Func<CancellationToken, T> function)
    {
        // initialize dialog
        Resizable = true;
        Title = "Prisarix Progress";
        ClientSize = new Eto.Drawing.Size(500, 300);
        ShowInTaskbar = true;

        // initialize components 
        Status = new Eto.Forms.TextArea { Enabled = true, ReadOnly = true }; // multiline display
        pbar = new ProgressBar();
        var cancel = new Eto.Forms.Button { Text = "Cancel", Height = 20 }; // Cancel button

        // One token source shared by the Cancel button and the Closing handler.
        var cts = new CancellationTokenSource();

        // start the work in the background
        task = Utility.DoWorkAsync<T>(cts, function);

        // get the UI synchronization context
        var uiThread = SynchronizationContext.Current;

        StepInfo = new Eto.Forms.Label { Width = -1 };
        StepInfo.Text = "Progress:";
        Spinner = new Eto.Forms.Spinner { Height = 20, Enabled = true };


        // cancel the taks if it is still running when clicking the button 
        cancel.Click += async (s, e) =>
        {
            // Canceled is set before the token fires, so callers can tell a user cancel from a
            // normal finish.
            Canceled = true;
            cts.Cancel();
            Console.WriteLine("Canceling ...");
            // Waits for the job to stop before closing the dialog.
            await task;
            Close();
        };

        // cancel if dialog closed in other ways (X press)  
        Closing += (s, e) =>
        {
            if (!task.IsCompleted) Canceled = true;
            cts.Cancel();
            Close();
        };

        // layout
        var layout = new Eto.Forms.DynamicLayout { Padding = 10, Spacing = new Eto.Drawing.Size(5, 5) };

        layout.BeginVertical();
        {
            layout.BeginHorizontal();
            layout.Add(StepInfo);
            // Empty stretching cell pushes the spinner to the right edge.
            layout.Add(null, true, true);
            layout.Add(Spinner, false, false);
            layout.EndHorizontal();
        }
        layout.EndVertical();

        // allow pbar to grow horizontally when dialog grows
        layout.BeginVertical();
        {
            layout.Add(pbar, true, false);
        }
        layout.EndVertical();

        // allow stdout box to grow vertically when dialog grows
        layout.BeginVertical();
        {
            layout.Add(Status, true, true);
            layout.Add(new Eto.Forms.Label());
            layout.Add(cancel, true, false);
        }
        layout.EndVertical();

        Content = layout;

        // redirect console output to dialog stdout box
        Console.SetOut(new ProgressWriter<T>(this, SynchronizationContext.Current));

        var run = task;
        // The continuation runs off the UI thread, so dialog changes are marshalled through the
        // captured context.
        run.ContinueWith((r) =>
        {
            // Without a captured context the dialog is not closed from here and Output keeps its
            // default.
            if (uiThread is not null)
            {
                uiThread.Send((state) =>
                {
                    Spinner.Visible = false;
                    cancel.Text = "Close";
                    this.Close();
                    // The task has already ended here, so reading Result does not block the UI
                    // thread; a failed or cancelled job leaves Output to the getter.
                    if (run.Status == TaskStatus.RanToCompletion) this.Output = run.Result;
                }, null);
            }
        });
    }
}
