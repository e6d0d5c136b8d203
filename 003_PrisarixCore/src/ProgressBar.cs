/*
 * Draws a text progress bar as a new console line on each update. A lock shared by Update and Log
 * keeps bar lines and messages from interleaving.
 */
using System;

namespace Prisarix.Core
{
    public class ProgressBar
    {
        private const int BlockCount = 30;
        private readonly char ProgressChar;
        private readonly char EmptyChar;

        public double Progress {
            get { return lastProgress; }
        }

        /// <summary>
        /// -1 means Update has not been called yet.
        /// </summary>
        private double lastProgress = -1;
        private readonly object consoleLock = new object();

        public ProgressBar(char progressChar = '#', char emptyChar = '-')
        {
            this.ProgressChar = progressChar;
            this.EmptyChar = emptyChar;
           
        }

        /// <summary>
        /// Writes the bar, e.g. "[###---] 50%", as a console line; progress is held to 0..1.
        /// </summary>
        public void Update(double progress)
        {
            lock (consoleLock)
            {
                lastProgress = Math.Max(0, Math.Min(1, progress));
                // For 0.57, 0.57 * 30 = 17.1 truncates to 17 filled blocks and 13 empty ones, and
                // the label shows 57%.
                int blocks = (int)(lastProgress * BlockCount);
                Console.WriteLine("[" + new string(ProgressChar, blocks) + new string(EmptyChar, BlockCount - blocks) + "] " + (int)(lastProgress * 100) + "%");
            }
        }

        public void Log(string message)
        {
            lock (consoleLock)
            {
                Console.WriteLine(message);
            }
        }

        public void Finish()
        {
            Update(1.0);
        }
    }
}
