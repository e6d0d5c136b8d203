// Stands in for JMetalCSharp's XReal wrapper and its Logger.
using System;
using JMetalCSharp.Core;

namespace JMetalCSharp.Utils.Wrapper
{
    /// <summary>Reads the real variables of a solution.</summary>
    public class XReal
    {
        private readonly Solution solution;

        public XReal(Solution solution)
        {
            this.solution = solution;
        }

        public double GetValue(int index) => solution.Variables[index];
    }
}

namespace JMetalCSharp.Utils
{
    public static class Logger
    {
        public static readonly Log Log = new Log();
    }

    /// <summary>Writes messages to standard error.</summary>
    public class Log
    {
        public void Error(string message) => Console.Error.WriteLine("ERROR " + message);
    }
}
