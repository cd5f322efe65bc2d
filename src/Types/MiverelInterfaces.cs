/*
 * One synchronization interface of a node: its type and IP.
 */
namespace Miverel.PowershellClient.Types
{
    public class MiverelInterfaces
    {
        public SyncInterfaceType Type { get; set; }
        public string Ip { get; set; }
    }
}
