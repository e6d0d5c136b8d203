using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper;

/// <summary>
/// Console output of a job run in a ProgressDialog: lines starting with Key.PROGRESSBAR_PREFIX
/// set the bar (a fraction 0 to 1), lines starting with Key.STEPINFO_PREFIX set the step text, and
/// any other line is appended to the status box. Updates go through the dialog's UI context when
/// there is one.
/// </summary>
public class ProgressWriter<T> : TextWriter
{
    readonly ProgressDialog<T> dialog;
    readonly SynchronizationContext context;
    readonly StringBuilder line = new StringBuilder();

    public ProgressWriter(ProgressDialog<T> dialog, SynchronizationContext context)
    {
        this.dialog = dialog;
        this.context = context;
    }

    public override Encoding Encoding => Encoding.UTF8;

    public override void Write(char value)
    {
        if (value == '\n')
        {
            var text = line.ToString().TrimEnd('\r');
            line.Clear();
            Show(text);
        }
        else
        {
            line.Append(value);
        }
    }

    void Show(string text)
    {
        void update(object state)
        {
            if (!string.IsNullOrEmpty(Key.PROGRESSBAR_PREFIX) && text.StartsWith(Key.PROGRESSBAR_PREFIX))
            {
                if (float.TryParse(text.Substring(Key.PROGRESSBAR_PREFIX.Length), NumberStyles.Float, CultureInfo.CurrentCulture, out var progress))
                    dialog.Progress = progress;
            }
            else if (!string.IsNullOrEmpty(Key.STEPINFO_PREFIX) && text.StartsWith(Key.STEPINFO_PREFIX))
            {
                dialog.SetStepInfo(text.Substring(Key.STEPINFO_PREFIX.Length));
            }
            else
            {
                dialog.Status.Append(text + Environment.NewLine, true);
            }
        }

        if (context is null) update(null);
        else context.Post(update, null);
    }
}
