/*
 * Declares just enough of the firewall COM types for managed code to reach the local policy's
 * current profile and to add or remove open ports and authorized applications. Each call goes
 * through the native slot given by the member's position, so these declarations hold no logic but
 * their order.
 */
using System.Runtime.InteropServices;

// The Windows Firewall COM interfaces of hnetcfg.dll (NetFwTypeLib) that WindowsFirewall calls, in their vtable
// order; _VtblGap members stand for the slots of members nobody calls.
namespace CalneVio.HttpServerSetup.Interop
{
    /// <summary>
    /// These numbers are the values the firewall library expects, so they must not be renumbered.
    /// </summary>
    public enum NET_FW_IP_PROTOCOL_ { NET_FW_IP_PROTOCOL_TCP = 6, NET_FW_IP_PROTOCOL_UDP = 17, NET_FW_IP_PROTOCOL_ANY = 256 }

    public enum NET_FW_SCOPE_ { NET_FW_SCOPE_ALL, NET_FW_SCOPE_LOCAL_SUBNET, NET_FW_SCOPE_CUSTOM }

    public enum NET_FW_IP_VERSION_ { NET_FW_IP_VERSION_V4, NET_FW_IP_VERSION_V6, NET_FW_IP_VERSION_ANY }

    /// <summary>
    /// As a dual interface, its declared members come after the IDispatch slots, so LocalPolicy
    /// takes the first slot after them.
    /// </summary>
    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwProfile
    {
        /// <summary>
        /// The number after the second underscore is how many slots the gap skips; changing it
        /// moves every later member onto the wrong native method.
        /// </summary>
        void _VtblGap1_11();
        INetFwOpenPorts GloballyOpenPorts { get; }
        void _VtblGap2_1();
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    [ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwAuthorizedApplication
    {
        /// <summary>
        /// A read-write property takes two slots, getter then setter, so dropping a setter would
        /// also shift every member after it.
        /// </summary>
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
    }

    [ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwAuthorizedApplications
    {
        void _VtblGap1_1();
        void Add(INetFwAuthorizedApplication app);
        void Remove(string imageFileName);
    }

    [ComImport, Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwOpenPort
    {
        string Name { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        int Port { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        void _VtblGap1_2();
        bool Enabled { get; set; }
    }

    [ComImport, Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwOpenPorts
    {
        void _VtblGap1_1();
        void Add(INetFwOpenPort port);
        void Remove(int portNumber, NET_FW_IP_PROTOCOL_ ipProtocol);
    }
}
