/*
 * Manages inbound allow rules in the Windows Firewall policy. Every rule name starts with the
 * group prefix, so lookups, adds and deletes made through the same instance refer to the same
 * rules. Each add first looks the rule up by name and creates it only when the lookup throws
 * FileNotFoundException, which keeps repeated adds from creating duplicates. Port rules and
 * application rules build their names in different ways. A delete of a missing rule is silently
 * ignored.
 */
using System;
using System.IO;

namespace TalvoBex
{
    // for documentation see: http://www.microsoft.com/technet/scriptcenter/resources/winfirewall/winfirepart3.mspx
    internal class Firewall : IDisposable
    {
        /// <summary>
        /// Used as both the rule Grouping and the name prefix; it stays empty when the
        /// parameterless constructor is used.
        /// </summary>
        private string group = "";
        /// <summary>
        /// COM firewall policy object, created once per instance; every rule operation goes through
        /// its Rules collection.
        /// </summary>
        private NetFwTypeLib.INetFwPolicy2 policy = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2") ?? Type.GetType("HNetCfg.FwPolicy2"));
        /// <summary>
        /// Compared with COMException.ErrorCode in FindFWRule to recognise the firewall service not
        /// running.
        /// </summary>
        private const int FirewallServiceNotStartedErrorCode = unchecked((int)0x800706D9);

        internal Firewall() { }

        internal Firewall(string arg_group)
        {
            group = arg_group;
        }

        /// <summary>
        /// Creates the rule only when the lookup throws FileNotFoundException; if the lookup finds
        /// the rule or returns null, nothing is added.
        /// </summary>
        private void AddFWRule(int port, NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            string name = this.Name(port, protocol);
            try
            {
                FindFWRule(name);
            }
            catch (FileNotFoundException)
            {
                NetFwTypeLib.INetFwRule firewallRule = (NetFwTypeLib.INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule") ?? Type.GetType("HNetCfg.FWRule"));
                firewallRule.Name = name;
                firewallRule.ApplicationName = null;
                firewallRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                firewallRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                firewallRule.Enabled = true;
                firewallRule.Protocol = (int)protocol;
                // int.MaxValue sets every bit of the profile mask, so the rule applies in all
                // profiles.
                firewallRule.Profiles = int.MaxValue;
                firewallRule.Grouping = group;
                // Only port rules restrict LocalPorts; application rules leave it unset and match
                // by program path instead.
                firewallRule.LocalPorts = port.ToString();

                this.policy.Rules.Add(firewallRule);
            }
        }

        /// <summary>
        /// Same find-then-create pattern as the port overload, but the rule is keyed by "group
        /// name" and allows any protocol for the given program.
        /// </summary>
        internal void AddFWRule(string name, string appName)
        {
            string fwRuleName = this.Name(name);
            try
            {
                this.FindFWRule(fwRuleName);
            }
            catch (FileNotFoundException)
            {
                NetFwTypeLib.INetFwRule firewallRule = (NetFwTypeLib.INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule") ?? Type.GetType("HNetCfg.FWRule"));
                firewallRule.Name = fwRuleName;
                firewallRule.ApplicationName = appName;
                firewallRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                firewallRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                firewallRule.Enabled = true;
                firewallRule.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
                firewallRule.Profiles = int.MaxValue;
                firewallRule.Grouping = group;

                this.policy.Rules.Add(firewallRule);
            }
        }

        internal void AddTCPFWRule(int port)
        {
            AddFWRule(port, NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
        }
        internal void AddUDPFWRule(int port)
        {
            AddFWRule(port, NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
        }

        internal void DeleteFWAppRule(string name)
        {
            DeleteFWRule(Name(name));
        }

        /// <summary>
        /// Removing a rule name that is not present throws FileNotFoundException, which is
        /// swallowed so deletes can be repeated.
        /// </summary>
        private void DeleteFWRule(string fwRuleName)
        {
            try
            {
                this.policy.Rules.Remove(fwRuleName);
            }
            catch (FileNotFoundException) { }
        }

        private void DeleteFWRule(int port, NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            DeleteFWRule(this.Name(port, protocol));
        }

        internal void DeleteTCPFWRule(int port)
        {
            DeleteFWRule(port, NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
        }

        internal void DeleteUDPFWRule(int port)
        {
            DeleteFWRule(port, NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only drops the policy reference; methods called after this would find a null policy.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                policy = null;
            }
        }

        /// <summary>
        /// Returns the matching rule, or null when the firewall service is not started; any other
        /// COM error is rethrown. A missing rule makes Item throw, which callers catch as
        /// FileNotFoundException.
        /// </summary>
        private NetFwTypeLib.INetFwRule FindFWRule(string fwRuleName)
        {
            try
            {
                return this.policy.Rules.Item(fwRuleName);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if (ex.ErrorCode != FirewallServiceNotStartedErrorCode)
                {
                    throw;
                }

                //Firewall service not started
                return null;
            }
        }

        private string Name(string name)
        {
            return group + " " + name;
        }
        /// <summary>
        /// Example: with group "App", TCP port 8080 gives "App TCP8080", with no space between
        /// protocol and port; any other protocol gives "App8080".
        /// </summary>
        private string Name(int port, NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            string prot;
            switch (protocol)
            {
                case NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
                    prot = " TCP";
                    break;
                case NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
                    prot = " UDP";
                    break;
                default:
                    prot = "";
                    break;
            }
            return group + prot + port.ToString();
        }

        /// <summary>
        /// Runs the same lookup as the add path but neither creates the rule nor returns the
        /// result.
        /// </summary>
        private void VerifyFWRule(int port, NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            string name = this.Name(port, protocol);
            try
            {
                FindFWRule(name);
            }
            catch (FileNotFoundException)
            {

            }
        }
        
        internal void VerifyFWRule(string name, string appName)
        {
            string fwRuleName = this.Name(name);
            try
            {
                this.FindFWRule(fwRuleName);
            }
            catch (FileNotFoundException) { }
        }

        internal void VerifyTCPFWRule(int port)
        {
            VerifyFWRule(port, NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
        }
        internal void VerifyUDPFWRule(int port)
        {
            VerifyFWRule(port, NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
        }
    }
}
