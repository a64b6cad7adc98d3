// Stand-in for the Windows firewall COM interop library (NetFwTypeLib, from hnetcfg.dll). It holds
// only the types and members the library calls; there is no COM here, so nothing implements them.
namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        int Protocol { get; set; }
        string LocalPorts { get; set; }
        string InterfaceTypes { get; set; }
        bool Enabled { get; set; }
        int Profiles { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    public interface INetFwRules
    {
        void Add(INetFwRule rule);
        INetFwRule Item(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}
