/*
 * Per-device connection settings held in public fields: iSCSI and heartbeat interface lists plus
 * the target IQN.
 */
using System.Collections.Generic;

namespace Miverel.PowershellClient.Types
{
    public class MiverelDeviceConnectionConfig
    {
        public ICollection<string> IscsiInterface;
        public ICollection<string> HeartbeatInterface;
        public string TargetIQN;
    }
}
