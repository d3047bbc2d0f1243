using System;
using System.IO;

namespace IxtaVan
{
    /// <summary>
    /// Reads the volume label of the drive a path is on, so a browsed-to disc can be matched with
    /// the label the setup expects. Sibling of CDMSIReader, which reads the package on it.
    /// </summary>
    public class CDVolumeReader
    {
        private string volume = string.Empty;

        public CDVolumeReader(string drive)
        {
            try
            {
                DriveInfo di = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(drive)));
                // A drive without a disc has no label.
                if (di.IsReady)
                {
                    volume = di.VolumeLabel;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("CDVolumeReader cannot read " + drive + " " + ex.Message, System.Diagnostics.TraceEventType.Warning.ToString());
            }
        }

        public string WorkingDirVolume
        {
            get { return volume; }
        }
    }
}
