// Stand-in for the Windows Installer service itself (msi.dll's install, configure, query, logging
// and transaction calls), shared by the QUAVIRA.MSI and WW.MSI wrapper names. It installs, changes
// and removes products in the StandInStore from the stand-in's package files, and reports action
// start, action data and progress messages to the external UI handler while it works.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WindowsInstaller
{
    internal static class Engine
    {
        internal const int Unknown = -1, Absent = 2, Local = 3, Default = 5;
        const int IDCANCEL = 2, IDABORT = 3;
        const uint ActionStart = 0x08000000, ActionData = 0x09000000, Progress = 0x0A000000;

        /// <summary>The external UI handler: message type, record handle → handler result.</summary>
        internal static Func<uint, IntPtr, int> ExternalUI;
        internal static int ExternalFilter;
        internal static int UILevel = 1;
        internal static string LogFile;
        static XDocument transactionSnapshot;

        internal static void Log(string line)
        {
            string file = LogFile;
            if (file != null)
                File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss") + " " + line + Environment.NewLine);
        }

        internal static int Send(uint type, params object[] fields)
        {
            Func<uint, IntPtr, int> handler = ExternalUI;
            if (handler == null || (ExternalFilter & (1 << (int)(type >> 24))) == 0) return 0;
            IntPtr h = Handles.Add(new RecordData(fields));
            try { return handler(type, h); }
            finally { Handles.Remove(h); }
        }

        internal static Dictionary<string, string> ParseCommandLine(string commandLine)
        {
            var props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(commandLine ?? string.Empty, @"([A-Za-z_][\w.]*)=(?:""((?:[^""]|"""")*)""|(\S*))"))
                props[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value.Replace("\"\"", "\"") : m.Groups[3].Value;
            return props;
        }

        /// <summary>Installs (or changes, when already installed) the product of a package file.</summary>
        internal static uint Install(string packagePath, string commandLine)
        {
            PackageFile pkg;
            try { pkg = new PackageFile(packagePath); }
            catch (Exception e) { Log("Cannot open package " + packagePath + ": " + e.Message); return 1619; }
            string code = pkg.Property("ProductCode");
            lock (StandInStore.Sync)
            {
                XDocument doc = StandInStore.Load();
                XElement product = StandInStore.Product(doc, code);
                bool fresh = product == null;
                if (fresh)
                {
                    string cache = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(StandInStore.FilePath)), "cache");
                    Directory.CreateDirectory(cache);
                    string local = Path.Combine(cache, code + ".msi");
                    File.Copy(pkg.Path, local, true);
                    product = new XElement("Product", new XAttribute("Code", code),
                        new XAttribute("Name", pkg.Property("ProductName") ?? string.Empty),
                        new XAttribute("Version", pkg.Property("ProductVersion") ?? string.Empty),
                        new XAttribute("UpgradeCode", pkg.Property("UpgradeCode") ?? string.Empty),
                        new XAttribute("Language", pkg.Property("ProductLanguage") ?? string.Empty),
                        new XAttribute("InstallLocation", string.Empty),
                        new XAttribute("LocalPackage", local),
                        pkg.Rows("Feature").Select(f => new XElement("Feature",
                            new XAttribute("Name", (string)f.Attribute("Feature")),
                            new XAttribute("Parent", (string)f.Attribute("Feature_Parent") ?? string.Empty),
                            new XAttribute("State", Absent))));
                    doc.Root.Add(product);
                }
                int result = Apply(doc, product, pkg, ParseCommandLine(commandLine), fresh);
                if (result == 0 && fresh)
                {
                    RemoveExistingProducts(doc, pkg, code);
                }
                return (uint)result;
            }
        }

        /// <summary>RemoveExistingProducts: a new product removes the installed products its Upgrade rows find
        /// (not those marked detect-only, attribute 2).</summary>
        static void RemoveExistingProducts(XDocument doc, PackageFile pkg, string code)
        {
            foreach (XElement row in pkg.Rows("Upgrade"))
            {
                int attributes = new RecordData(null, (string)row.Attribute("Attributes")).GetInteger(1);
                if ((attributes & 2) != 0) continue;
                var found = doc.Root.Elements("Product")
                    .Where(p => !StandInStore.Same((string)p.Attribute("Code"), code))
                    .Where(p => StandInStore.Same((string)p.Attribute("UpgradeCode"), (string)row.Attribute("UpgradeCode")))
                    .Where(p => InRange((string)p.Attribute("Version"), (string)row.Attribute("VersionMin"), (attributes & 256) != 0, 1)
                        && InRange((string)p.Attribute("Version"), (string)row.Attribute("VersionMax"), (attributes & 512) != 0, -1))
                    .ToList();
                foreach (XElement old in found)
                {
                    old.Remove();
                    Log("Removed product " + (string)old.Attribute("Code") + " (upgraded by " + code + ")");
                }
            }
            StandInStore.Save(doc);
        }

        /// <summary>Whether a version lies on the side of a bound (1: above a minimum, -1: below a maximum); an empty bound is open.</summary>
        static bool InRange(string version, string bound, bool inclusive, int side)
        {
            if (string.IsNullOrEmpty(bound)) return true;
            Version v, b;
            if (!Version.TryParse(version, out v) || !Version.TryParse(bound, out b)) return false;
            // The installer compares major.minor.build; a missing field counts as 0.
            int c = new Version(v.Major, v.Minor, Math.Max(v.Build, 0)).CompareTo(new Version(b.Major, b.Minor, Math.Max(b.Build, 0))) * side;
            return c > 0 || (inclusive && c == 0);
        }

        /// <summary>MsiConfigureProduct: Default applies ADDLOCAL/REMOVE, Local adds every feature, Absent removes.</summary>
        internal static int Configure(string productCode, int state, string commandLine)
        {
            lock (StandInStore.Sync)
            {
                XDocument doc = StandInStore.Load();
                XElement product = StandInStore.Product(doc, productCode);
                if (product == null) return 1605;
                var props = ParseCommandLine(commandLine);
                if (state == Absent) props["REMOVE"] = "ALL";
                else if (state == Local && !props.ContainsKey("ADDLOCAL")) props["ADDLOCAL"] = "ALL";
                else if (state != Default) return 87;
                PackageFile pkg;
                try { pkg = new PackageFile((string)product.Attribute("LocalPackage")); }
                catch (Exception) { return 1612; }
                return Apply(doc, product, pkg, props, false);
            }
        }

        static int Apply(XDocument doc, XElement product, PackageFile pkg, Dictionary<string, string> cmd, bool fresh)
        {
            var props = pkg.Rows("Property").ToDictionary(r => (string)r.Attribute("Property"), r => (string)r.Attribute("Value"), StringComparer.OrdinalIgnoreCase);
            if (!fresh && (string)product.Attribute("InstallLocation") != string.Empty)
                props["INSTALLDIR"] = (string)product.Attribute("InstallLocation");
            foreach (var kv in cmd) props[kv.Key] = kv.Value;
            string code = (string)product.Attribute("Code");
            Log("Product " + code + ": " + string.Join(" ", cmd.Select(kv => kv.Key + "=" + kv.Value)));

            var features = product.Elements("Feature").ToDictionary(f => (string)f.Attribute("Name"), f => (int)f.Attribute("State"));
            var wanted = new Dictionary<string, int>(features);
            string add, remove;
            cmd.TryGetValue("ADDLOCAL", out add);
            cmd.TryGetValue("REMOVE", out remove);
            bool removeAll = string.Equals(remove, "ALL", StringComparison.OrdinalIgnoreCase);
            if (fresh && add == null && remove == null)
            {
                // Without feature properties a new install takes the features whose Level is 1..INSTALLLEVEL.
                string levelText;
                int installLevel = props.TryGetValue("INSTALLLEVEL", out levelText) ? int.Parse(levelText) : 1;
                foreach (XElement f in pkg.Rows("Feature"))
                {
                    int level = new RecordData(null, (string)f.Attribute("Level")).GetInteger(1);
                    wanted[(string)f.Attribute("Feature")] = level > 0 && level <= installLevel ? Local : Absent;
                }
            }
            foreach (string name in List(add))
            {
                if (string.Equals(name, "ALL", StringComparison.OrdinalIgnoreCase))
                    foreach (string f in features.Keys) wanted[f] = Local;
                // A feature is installed with its parents.
                for (XElement f = Feature(product, name); f != null; f = Feature(product, (string)f.Attribute("Parent")))
                    wanted[(string)f.Attribute("Name")] = Local;
            }
            foreach (string name in List(remove))
                if (removeAll) foreach (string f in features.Keys) wanted[f] = Absent;
                else if (wanted.ContainsKey(name)) wanted[name] = Absent;

            var changed = wanted.Where(kv => features[kv.Key] != kv.Value).ToList();
            if (Send(Progress, null, 0, changed.Count, 0, 0) == IDCANCEL) return 1602;
            foreach (var kv in changed)
            {
                bool installing = kv.Value == Local;
                int r1 = Send(ActionStart, "Action: [1]. [2]", installing ? "InstallFiles" : "RemoveFiles", installing ? "Copying new files" : "Removing files");
                int r2 = Send(ActionData, "Feature: [1]", kv.Key);
                int r3 = Send(Progress, null, 2, 1, 0, 0);
                if (new[] { r1, r2, r3 }.Any(r => r == IDCANCEL || r == IDABORT))
                {
                    Log("Product " + code + ": cancelled, nothing changed");
                    return 1602;
                }
                Log((installing ? "Installed feature " : "Removed feature ") + kv.Key);
            }

            if (removeAll)
            {
                product.Remove();
                Log("Removed product " + code);
            }
            else
            {
                foreach (XElement f in product.Elements("Feature")) f.SetAttributeValue("State", wanted[(string)f.Attribute("Name")]);
                string location;
                if (props.TryGetValue("INSTALLDIR", out location)) product.SetAttributeValue("InstallLocation", location);
                product.Elements("Component").Remove();
                product.Add(Components(pkg, props, wanted.Where(kv => kv.Value == Local).Select(kv => kv.Key)));
            }
            StandInStore.Save(doc);
            return 0;
        }

        static IEnumerable<string> List(string value)
        {
            return (value ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        static XElement Feature(XElement product, string name)
        {
            return product.Elements("Feature").FirstOrDefault(f => (string)f.Attribute("Name") == name);
        }

        /// <summary>The components of the installed features, each with the path of its key file.</summary>
        static IEnumerable<XElement> Components(PackageFile pkg, Dictionary<string, string> props, IEnumerable<string> localFeatures)
        {
            var names = new HashSet<string>(localFeatures);
            var componentNames = pkg.Rows("FeatureComponents").Where(r => names.Contains((string)r.Attribute("Feature_")))
                .Select(r => (string)r.Attribute("Component_")).Distinct();
            foreach (string name in componentNames)
            {
                XElement c = pkg.Rows("Component").FirstOrDefault(r => (string)r.Attribute("Component") == name);
                if (c == null) continue;
                string dir;
                props.TryGetValue((string)c.Attribute("Directory_") ?? "INSTALLDIR", out dir);
                XElement file = pkg.Rows("File").FirstOrDefault(r => (string)r.Attribute("File") == (string)c.Attribute("KeyPath"));
                string path = file == null ? dir : Path.Combine(dir ?? string.Empty, (string)file.Attribute("FileName"));
                yield return new XElement("Component", new XAttribute("Id", (string)c.Attribute("ComponentId")), new XAttribute("Path", path ?? string.Empty));
            }
        }

        internal static int QueryProductState(string productCode)
        {
            lock (StandInStore.Sync)
                return StandInStore.Product(StandInStore.Load(), productCode) == null ? Unknown : Default;
        }

        internal static int QueryFeatureState(string productCode, string feature)
        {
            lock (StandInStore.Sync)
            {
                XElement product = StandInStore.Product(StandInStore.Load(), productCode);
                XElement f = product == null ? null : Feature(product, feature);
                return f == null ? Unknown : (int)f.Attribute("State");
            }
        }

        internal static int EnumerateFeatures(string productCode, int index, System.Text.StringBuilder feature, System.Text.StringBuilder parent)
        {
            lock (StandInStore.Sync)
            {
                XElement product = StandInStore.Product(StandInStore.Load(), productCode);
                if (product == null) return 1605;
                XElement f = product.Elements("Feature").ElementAtOrDefault(index);
                if (f == null) return 259;
                feature.Clear().Append((string)f.Attribute("Name"));
                parent.Clear().Append((string)f.Attribute("Parent"));
                return 0;
            }
        }

        internal static string EnumRelatedProducts(string upgradeCode, int index)
        {
            lock (StandInStore.Sync)
                return StandInStore.Load().Root.Elements("Product")
                    .Where(p => StandInStore.Same((string)p.Attribute("UpgradeCode"), upgradeCode))
                    .Select(p => (string)p.Attribute("Code")).ElementAtOrDefault(index);
        }

        static readonly Dictionary<string, string> InfoAttribute = new Dictionary<string, string>
        {
            { "VersionString", "Version" }, { "InstalledProductName", "Name" }, { "InstallLocation", "InstallLocation" },
            { "Language", "Language" }, { "LocalPackage", "LocalPackage" },
        };

        internal static string GetProductInfo(string productCode, string property, ref int error)
        {
            lock (StandInStore.Sync)
            {
                XElement product = StandInStore.Product(StandInStore.Load(), productCode);
                string attribute;
                error = product == null ? 1605 : !InfoAttribute.TryGetValue(property, out attribute) ? 1608 : 0;
                return error == 0 ? (string)product.Attribute(InfoAttribute[property]) : string.Empty;
            }
        }

        internal static IEnumerable<XElement> ComponentRows(string componentCode)
        {
            lock (StandInStore.Sync)
                return StandInStore.Load().Root.Elements("Product").SelectMany(p => p.Elements("Component"))
                    .Where(c => StandInStore.Same((string)c.Attribute("Id"), componentCode)).ToList();
        }

        internal static string GetComponentPath(string productCode, string componentCode)
        {
            return ComponentRows(componentCode).Where(c => StandInStore.Same((string)c.Parent.Attribute("Code"), productCode))
                .Select(c => (string)c.Attribute("Path")).FirstOrDefault();
        }

        internal static Guid EnumClients(string componentCode, int index)
        {
            List<string> clients = ComponentRows(componentCode).Select(c => (string)c.Parent.Attribute("Code")).Distinct().ToList();
            if (index < 0 || index >= clients.Count) throw new ArgumentOutOfRangeException("index", "No more clients of " + componentCode);
            return new Guid(clients[index]);
        }

        internal static uint BeginTransaction(string name)
        {
            lock (StandInStore.Sync)
            {
                if (transactionSnapshot != null) return 1618;
                transactionSnapshot = StandInStore.Load();
                Log("Transaction " + name + " begun");
                return 0;
            }
        }

        /// <summary>0 rolls back to the store as it was at BeginTransaction, 1 commits.</summary>
        internal static uint EndTransaction(int state)
        {
            lock (StandInStore.Sync)
            {
                if (transactionSnapshot == null) return 6;
                if (state == 0) StandInStore.Save(transactionSnapshot);
                transactionSnapshot = null;
                Log(state == 0 ? "Transaction rolled back" : "Transaction committed");
                return 0;
            }
        }
    }
}
