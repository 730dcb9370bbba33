/*
 * COM interop declarations for the Windows Firewall rule API. They cover the policy object's Rules
 * collection, a single rule's properties, and adding, removing and looking up rules by name.
 * TypeIdentifier with the interface Guid lets these local interfaces stand for the COM types, so
 * only the members declared here can be called. Each DispId must keep matching the COM interface's
 * dispatch ID.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Declares only the Rules property of the firewall policy.
    /// </summary>
    [CompilerGenerated]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [TypeIdentifier]
    [ComImport]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// Returns the live rule collection; changes made through it act on the firewall.
        /// </summary>
        [DispId(7)]
        INetFwRules Rules
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Each property is a get/set pair. Strings travel as BSTRs, and numbers and enums are passed
    /// as plain values.
    /// </summary>
    [CompilerGenerated]
    [TypeIdentifier]
    [ComImport]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    public interface INetFwRule
    {
        /// <summary>
        /// The rule name is the key used by INetFwRules.Remove and Item.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        [DispId(3)]
        string ApplicationName
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// Protocol is the IP protocol number, for example 6 for TCP and 17 for UDP.
        /// </summary>
        [DispId(5)]
        int Protocol
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        /// <summary>
        /// Ports are held as text, so port 514 is set as "514" rather than an int.
        /// </summary>
        [DispId(6)]
        string LocalPorts
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// Typed with the NET_FW_RULE_DIRECTION_ enum rather than an int.
        /// </summary>
        [DispId(11)]
        NET_FW_RULE_DIRECTION_ Direction
        {
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        /// <summary>
        /// The flag marshals as a bool in both directions.
        /// </summary>
        [DispId(14)]
        bool Enabled
        {
            [DispId(14)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(14)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        /// <summary>
        /// Grouping is a free-text BSTR label.
        /// </summary>
        [DispId(15)]
        string Grouping
        {
            [DispId(15)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(15)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// Profiles is an int, not an enum.
        /// </summary>
        [DispId(16)]
        int Profiles
        {
            [DispId(16)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(16)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        /// <summary>
        /// Typed with the NET_FW_ACTION_ enum.
        /// </summary>
        [DispId(18)]
        NET_FW_ACTION_ Action
        {
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Deriving from IEnumerable lets foreach walk the existing rules.
    /// </summary>
    [CompilerGenerated]
    [TypeIdentifier]
    [ComImport]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    public interface INetFwRules : IEnumerable
    {
        /// <summary>
        /// The rule object passed in is marshalled as a COM interface pointer.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In][MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        /// <summary>
        /// Removes a rule by its Name string.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In][MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// Looks up a single rule by its Name string.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetFwRule Item([In][MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
