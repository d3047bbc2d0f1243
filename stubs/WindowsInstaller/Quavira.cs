// Stand-in for the Windows Installer wrapper library under its QUAVIRA.MSI name: only the types
// and members the installer code calls, working on the stand-in's store (StandInStore) and
// package files (PackageFile) through Engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using WindowsInstaller;

namespace QUAVIRA.MSI
{
    public enum InstallState { Unknown = -1, Absent = 2, Local = 3, Source = 4, Default = 5 }

    public enum UILevel { None = 2 }

    public enum CostTree { SelectedOnly = 0 }

    public static class Installer
    {
        public const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";
        public const string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
        public const string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";
        public const string INSTALLPROPERTY_LANGUAGE = "Language";
        public const string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";

        public static string GetProductInfo(string product, string property, ref int error)
        {
            return Engine.GetProductInfo(product, property, ref error);
        }

        public static InstallState QueryProductState(string product)
        {
            return (InstallState)Engine.QueryProductState(product);
        }

        public static InstallState QueryFeatureState(string product, string feature)
        {
            return (InstallState)Engine.QueryFeatureState(product, feature);
        }

        public static int EnumerateFeatures(string product, int index, StringBuilder feature, StringBuilder parent)
        {
            return Engine.EnumerateFeatures(product, index, feature, parent);
        }

        public static string EnumRelatedProducts(string upgradeCode, int index)
        {
            return Engine.EnumRelatedProducts(upgradeCode, index);
        }

        public static int ConfigureProduct(string product, int installLevel, InstallState state, string commandLine)
        {
            return Engine.Configure(product, (int)state, commandLine);
        }

        public static UILevel SetInternalUI(UILevel level, IntPtr window)
        {
            UILevel previous = (UILevel)Engine.UILevel;
            Engine.UILevel = (int)level;
            return previous;
        }

        public struct DllVersionInfo
        {
            public int cbsize;
            public int MajorVersion;
            public int MinorVersion;
        }

        /// <summary>The stand-in reports itself as installer version 5.0.</summary>
        public static int DllGetVersion(ref DllVersionInfo info)
        {
            info.MajorVersion = 5;
            info.MinorVersion = 0;
            return 0;
        }

        public enum MsiTransactionState { Rollback = 0, Commit = 1 }

        public static uint MsiBeginTransactionW(string name, int attributes, ref uint handle, ref IntPtr changeEvent)
        {
            uint err = Engine.BeginTransaction(name);
            if (err == 0) handle = (uint)Handles.Add(name).ToInt64();
            return err;
        }

        public static uint MsiEndTransaction(MsiTransactionState state)
        {
            return Engine.EndTransaction((int)state);
        }
    }

    public class Database : IDisposable
    {
        public enum OpenMode { ReadOnly }

        readonly PackageFile package;

        public Database(string path, OpenMode mode) : this(new PackageFile(path)) { }

        internal Database(PackageFile package)
        {
            this.package = package;
            Handle = Handles.Add(package);
        }

        public IntPtr Handle { get; private set; }

        public View OpenView(string sql)
        {
            return new View(package.Prepare(sql));
        }

        public void Dispose()
        {
            Handles.Remove(Handle);
        }
    }

    public class View : IDisposable
    {
        readonly Func<List<RecordData>> query;
        IEnumerator<RecordData> rows;

        internal View(Func<List<RecordData>> query) { this.query = query; }

        public void Execute()
        {
            rows = query().GetEnumerator();
        }

        public Record Fetch()
        {
            if (rows == null) throw new InvalidOperationException("Execute the view before fetching");
            return rows.MoveNext() ? new Record(rows.Current) : null;
        }

        public void Dispose()
        {
            rows = null;
        }
    }

    public class Record : IDisposable
    {
        readonly RecordData data;

        internal Record(RecordData data) { this.data = data; }

        public string GetString(int field) { return data.GetString(field); }

        public int GetInteger(int field) { return data.GetInteger(field); }

        public void Dispose() { }
    }

    public class Package
    {
        readonly string path;

        public Package(string path) { this.path = path; }

        /// <summary>Null when the package file cannot be read.</summary>
        public Database Open(out int retryCount)
        {
            retryCount = 0;
            try { return new Database(new PackageFile(path)); }
            catch (Exception) { return null; }
        }
    }

    /// <summary>A costing session over a package: cost actions in order, then feature costs in
    /// 512-byte blocks from the File sizes of each feature's components.</summary>
    public class Session
    {
        readonly PackageFile package;
        int costStep;

        public Session(IntPtr databaseHandle)
        {
            package = Handles.Get<PackageFile>(databaseHandle);
        }

        public Database ActiveDatabase
        {
            get { return new Database(package); }
        }

        public int DoAction(string action)
        {
            string[] order = { "CostInitialize", "FileCost", "CostFinalize" };
            int step = Array.IndexOf(order, action);
            if (step >= 0 && step <= costStep)
            {
                costStep = Math.Max(costStep, step + 1);
                return 0;
            }
            return action == "InstallValidate" && costStep == order.Length ? 0 : 1626;
        }

        public int SetInstallLevel(int level)
        {
            return level >= 0 ? 0 : 87;
        }

        public int SetFeatureState(string feature, InstallState state)
        {
            return package.Rows("Feature").Any(f => (string)f.Attribute("Feature") == feature) ? 0 : 1606;
        }

        public long FeatureCost(string feature, CostTree tree, InstallState state)
        {
            if (costStep < 3) throw new InvalidOperationException("CostFinalize has not run");
            var components = new HashSet<string>(package.Rows("FeatureComponents")
                .Where(r => (string)r.Attribute("Feature_") == feature).Select(r => (string)r.Attribute("Component_")));
            long bytes = package.Rows("File").Where(f => components.Contains((string)f.Attribute("Component_")))
                .Select(f => new RecordData(null, (string)f.Attribute("FileSize")).GetInteger(1)).Where(size => size > 0).Sum(size => (long)size);
            long blocks = (bytes + 511) / 512;
            bool installed = Engine.QueryFeatureState(package.Property("ProductCode"), feature) == Engine.Local;
            if (state == InstallState.Local) return installed ? 0 : blocks;
            if (state == InstallState.Absent) return installed ? -blocks : 0;
            return 0;
        }
    }
}

namespace QUAVIRA.MSI.Interop
{
    /// <summary>The wrapper's interop namespace; the code only imports it.</summary>
    internal static class NamespaceMarker { }
}
