using System;
using System.ComponentModel;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Turns the installer's progress messages into ReportProgress calls of the install worker.
    /// The bar is split in MaxFileCount equal parts, one per package; the ticks of the running
    /// package fill its own part.
    /// </summary>
    public class ForProgress
    {
        private BackgroundWorker worker;

        public int MaxFileCount { get; set; }

        public int FilesInstalledCount { get; private set; }

        public ForProgress(BackgroundWorker _worker, int max)
        {
            worker = _worker;
            MaxFileCount = max;
            // The worker is handed over to report through, so reporting is turned on here.
            if (worker != null)
                worker.WorkerReportsProgress = true;
        }

        /// <summary>
        /// One more package is done.
        /// </summary>
        public void IncrementFileCount()
        {
            FilesInstalledCount++;
            Report(0, 0, null);
        }

        /// <summary>
        /// Matches InstallMsi.SendProgress: total and current ticks of the running package and a
        /// message (null when there is none).
        /// </summary>
        public void SendProg(double max, double current, string msg)
        {
            Report(max, current, msg);
        }

        private void Report(double max, double current, string msg)
        {
            // A step without a window has no worker to report to.
            if (worker == null)
                return;
            // A message alone goes with 0, which the pages take as "bar unchanged".
            if (max <= 0 && msg != null)
            {
                worker.ReportProgress(0, msg);
                return;
            }
            int parts = Math.Max(MaxFileCount, 1);
            double done = Math.Min(FilesInstalledCount, parts);
            if (max > 0 && done < parts)
                done += Math.Min(current / max, 1.0);
            worker.ReportProgress((int)(done * 100 / parts), msg);
        }
    }
}
