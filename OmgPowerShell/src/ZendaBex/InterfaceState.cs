/*
 * Builds interface state objects for an Omg instance by combining several remote commands.
 * GetInterfaces parses 'getchannels -e -d' into InterfaceState objects. GetInterfaceStates then
 * fills State and CallCount from 'getstates' and calls GetBChannels to attach each matched
 * interface's channel names. ChannelState.GetChannelStates runs that chain and adds per-channel
 * states read from BChannelState-* files in /tmp/, so channel states appear only for interfaces
 * whose Channels were filled. The interface parsers swallow their exceptions, which can leave
 * objects partly filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace ZendaBex
{
    public class InterfaceState
    {
        public class ChannelState
        {
            private string m_channel;
            private string m_state;

            public string Channel
            {
                get { return m_channel; }
                set { m_channel = value; }
            }
            public string State
            {
                get { return m_state; }
                set { m_state = value; }
            }

            public ChannelState(string channel, string state)
            {
                m_channel = channel;
                m_state = state;
            }
            public override string ToString()
            {
                return string.Format("{0}={1}", m_channel, m_state);
            }

            /// <summary>
            /// Returns null for a null omg. Otherwise it returns every interface from
            /// GetInterfaceStates, with ChannelStates appended for each entry in Channels.
            /// Interfaces without Channels keep ChannelStates null. This method has no try/catch,
            /// so exceptions from the Scp calls or the string handling reach the caller.
            /// </summary>
            internal static List<InterfaceState> GetChannelStates(Omg omg)
            {
                if (omg == null)
                {
                    return null;
                }

                List<InterfaceState> ifstates = InterfaceState.GetInterfaceStates(omg);

                // The /tmp/ listing is read once and then matched by exact file name for every
                // channel.
                List<string> tmpfiles = new List<string>(omg.ScpGetDirectoryContent("/tmp/"));

                foreach (InterfaceState ifs in ifstates)
                {
                    if (ifs != null)
                    {
                        if (ifs.Channels != null)
                        {
                            bool recounted = false;
                            foreach(string channel in ifs.Channels)
                            {
                                // replace / with -
                                string tmpfile = channel.Replace('/', '-');
                        
                                // Channel '3/S2M/5' becomes '3-S2M-5' and is looked up as file
                                // 'BChannelState-3-S2M-5'. A missing file reports the channel as
                                // 'stopped'.
                                if (!tmpfiles.Contains("BChannelState-" + tmpfile))
                                {
                                    // The display name drops the last '-' part and renames S2M to
                                    // PRI and S0 to BRI, so '3-S2M-5' shows as '3-PRI'. Channels
                                    // of one interface can therefore share a display name.
                                    ChannelState cs = new ChannelState(tmpfile.Substring(0, tmpfile.LastIndexOf('-')).Replace("S2M", "PRI").Replace("S0", "BRI"), "stopped");
                                    if (ifs.ChannelStates == null)
                                    {
                                        ifs.ChannelStates = new List<ChannelState>();
                                    }
                                    ifs.ChannelStates.Add(cs);
                                }
                                else
                                {
                                    // Empty or null content is treated like a missing file and
                                    // recorded as 'stopped'.
                                    string lines = omg.ScpReadTextFile("/tmp/", string.Format("BChannelState-{0}", tmpfile), false);
                                    if (!string.IsNullOrEmpty(lines))
                                    {
                                        // CallCount from getstates is reset at the first such file
                                        // and counted again from the channel files for this interface.
                                        if (!recounted)
                                        {
                                            ifs.CallCount = 0;
                                            recounted = true;
                                        }

                                        // Content is split into segments at ' --'. Each segment
                                        // yields at most one ChannelState, so one channel can add
                                        // several entries.
                                        foreach (string line in lines.Split(new string[] { " --"}, StringSplitOptions.RemoveEmptyEntries))
                                        {
                                            // Splitting on '=' and '"' with empty parts removed
                                            // turns 'error="CONNECTED"' into ['error',
                                            // 'CONNECTED']. Any other part count records the
                                            // channel as 'unknown'.
                                            string[] parts = line.Split(new char[]{'=', '"'}, StringSplitOptions.RemoveEmptyEntries);

                                            if (parts.Length == 2)
                                            {
                                                // Only the key 'error', in any case, is used; other
                                                // two-part segments add nothing.
                                                if (parts[0].ToLower().CompareTo("error") == 0)
                                                {
                                                    ChannelState cs = new ChannelState(tmpfile.Substring(0, tmpfile.LastIndexOf('-')).Replace("S2M", "PRI").Replace("S0", "BRI"), parts[1]);
                                                    if (ifs.ChannelStates == null)
                                                    {
                                                        ifs.ChannelStates = new List<ChannelState>();
                                                    }
                                                    ifs.ChannelStates.Add(cs);

                                                    // A state counts as a call unless it is 'stopped' or
                                                    // contains 'disconnect' or 'end_of_', ignoring case.
                                                    // 'CONNECTED' adds one; 'DISCONNECTED' does not.
                                                    if (parts[1].ToLower().CompareTo("stopped") != 0 && 
                                                        !parts[1].ToLower().Contains("disconnect") && 
                                                        !parts[1].ToLower().Contains("end_of_"))
                                                    {
                                                        ifs.CallCount++;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                ChannelState cs = new ChannelState(tmpfile.Substring(0, tmpfile.LastIndexOf('-')).Replace("S2M", "PRI").Replace("S0", "BRI"), "unknown");
                                                if (ifs.ChannelStates == null)
                                                {
                                                    ifs.ChannelStates = new List<ChannelState>();
                                                }
                                                ifs.ChannelStates.Add(cs);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ChannelState cs = new ChannelState(tmpfile.Substring(0, tmpfile.LastIndexOf('-')).Replace("S2M", "PRI").Replace("S0", "BRI"), "stopped");
                                        if (ifs.ChannelStates == null)
                                        {
                                            ifs.ChannelStates = new List<ChannelState>();
                                        }
                                        ifs.ChannelStates.Add(cs);
                                    }
                                }
                            }
                        }
                    }
                }

                return ifstates;
            }
        }

        string m_iface;
        /// <summary>
        /// Ilid and IlidType come from the first and third '/' fields of a getchannels line. Ilid
        /// is the key that joins getstates lines and the per-interface channel query.
        /// </summary>
        string m_ilid;
        string m_ilidtype;
        string m_state;
        List<ChannelState> m_channelstates;
        List<string> m_channels;
        /// <summary>
        /// Starts at 0. It is set from getstates and recounted by GetChannelStates when channel
        /// files are read.
        /// </summary>
        int m_callcount;
        /// <summary>
        /// RawChannel and RawState keep the unparsed source lines, so entries that failed to parse
        /// still carry their input.
        /// </summary>
        string m_rawchannel;
        string m_rawstate;

        internal string Ilid
        {
            get { return m_ilid; }
            set { m_ilid = value; }
        }
        internal string IlidType
        {
            get { return m_ilidtype; }
            set { m_ilidtype = value; }
        }
        public string Interface
        {
            get { return m_iface; }
            set { m_iface = value; }
        }
        public string State
        {
            get { return m_state; }
            set { m_state = value; }
        }
        internal string RawChannel
        {
            get { return m_rawchannel; }
            set { m_rawchannel = value; }
        }
        internal string RawState
        {
            get { return m_rawstate; }
            set { m_rawstate = value; }
        }
        public List<ChannelState> ChannelStates
        {
            get { return m_channelstates; }
            set { m_channelstates = value; }
        }
        public List<string> Channels
        {
            get { return m_channels; }
            set { m_channels = value; }
        }
        public int CallCount
        {
            get { return m_callcount; }
            set { m_callcount = value; }
        }

        public InterfaceState(string iface, string state)
        {
            m_iface = iface;
            m_state = state;
            m_channels = null;
            m_channelstates = null;
        }

        /// <summary>
        /// Used by the parsers with object initializers; it leaves every reference field null and
        /// CallCount at 0.
        /// </summary>
        public InterfaceState() {}

        public override string ToString()
        {
            return string.Format("{0}={1}", m_iface, m_state);
        }
        
        /// <summary>
        /// Returns null for a null omg. Otherwise it returns one InterfaceState per getchannels
        /// output line, apart from the last line, which is removed first.
        /// </summary>
        internal static List<InterfaceState> GetInterfaces(Omg omg)
        {
            if (omg == null)
            {
                return null;
            }

            List<InterfaceState> ret = new List<InterfaceState>();

            List<string> channels = omg.DoCmd("getchannels -e -d");
            try
            {
                if (channels.Count > 0)
                {
                    // The final output line is dropped unconditionally, so a one-line result
                    // yields an empty list.
                    channels.RemoveAt(channels.Count - 1);
                    foreach (string channel in channels)
                    {
                        string[] parts = channel.Split(new char[] { '/' });
                        // Only lines with exactly four '/' fields are parsed: '3/x/S2M/y' gives
                        // Ilid '3', IlidType 'S2M' and Interface '3-PRI'. S0 becomes BRI, and any
                        // other type is kept as it is. Other lines keep only RawChannel, so their
                        // null Ilid never matches a getstates line.
                        if (parts.Length == 4)
                        {
                            string ilid = parts[0];
                            string ilidtype = parts[2];
                            ret.Add(new InterfaceState()
                            {
                                Ilid = ilid,
                                IlidType = ilidtype,
                                Interface = string.Format("{0}-{1}",
                                        ilid,
                                        ilidtype == "S2M" ? "PRI" : (ilidtype == "S0" ? "BRI" : ilidtype)),
                                RawChannel = channel
                            });
                        }
                        else
                        {
                            ret.Add(new InterfaceState()
                            {
                                RawChannel = channel
                            });
                        }
                    }
                }
            }
            catch { }
            // Any exception, including a null command result, is swallowed, and the interfaces
            // parsed so far are returned.
            return ret;
        }

        /// <summary>
        /// Starts from GetInterfaces and applies getstates only if interfaces were found. getstates
        /// goes through DoCmdZmq, while the channel queries use DoCmd.
        /// </summary>
        internal static List<InterfaceState> GetInterfaceStates(Omg omg)
        {
            if (omg == null)
            {
                return null;
            }

            List<InterfaceState> ret = GetInterfaces(omg);

            if (ret.Count > 0)
            {
                List<string> states = omg.DoCmdZmq("getstates");
                try
                {
                    if (states.Count > 0)
                    {
                        foreach (string state in states)
                        {
                            string[] parts = state.Split(new char[] { ',' });
                            // Each state line needs exactly four comma fields, and each value is
                            // what follows the first ':' (a field without ':' is taken whole).
                            // 'a:3,b:ON,c:OFF,d:2' gives ilid '3', L1 'ON', L2 'OFF' and count
                            // '2'.
                            if (parts.Length == 4)
                            {
                                string ilid = parts[0].Substring(parts[0].IndexOf(':') + 1);
                                string l1state = parts[1].Substring(parts[1].IndexOf(':') + 1);
                                string l2state = parts[2].Substring(parts[2].IndexOf(':') + 1);
                                string callCount = parts[3].Substring(parts[3].IndexOf(':') + 1);

                                foreach (InterfaceState ifs in ret)
                                {
                                    // Only the first interface with that Ilid is updated, because
                                    // of the break below. State lines matching no interface are
                                    // ignored, and interfaces that no line matches keep a null
                                    // State.
                                    if (ifs.Ilid == ilid)
                                    {
                                        // Any value other than exactly 'OFF' counts as up, so
                                        // ON/OFF gives 'L1UPL2DN'. When both are OFF, the state is
                                        // replaced by 'disabled'.
                                        ifs.State = string.Format("L1{0}L2{1}", l1state != "OFF" ? "UP" : "DN", l2state != "OFF" ? "UP" : "DN");
                                        if (l1state == "OFF" && l2state == "OFF")
                                        {
                                            ifs.State = "disabled";
                                        }
                                        int calls = 0;
                                        // A non-numeric count leaves CallCount at its previous
                                        // value, which is 0 for a fresh object.
                                        if (int.TryParse(callCount, out calls))
                                        {
                                            ifs.CallCount = calls;
                                        }
                                        ifs.RawState = state;

                                        // assign the additional B channel data
                                        GetBChannels(omg, ifs);
                                        
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // An exception while walking the states stops processing silently; interfaces updated
            // before it keep their values.
            return ret;
        }

        /// <summary>
        /// Runs 'getchannels -e -b -c &lt;Ilid&gt;' and stores the output, minus its last line, in
        /// ifs.Channels. Empty output leaves Channels untouched, so the return value can be null.
        /// Returns null if omg or ifs is null.
        /// </summary>
        internal static List<string> GetBChannels(Omg omg, InterfaceState ifs)
        {
            if (omg == null || ifs == null)
            {
                return null;
            }

            List<string> channels = omg.DoCmd(string.Format("getchannels -e -b -c {0}", ifs.Ilid));
            try
            {
                if (channels.Count > 0)
                {
                    // As in GetInterfaces, the final line is discarded before the rest become the
                    // channel names that GetChannelStates walks.
                    channels.RemoveAt(channels.Count - 1);
                    ifs.Channels = new List<string>(channels);
                }
            }
            catch { }

            return ifs.Channels;
        }
    }
}
