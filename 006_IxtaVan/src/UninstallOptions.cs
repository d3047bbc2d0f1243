namespace IxtaVan
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This is an Uninstall Options class. This code
    /// provides the UninstallOption like finding program string matching uninstall arguments in loadattributes.
    /// Finds the program to be run along with arguments and executes the program.
    /// </summary>
    public class UninstallOptions
    {
        /// <summary>
        /// MyState which is State variable
        /// </summary>
        private Hashtable MyState;

        /// <summary>
        /// Initializes a new instance of the UninstallOptions class
        /// </summary>
        /// <param name="_state">parameter which is the set of initialized variables</param>
        public UninstallOptions(Hashtable _state)
        {
            this.MyState = _state;
        }

        /// <summary>
        /// The private variable to hold the program to be run during uninstallation
        /// </summary>
        private RunProgram uninstprg;

        /// <summary>
        /// Finds the xml file containing the program needed to be run during uninstallation of a
        /// component from the installation directory
        /// </summary>
        /// <param name="program">The program to be replayed</param>
        /// <param name="xmlFileLocation">Uninstallation configxml file path</param>
        public void LoadUninstallProgramtoRun(string program, string xmlFileLocation)
        {
            // Both overloads differ only in where the uninstall program list is read from.
            InstallEvents ie = new InstallEvents(this.MyState, InstallEvents.InstallEventType.None, InstallEvents.InstallEventTime.None);
            List<MsiProgramToRun> plist = ie.CreateUninstallProgramList(xmlFileLocation);

            if (plist != null)
            {
                foreach (MsiProgramToRun progrun in plist)
                {
                    string prog = progrun.ProgramPath;
                    if (prog != null)
                    {
                        // The first program whose path contains the name, by case-sensitive
                        // substring match, is chosen.
                        if (prog.Contains(program))
                        {
                            this.uninstprg = new RunProgram(prog, progrun.CommandLine, progrun.WaitForIt);
                            // When nothing matches, any program found by an earlier call is kept.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the xml file containing the program needed to be run during uninstallation of a component from
        /// the install directory
        /// </summary>
        /// <param name="program">The program to be replayed</param>
        public void LoadUninstallProgramtoRun(string program)
        {
            InstallEvents ie = new InstallEvents(this.MyState, InstallEvents.InstallEventType.None, InstallEvents.InstallEventTime.None);
            List<MsiProgramToRun> plist = ie.CreateUninstallProgramList();
            if (plist != null)
            {
                foreach (MsiProgramToRun progrun in plist)
                {
                    string prog = progrun.ProgramPath;
                    if (prog != null)
                    {
                        if (prog.Contains(program))
                        {
                            this.uninstprg = new RunProgram(prog, progrun.CommandLine, progrun.WaitForIt);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the uninstall program
        /// </summary>
        /// <returns>the program's result, zero if there is no program to run</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public int RunUninstProgram()
        {
            // Returns 0 when no program was loaded, so callers cannot tell that from a program
            // that returned 0.
            if (this.uninstprg != null)
            {
                return this.uninstprg.RunIt();
            }

            return 0;
        }
    }
}
