// ReSharper disable InconsistentNaming

namespace Miverel.PowershellClient.Types
{
    public enum SyncInterfaceType
    {
        SYNC = 0,
        HEARTBEAT = 1,
        ISCSI = 2,
        /// <summary>
        /// UNKNOWN is three, not zero, so an unset value reads as SYNC.
        /// </summary>
        UNKNOWN = 3,
    }
}
