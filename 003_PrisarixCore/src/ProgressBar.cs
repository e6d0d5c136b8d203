using System;

namespace Prisarix.Core
{
    /// <summary>
    /// Progress stays at -1 because Update does nothing.
    /// </summary>
    public class ProgressBar
    {
        private const int BlockCount = 30;
        private readonly char ProgressChar;
        private readonly char EmptyChar;

        public double Progress {
            get { return lastProgress; }
        }

        private double lastProgress = -1;
        private readonly object consoleLock = new object();

        public ProgressBar(char progressChar = '#', char emptyChar = '-')
        {
            this.ProgressChar = progressChar;
            this.EmptyChar = emptyChar;
           
        }

        /// <summary>
        /// No-op; Finish reaches here and has no effect.
        /// </summary>
        public void Update(double progress)
        {
           

        }

        public void Log(string message)
        {
          
      
        }

        public void Finish()
        {
            Update(1.0);
        }
    }
}
