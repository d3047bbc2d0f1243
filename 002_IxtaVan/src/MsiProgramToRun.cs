/*
 * Describes a program to launch that is located through an MSI product code and component code,
 * together with its command line and its wait, wait-message and reboot flags. ProgramPath finds
 * the file location on every read by calling WW.MSI.Installer.GetComponentPath with the two codes,
 * and keeps no copy. The command line and the Original* command strings, reference file location
 * and events flag can be changed after construction; the other values are fixed by the
 * constructor.
 */
using System;

namespace IxtaVan
{
    public class MsiProgramToRun
    {
        string ProductCode;
        string ComponentCode;
        string CmdLine;
        Boolean WaitForFinish;
        Boolean ShowWaitMessage;
        string ProgramtoRun;
        bool rebootrequired;
        string originalipropcommand;
        string originalupropcommand;
        string originalerogramcommand;
        string refxmlfilelocation;
        private bool referenceeventscalled;

        public MsiProgramToRun(string _programname, string _productcode, string _componentcode, string _cmdline, Boolean _wait, Boolean _ShowWait, bool _rebootrequired)
        {
            ProgramtoRun = _programname;

            ProductCode = _productcode;
            ComponentCode = _componentcode;
            CmdLine = _cmdline;
            WaitForFinish = _wait;
            ShowWaitMessage = _ShowWait;
            this.rebootrequired = _rebootrequired;

        }


        /// <summary>
        /// Returns the name passed to the constructor, not a resolved path; ProgramPath gives the
        /// location.
        /// </summary>
        public string Program()
        {
            return ProgramtoRun;
        }

        /// <summary>
        /// Builds text for display or logging; product "P1" and component "C1" give "Prod P1 Comp
        /// C1".
        /// </summary>
        public string Guids
        {
            get
            {
                return ("Prod " + ProductCode + " Comp " + ComponentCode);
            }
        }

        public string ComponentGuid
        {

            get
            {
                return ComponentCode;
            }
        }


        /// <summary>
        /// Resolves again on every call, so a component installed or removed in between gives a
        /// different result.
        /// </summary>
        private string MsiPath()
        {
            return WW.MSI.Installer.GetComponentPath(ProductCode, ComponentCode);

        }

        public string ProgramPath
        {
            get
            {
                return MsiPath();
            }

        }
        public bool ShowWait
        {
            get
            {
                return ShowWaitMessage;
            }
        }
        /// <summary>
        /// Replaceable after construction, unlike the other launch settings.
        /// </summary>
        public string CommandLine
        {
            get
            {
                return CmdLine;
            }
            set
            {
                CmdLine = value;
            }
        }
        public bool WaitForIt
        {
            get
            {
                return WaitForFinish;
            }
        }
        public bool IsRebootRequired
        {
            get
            {
                return rebootrequired;
            }

        }
        public string ProductGuid
        {
            get
            {
                return ProductCode;
            }
        }

        /// <summary>
        /// Stored as given; nothing in this class combines these strings with CommandLine.
        /// </summary>
        public string OriginalIPropCommand
        {
            get
            {
                return originalipropcommand;
            }
            set
            {
                originalipropcommand = value;
            }
        }
        public string OriginalUPropCommand
        {
            get
            {
                return originalupropcommand;
            }
            set
            {
                this.originalupropcommand = value;
            }
        }

        public string OriginalEProgramCommand
        {
            get
            {
                return originalerogramcommand;
            }
            set
            {
                originalerogramcommand = value;
            }
        }
        public string RefXMLFileLocation
        {
            get
            {
                return this.refxmlfilelocation;
            }
            set
            {
                refxmlfilelocation = value;
            }
        }


        public bool ReferenceEventsCalled
        {
            get
            {
                return referenceeventscalled;
            }
            set
            {
                referenceeventscalled = value;
            }
        }




    }
}
