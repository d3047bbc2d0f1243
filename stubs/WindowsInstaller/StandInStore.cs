// Stand-in for the Windows Installer service's machine-wide registration of products, features
// and components (what msi.dll keeps about installed products). Here it is one small XML file:
//   <Products><Product Code Name Version UpgradeCode Language InstallLocation LocalPackage>
//     <Feature Name Parent State/> ... <Component Id Path/> ...</Product></Products>
// State values are the Windows Installer INSTALLSTATE numbers (2 absent, 3 local).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WindowsInstaller
{
    /// <summary>Where the stand-in keeps its store: <see cref="FilePath"/>, else the environment
    /// variable MSI_STANDIN_STORE, else %TEMP%\msi-standin\store.xml.</summary>
    public static class StandInStore
    {
        static string filePath;

        public static string FilePath
        {
            get
            {
                return filePath
                    ?? Environment.GetEnvironmentVariable("MSI_STANDIN_STORE")
                    ?? Path.Combine(Path.GetTempPath(), "msi-standin", "store.xml");
            }
            set { filePath = value; }
        }

        internal static readonly object Sync = new object();

        internal static XDocument Load()
        {
            string path = FilePath;
            return File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Products"));
        }

        internal static void Save(XDocument doc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            doc.Save(FilePath);
        }

        internal static XElement Product(XDocument doc, string code)
        {
            return doc.Root.Elements("Product").FirstOrDefault(p => Same((string)p.Attribute("Code"), code));
        }

        internal static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Handles given out for databases and message records, as msi.dll hands out MSIHANDLEs.</summary>
    internal static class Handles
    {
        static readonly Dictionary<long, object> table = new Dictionary<long, object>();
        static long next;

        internal static IntPtr Add(object o)
        {
            lock (table) { table[++next] = o; return new IntPtr(next); }
        }

        internal static T Get<T>(IntPtr h) where T : class
        {
            object o;
            lock (table) { table.TryGetValue(h.ToInt64(), out o); }
            if (!(o is T)) throw new ArgumentException("Invalid handle " + h);
            return (T)o;
        }

        internal static void Remove(IntPtr h)
        {
            lock (table) { table.Remove(h.ToInt64()); }
        }
    }

    /// <summary>The fields of one record; field 0 is the format template of a message record.</summary>
    internal sealed class RecordData
    {
        internal readonly object[] Fields;

        internal RecordData(params object[] fields) { Fields = fields; }

        internal object this[int i] { get { return i >= 0 && i < Fields.Length ? Fields[i] : null; } }

        internal string GetString(int i)
        {
            object o = this[i];
            return o == null ? null : Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal int GetInteger(int i)
        {
            int v;
            object o = this[i];
            if (o is int) return (int)o;
            // MSI_NULL_INTEGER for a null or non-numeric field.
            return o != null && int.TryParse(o.ToString(), out v) ? v : int.MinValue;
        }

        internal int DataSize(int i)
        {
            object o = this[i];
            return o == null ? 0 : o is int ? sizeof(int) : o.ToString().Length;
        }

        internal string Format()
        {
            string template = GetString(0);
            if (string.IsNullOrEmpty(template))
            {
                var parts = new List<string>();
                for (int i = 1; i < Fields.Length; i++) parts.Add(i + ": " + GetString(i));
                return string.Join(" ", parts);
            }
            for (int i = 1; i < Fields.Length; i++) template = template.Replace("[" + i + "]", GetString(i));
            return template;
        }
    }
}
