/*
 * Starts one external program with the given arguments and optionally waits for its exit code.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan
{
    public class RunProgram
    {
        string Path;
        string CommandLine;
        bool WaitForFinish;

        public RunProgram(string path, string commandLine, bool wait)
        {
            Path = path;
            WaitForFinish = wait;
            CommandLine = commandLine;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]  // auto-generated
        public int RunIt()
        {
            ProcessStartInfo p = new ProcessStartInfo(Path, CommandLine);
            using (var proc = new Process())
            {
                proc.StartInfo = p;
                // Start throws if the program cannot be launched, and that exception propagates to
                // the caller.
                proc.Start();
                Trace.WriteLine("RunProgram has started " + Path + " with Command line " + CommandLine, TraceEventType.Information.ToString());
                if (WaitForFinish)
                {
                    proc.WaitForExit();
                    return proc.ExitCode;
                }
                else
                {
                    // Without waiting the result is always 0, whatever the program later returns;
                    // disposing the Process object does not stop the started program.
                    return 0;
                }
            }
        }

    }
}
