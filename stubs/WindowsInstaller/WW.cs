// Stand-in for the Windows Installer wrapper library under its WW.MSI name: only the types and
// members the installer code calls, working on the stand-in's store (StandInStore) and package
// files (PackageFile) through Engine.
using System;
using System.Diagnostics;
using System.IO;
using WindowsInstaller;

namespace WW.MSI
{
    public enum InstallState { Absent = 2, Local = 3, Default = 5 }

    [Flags]
    public enum InstallUILevel { None = 2, Basic = 3, HideCancel = 0x20, SourceResOnly = 0x100 }

    [Flags]
    public enum InstallLogMode { Everything = 0x7FFF }

    [Flags]
    public enum InstallLogAttributes { FlushEachLine = 2 }

    public enum ErrorResult { IDOK = 1, IDCANCEL = 2, IDABORT = 3, IDRETRY = 4, IDIGNORE = 5 }

    /// <summary>Message types, as the high byte of the external UI handler's message type.</summary>
    public enum InstallMessage
    {
        Fatalexit = 0x00000000, Error = 0x01000000, Warning = 0x02000000, User = 0x03000000, Info = 0x04000000,
        FilesInUse = 0x05000000, ResolveSource = 0x06000000, OutOfDiskspace = 0x07000000, ActionStart = 0x08000000,
        ActionData = 0x09000000, Progress = 0x0A000000, CommonData = 0x0B000000, Initialize = 0x0C000000,
        Terminate = 0x0D000000, ShowDialog = 0x0E000000, RMFilesInUse = 0x19000000, InstallStart = 0x1A000000,
        InstallEnd = 0x1B000000,
    }

    public static class Installer
    {
        public delegate int UIHandlerDelegateRecord(IntPtr context, uint messageType, IntPtr hRecord);

        public static InstallState QueryProductState(string product)
        {
            return (InstallState)Engine.QueryProductState(product);
        }

        public static InstallState QueryFeatureState(string product, string feature)
        {
            return (InstallState)Engine.QueryFeatureState(product, feature);
        }

        /// <summary>Path of the component's key file as installed for the product; null when it is not installed.</summary>
        public static string GetComponentPath(string product, string component)
        {
            return Engine.GetComponentPath(product, component);
        }

        public static int ConfigureProduct(string product, int installLevel, InstallState state, string commandLine)
        {
            return Engine.Configure(product, (int)state, commandLine);
        }

        /// <summary>Sends the messages whose type bit is in the filter (-1: all) to the handler.</summary>
        public static int SetExternalUIRecord(UIHandlerDelegateRecord handler, int messageFilter, IntPtr context, IntPtr previousHandler)
        {
            Engine.ExternalUI = handler == null ? null : new Func<uint, IntPtr, int>((type, record) => handler(context, type, record));
            Engine.ExternalFilter = messageFilter;
            return 0;
        }

        public static InstallUILevel SetInternalUI(InstallUILevel level, IntPtr window)
        {
            return (InstallUILevel)SetInternalUI((int)level, window);
        }

        public static int SetInternalUI(int level, IntPtr window)
        {
            int previous = Engine.UILevel;
            Engine.UILevel = level;
            return previous;
        }

        public static void EnableLog(InstallLogMode mode, string file, InstallLogAttributes attributes)
        {
            Engine.LogFile = file;
            Engine.Log("Logging started");
        }

        public static string GetFileVersion(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("File not found", path);
            return FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty;
        }
    }

    public class Package
    {
        readonly string path;

        public Package(string path) { this.path = path; }

        /// <summary>Installs the package's product (or changes it when installed): 0, 1602 cancelled, 1619 unreadable.</summary>
        public uint Install(string commandLine)
        {
            return Engine.Install(path, commandLine);
        }
    }

    /// <summary>A record the installer hands to the external UI handler.</summary>
    public class Record : IDisposable
    {
        readonly RecordData data;

        public Record(IntPtr handle) { data = Handles.Get<RecordData>(handle); }

        public string FormatRecord(Record record) { return record.data.Format(); }

        public int GetInteger(int field) { return data.GetInteger(field); }

        public string GetString(int field) { return data.GetString(field); }

        public int DataSize(int field) { return data.DataSize(field); }

        public int FieldCount { get { return data.Fields.Length - 1; } }

        public void Dispose() { }
    }

    public class Component
    {
        readonly string code;

        public Component(string componentCode) { code = componentCode; }

        /// <summary>The index-th product that has this component installed; throws past the last.</summary>
        public Guid EnumClients(int index)
        {
            return Engine.EnumClients(code, index);
        }
    }
}

namespace WW.MSI.Interop
{
    /// <summary>The wrapper's interop namespace; the code only imports it.</summary>
    internal static class NamespaceMarker { }
}

namespace WW.MSI.Interop.Types
{
    /// <summary>The wrapper's interop types namespace; the code only imports it.</summary>
    internal static class NamespaceMarker { }
}
