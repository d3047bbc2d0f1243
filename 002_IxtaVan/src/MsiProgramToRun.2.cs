/*
 * Holds one program to launch alongside an install: its name, command line, wait, wait-message and
 * reboot flags, and the product and component codes that locate it through the MSI installer. The
 * constructor sets every value and nothing can change them later. Nothing here starts the program;
 * callers read these values and get its location from ProgramPath.
 */
namespace IxtaVan
{
    public class MsiProgramToRun
    {
        private string ProductCode;
        private string ComponentCode;
        private string CmdLine;
        private bool WaitForFinish;
        private bool ShowWaitMessage;
        private string ProgramtoRun;
        private bool rebootrequired;

        public MsiProgramToRun(string _programname, string _productcode, string _componentcode,
                              string _cmdline, bool _wait, bool _ShowWait, bool _rebootrequired)
        {
            ProgramtoRun = _programname;
            ProductCode = _productcode;
            ComponentCode = _componentcode;
            CmdLine = _cmdline;
            WaitForFinish = _wait;
            ShowWaitMessage = _ShowWait;
            rebootrequired = _rebootrequired;
        }

        /// <summary>
        /// Returns the name given to the constructor, not a file path.
        /// </summary>
        public string Program()
        {
            return ProgramtoRun;
        }
        /// <summary>
        /// Diagnostic text joining both codes, for example "Prod P Comp C" for product P and
        /// component C.
        /// </summary>
        public string Guids
        {
            get { return "Prod " + ProductCode + " Comp " + ComponentCode; }
        }

        public string ComponentGuid
        {
            get { return ComponentCode; }
        }

        /// <summary>
        /// Asks the installer for the component's path on each call; the result is not cached, so
        /// every ProgramPath read queries again.
        /// </summary>
        private string MsiPath()
        {

            string path = QUAVIRA.MSI.Installer.GetComponentPath(ProductCode, ComponentCode);
            return path;
        }

        public string ProgramPath
        {
            get { return MsiPath(); }
        }
        public bool ShowWait
        {
            get { return ShowWaitMessage; }
        }
        public string CommandLine
        {
            get { return CmdLine; }
        }
        public bool WaitForIt
        {
            get { return WaitForFinish; }
        }

        public bool IsRebootRequired
        {
            get { return rebootrequired; }
        }
        public string ProductGuid
        {
            get
            {
                return ProductCode;
            }
        }

    }
}
