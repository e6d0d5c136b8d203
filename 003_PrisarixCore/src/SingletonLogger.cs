/*
 * Collects error messages in one process-wide in-memory buffer and writes them to a file on
 * request. An empty log writes no file, and write failures are swallowed.
 */
using System.Text;

namespace Prisarix.Core;

public sealed class SingletonLogger
{
    private static readonly Lazy<SingletonLogger> lazy = new Lazy<SingletonLogger>(() => new SingletonLogger());

    public static SingletonLogger Instance => lazy.Value;

    private SingletonLogger()
    {
        ErrorLog = new StringBuilder();
    }

    public StringBuilder ErrorLog { get; set; }

    public void Log(string message)
    {
        ErrorLog.AppendLine(message);
    }

    public void DumpLog(string filepath)

    {
        try {
           
            string log = ErrorLog.ToString();

            if (!string.IsNullOrEmpty(log))
            {
                File.WriteAllText(filepath, log);
              
            }
        } catch
        {
        
        }
    }
}
