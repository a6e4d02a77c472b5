/*
 * Gives progress as a whole percentage. The two-argument form truncates: 3 of 8 gives 300 / 8 =
 * 37.5, which becomes 37.
 */
using System;

namespace VALTARA
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progressPercentage)
        {
            this.ProgressPercentage = progressPercentage;
        }

        public ProgressEventArgs(int currentProgress, int maxProgress)
        {
            this.ProgressPercentage = (int)((double)(currentProgress * 100) / maxProgress);
        }

        public int ProgressPercentage { get; private set; }
    }
}
