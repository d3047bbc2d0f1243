// Stand-in for a Windows Installer package (.msi database) and its SQL views. A package is the
// stand-in's own plain XML file: <Package> holds one element per table row, the element name is
// the table and the attributes are the columns, e.g.
//   <Property Property="ProductCode" Value="{...}"/>  <Feature Feature="Core" Level="1" .../>
// Queries are evaluated over those rows: SELECT cols|* FROM table [WHERE col = 'text'|number [AND ...]].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WindowsInstaller
{
    internal sealed class PackageFile
    {
        internal readonly string Path;
        readonly XElement root;

        internal PackageFile(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
            root = XDocument.Load(Path).Root;
            if (root.Name != "Package") throw new InvalidDataException(path + " is not a package");
        }

        internal IEnumerable<XElement> Rows(string table)
        {
            return root.Elements(table);
        }

        internal string Property(string name)
        {
            return Rows("Property").Where(r => (string)r.Attribute("Property") == name)
                .Select(r => (string)r.Attribute("Value")).FirstOrDefault();
        }

        static readonly Regex Select = new Regex(@"^\s*SELECT\s+(?<cols>.+?)\s+FROM\s+(?<table>[`\w]+)(\s+WHERE\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Condition = new Regex(@"^\s*(?<col>[`\w]+)\s*=\s*(?:'(?<text>[^']*)'|(?<num>-?\d+))\s*$");

        /// <summary>Checks the query and returns a function that runs it over the package rows.</summary>
        internal Func<List<RecordData>> Prepare(string sql)
        {
            Match m = Select.Match(sql ?? string.Empty);
            if (!m.Success) throw new ArgumentException("Unsupported query: " + sql);
            string table = Unquote(m.Groups["table"].Value);
            string[] cols = m.Groups["cols"].Value.Split(',').Select(Unquote).ToArray();
            var conditions = new List<Func<XElement, bool>>();
            if (m.Groups["where"].Success)
            {
                foreach (string part in Regex.Split(m.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match c = Condition.Match(part);
                    if (!c.Success) throw new ArgumentException("Unsupported condition: " + part);
                    string col = Unquote(c.Groups["col"].Value);
                    if (c.Groups["text"].Success)
                    {
                        string text = c.Groups["text"].Value;
                        conditions.Add(r => (string)r.Attribute(col) == text);
                    }
                    else
                    {
                        int num = int.Parse(c.Groups["num"].Value, CultureInfo.InvariantCulture);
                        conditions.Add(r => new RecordData(null, (string)r.Attribute(col)).GetInteger(1) == num);
                    }
                }
            }
            return () =>
            {
                var result = new List<RecordData>();
                foreach (XElement row in Rows(table).Where(r => conditions.All(c => c(r))))
                {
                    string[] names = cols.Length == 1 && cols[0] == "*"
                        ? row.Attributes().Select(a => a.Name.LocalName).ToArray() : cols;
                    var fields = new object[names.Length + 1];
                    for (int i = 0; i < names.Length; i++) fields[i + 1] = (string)row.Attribute(names[i]);
                    result.Add(new RecordData(fields));
                }
                return result;
            };
        }

        static string Unquote(string s)
        {
            return s.Trim().Trim('`');
        }
    }
}
