/*
 * Reads a response file as XML and takes the text of the first child of responsefile/configurator.
 * Each non-empty line of that text becomes one entry of a ListDictionary. The constructor only
 * stores the path, so the file is loaded again on every call to GetResponsePropertyValues.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Configurator;

namespace Configurator.Common
{
    public class GetSilentResponses
    {
        string responsefilename;

        public GetSilentResponses(string _filename)
        {
            // file name with full path is passed
            responsefilename = _filename;
        }

        public ListDictionary GetResponsePropertyValues()
        {
            CustomLogger.LogTrace("Function GetResponsePropertyValues Begin");
            ListDictionary ld = new ListDictionary();

            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the load from fetching external entities or DTDs.
            doc.XmlResolver = null;
            doc.Load(responsefilename);
            XmlNode n = doc.SelectSingleNode("responsefile/configurator");

            // A missing element or an empty element returns an empty dictionary, not null.
            if (n == null)
            {
                return ld;
            }

            // Only the first child node is read, so any later sibling nodes are ignored.
            XmlNode nodevalue = n.FirstChild;
            if (nodevalue == null)
            {
                return ld;
            }

            string nodestring = nodevalue.InnerText;
            using (StringReader sr = new StringReader(nodestring))
            {
                string s = null;
                char[] splitter = { '=' };

                while ((s = sr.ReadLine()) != null)
                {
                    // Lines holding only spaces get through this test, have no '=', and end as
                    // invalid entries; " method.x" with a leading space fails the prefix check the
                    // same way.
                    if (s != "") 
                    {
                        // Splits on the first '=' only, so "P.F.X=a=b" gives the value "a=b".
                        // Keys are trimmed and values are not. A repeated key makes
                        // ListDictionary.Add throw.
                        string[] pair = s.Split(splitter, 2);
                        if (pair.Length == 2) 
                        {
                            ld.Add(pair[0].Trim(), pair[1]);
                        } 
                        else if (pair[0].StartsWith("method.", StringComparison.OrdinalIgnoreCase)) 
                        {
                            // just set the entry to 1 so it can be 'received' later
                            ld.Add(pair[0].Trim(), 1);
                        } 
                        else 
                        {
                            CustomLogger.LogTrace("Function GetResponsePropertyValues: Invalid response file entry " + s);
                        }
                    }
                }
            }

            CustomLogger.LogTrace("Function GetResponsePropertyValues End");

            return ld;

        }
    }
}
