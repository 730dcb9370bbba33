// Stands in for the Windows Firewall COM objects HNetCfg.FwPolicy2 and HNetCfg.FWRule, which
// Linux lacks. Compiled into BelraVel only when not building on Windows; Firewall.cs creates these
// classes by their full names where the ProgID has no COM class. They implement BelraVel's
// NetFwTypeLib interfaces. The rules are kept in memory, one set for the whole process, shared by
// every FwPolicy2; rule names are compared without regard to case, as Windows does.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NetFwTypeLib;

namespace HNetCfg
{
	public class FwPolicy2 : INetFwPolicy2
	{
		private static readonly FwRules rules = new FwRules();

		public INetFwRules Rules
		{
			get { return rules; }
		}
	}

	public class FwRules : INetFwRules
	{
		private readonly List<INetFwRule> rules = new List<INetFwRule>();

		public void Add(INetFwRule rule)
		{
			lock (rules)
			{
				rules.Add(rule);
			}
		}

		// Removes the first rule of that name; a name with no rule is ignored.
		public void Remove(string Name)
		{
			lock (rules)
			{
				int i = rules.FindIndex(r => string.Equals(r.Name, Name, StringComparison.OrdinalIgnoreCase));
				if (i >= 0)
				{
					rules.RemoveAt(i);
				}
			}
		}

		// A name with no rule fails as the COM object does, with HRESULT 0x80070002, which .NET
		// turns into FileNotFoundException.
		public INetFwRule Item(string Name)
		{
			lock (rules)
			{
				INetFwRule rule = rules.Find(r => string.Equals(r.Name, Name, StringComparison.OrdinalIgnoreCase));
				if (rule == null)
				{
					throw new FileNotFoundException("No firewall rule named '" + Name + "'.");
				}
				return rule;
			}
		}

		public IEnumerator GetEnumerator()
		{
			lock (rules)
			{
				return rules.ToArray().GetEnumerator();
			}
		}
	}

	public class FWRule : INetFwRule
	{
		public string Name { get; set; }
		public string ApplicationName { get; set; }
		public int Protocol { get; set; }
		public string LocalPorts { get; set; }
		public NET_FW_RULE_DIRECTION_ Direction { get; set; }
		public bool Enabled { get; set; }
		public string Grouping { get; set; }
		public int Profiles { get; set; }
		public NET_FW_ACTION_ Action { get; set; }
	}
}
