// Interop declarations of Windows' firewall COM library (FirewallAPI.dll), the members UtilsFirewall uses.
// The SDK-style build cannot generate them from the type library (COMReference), so they are declared here.
using System.Collections;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// The numeric values are passed to the firewall COM API as they are, so they must match its
    /// NET_FW_ACTION values: 0 blocks and 1 allows.
    /// </summary>
    public enum NET_FW_ACTION_ { NET_FW_ACTION_BLOCK = 0, NET_FW_ACTION_ALLOW = 1, NET_FW_ACTION_MAX = 2 }

    /// <summary>
    /// Inbound is 1 and outbound is 2, as in the firewall API; there is no zero member.
    /// </summary>
    public enum NET_FW_RULE_DIRECTION_ { NET_FW_RULE_DIR_IN = 1, NET_FW_RULE_DIR_OUT = 2, NET_FW_RULE_DIR_MAX = 3 }

    /// <summary>
    /// TCP and UDP use their IP protocol numbers (6 and 17), and 256 means any protocol, so a
    /// rule's int Protocol can be compared with these after a cast.
    /// </summary>
    public enum NET_FW_IP_PROTOCOL_ { NET_FW_IP_PROTOCOL_TCP = 6, NET_FW_IP_PROTOCOL_UDP = 17, NET_FW_IP_PROTOCOL_ANY = 256 }

    /// <summary>
    /// With ComImport the Guid must be the interface's IID, and early-bound calls go through the
    /// vtable in declaration order. The getter and setter pairs must therefore stay in the type
    /// library's order; reordering or dropping one shifts every later slot.
    /// </summary>
    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        string serviceName { get; set; }
        /// <summary>
        /// This is an int rather than NET_FW_IP_PROTOCOL_, so callers cast, for example
        /// (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP for 6.
        /// </summary>
        int Protocol { get; set; }
        string LocalPorts { get; set; }
        string RemotePorts { get; set; }
        string LocalAddresses { get; set; }
        string RemoteAddresses { get; set; }
        string IcmpTypesAndCodes { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        object Interfaces { get; set; }
        string InterfaceTypes { get; set; }
        bool Enabled { get; set; }
        string Grouping { get; set; }
        /// <summary>
        /// A bit mask of firewall profiles, not a single profile value.
        /// </summary>
        int Profiles { get; set; }
        bool EdgeTraversal { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRules : IEnumerable
    {
        int Count { get; }
        void Add(INetFwRule rule);
        void Remove(string name);
        INetFwRule Item(string name);
    }

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}
