// Stand-in for the Windows Firewall COM type library (NetFwTypeLib: HNetCfg.FwPolicy2 and
// HNetCfg.FWRule). There is no COM here: the code creates NetFwPolicy2 and NetFwRule directly. The
// rules live in one list shared by every policy object in the process, as the machine's firewall
// is shared; only the members the installer code calls are here.
using System;
using System.Collections.Generic;
using System.IO;

namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_ { NET_FW_ACTION_BLOCK = 0, NET_FW_ACTION_ALLOW = 1 }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        int Protocol { get; set; }
        string LocalPorts { get; set; }
        int Profiles { get; set; }
        bool Enabled { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    public interface INetFwRules
    {
        void Add(INetFwRule rule);
        void Remove(string name);
        INetFwRule Item(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }

    public class NetFwRule : INetFwRule
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ApplicationName { get; set; }
        public int Protocol { get; set; }
        public string LocalPorts { get; set; }
        public int Profiles { get; set; }
        public bool Enabled { get; set; }
        public NET_FW_ACTION_ Action { get; set; }
    }

    public class NetFwPolicy2 : INetFwPolicy2
    {
        static readonly RuleList rules = new RuleList();

        public INetFwRules Rules { get { return rules; } }

        sealed class RuleList : INetFwRules
        {
            readonly List<INetFwRule> list = new List<INetFwRule>();

            public void Add(INetFwRule rule)
            {
                lock (list) list.Add(rule);
            }

            /// <summary>Removes the first rule of that name; no error when there is none.</summary>
            public void Remove(string name)
            {
                lock (list)
                {
                    int i = list.FindIndex(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0) list.RemoveAt(i);
                }
            }

            /// <summary>The first rule of that name; throws when there is none, as the firewall does.</summary>
            public INetFwRule Item(string name)
            {
                lock (list)
                {
                    INetFwRule rule = list.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (rule == null) throw new FileNotFoundException("No firewall rule named " + name);
                    return rule;
                }
            }
        }
    }
}
