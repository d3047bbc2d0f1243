using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace IxtaVan
{
    /// <summary>
    /// Copies the setup files of a component product (its setup.xml folder without the packages,
    /// plus its External folder) into the product's install-info folder
    /// (&lt;CommonProgramFiles&gt;\ArchestrA\Install\&lt;product guid&gt;, beside the main product's),
    /// so that Add/Remove Programs can run its maintenance; and deletes them again.
    /// </summary>
    public class ArpFileCopyList
    {
        const string SOURCE = "source";
        const string TARGET = "target";

        readonly Hashtable state;
        readonly List<KeyValuePair<string, string>> pathList = new List<KeyValuePair<string, string>>();

        public ArpFileCopyList(Hashtable state)
        {
            this.state = state;
        }

        string InstallRoot
        {
            get
            {
                string infoDir = state[StateConstants.INSTALLINFODIR] as string;
                if (!string.IsNullOrEmpty(infoDir))
                    return Path.GetDirectoryName(infoDir.TrimEnd(Path.DirectorySeparatorChar));
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"ArchestrA\Install");
            }
        }

        /// <summary>
        /// Product guid (id), source folder and target folder of the component whose setup.xml is given.
        /// </summary>
        public Hashtable GetComponentARPFilesInfo(string setupXmlFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(setupXmlFile);
            string guid = doc.SelectSingleNode("mainproduct").Attributes[StateConstants.ID].Value;
            Hashtable info = new Hashtable();
            info[StateConstants.ID] = guid;
            info[SOURCE] = Path.GetDirectoryName(Path.GetFullPath(setupXmlFile));
            info[TARGET] = Path.Combine(InstallRoot, guid);
            return info;
        }

        /// <summary>
        /// Lists the files to copy: the files beside setup.xml except packages (.msi, .cab) and the
        /// whole External folder.
        /// </summary>
        public void BuildPathList(Hashtable info)
        {
            string source = (string)info[SOURCE];
            string target = (string)info[TARGET];
            pathList.Clear();
            foreach (string file in Directory.GetFiles(source))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".msi" && ext != ".cab")
                    pathList.Add(new KeyValuePair<string, string>(file, Path.Combine(target, Path.GetFileName(file))));
            }
            string external = Path.Combine(source, StateConstants.EXTERNAL_FOLDER);
            if (Directory.Exists(external))
            {
                foreach (string file in Directory.GetFiles(external, "*", SearchOption.AllDirectories))
                    pathList.Add(new KeyValuePair<string, string>(file, Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar))));
            }
        }

        public void CopyFiles(Hashtable info)
        {
            foreach (KeyValuePair<string, string> path in pathList)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path.Value));
                File.Copy(path.Key, path.Value, true);
            }
            Trace.WriteLine("Copied " + pathList.Count + " setup files to " + info[TARGET], TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Deletes the files copied for the components of this setup (COMPONENTARPENTRYFILESTOCOPY).
        /// </summary>
        public void DeleteCurrentFiles()
        {
            SortedList<string, string> components = state[StateConstants.COMPONENTARPENTRYFILESTOCOPY] as SortedList<string, string>;
            if (components == null)
                return;
            foreach (KeyValuePair<string, string> component in components)
            {
                try
                {
                    DeleteFolder((string)GetComponentARPFilesInfo(component.Value)[TARGET]);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Could not delete the setup files of " + component.Key + ": " + e.Message, TraceEventType.Warning.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes the setup files kept for the given product.
        /// </summary>
        public void DeleteTheFiles(string productGuid)
        {
            DeleteFolder(Path.Combine(InstallRoot, productGuid));
        }

        static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
                Trace.WriteLine("Deleted " + folder, TraceEventType.Information.ToString());
            }
        }
    }
}
