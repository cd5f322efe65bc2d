/*
 * Maps raw storage API objects, an image device, a highly available device and a target, into the
 * client's device and target types, tagging each with the owning storage node's id. A caller first
 * converts a node's devices with GetMiverelDevice and then passes that list to GetMiverelTarget,
 * which links the target to one of those already converted devices. Neither method keeps any
 * state.
 */
using StarStack.Utils;
using Miverel.PowershellClient.Types;
using static swx.swapi;

namespace Miverel.PowershellClient.Helpers
{
    public static class MiverelConvertHelper
    {
        #region "Methods"

        /// <summary>
        /// Returns null for any device that is neither an ImgDevice nor an HaDevice, so callers
        /// must handle a null result.
        /// </summary>
        public static MiverelDevice GetMiverelDevice(Device swxDevice, MiverelStorageNode node)
        {
            MiverelDevice result = null;
            var img = swxDevice as ImgDevice;
            if (img != null)
            {
                // A plain image device has no partners, so its replication factor is fixed at 1,
                // its sync status is always reported as synchronized, and its estimated time is
                // "0".
                result = new MiverelDevice
                {
                    CacheMode = img.cacheMode.ToString(),
                    CacheSize = img.cacheSize,
                    DeviceId = img.id,
                    DeviceType = img.type.ToString(),
                    FilePath = img.file,
                    ReplicationFactor = 1,
                    Name = img.name,
                    DeviceLUN = img.scsiLun.ToString(),
                    EstimatedTime = "0",
                    SectorSize = (int) img.logicalSector,
                    Size = ValueConvertor.ConvertFrom32BitTo64(img.sizeHigh, img.sizeLow),
                    State = (int) img.state,
                    OwnerStorageId = node.Id,
                    SerialId = img.serialId,
                    WaitAutosynch = 0,
                    SyncStatus = (int)TaskStatusEnum.Synchronized
                };
            }
            else
            {
                // For an HA device, FilePath comes from the header field rather than a file field.
                var ha = swxDevice as HaDevice;
                if (ha != null)
                {
                    result = new MiverelDevice
                    {
                        DeviceLUN = ha.scsiLun.ToString(),
                        SerialId = ha.serialId,
                        CacheSize = ha.cacheSize,
                        SectorSize = (int)ha.logicalSector,
                        DeviceType = ha.type.ToString(),
                        CacheMode = ha.cacheMode.ToString(),
                        DeviceId = ha.id,
                        FilePath = ha.header,
                        IsWaitingAutosync = ha.waitingAutosync,
                        Name = ha.name,
                        ReplicationFactor = (int) ha.partnersCount + 1,
                        OwnerStorageId = node.Id,
                        Size = ValueConvertor.ConvertFrom32BitTo64(ha.sizeHigh, ha.sizeLow),
                        State = (int) ha.state,
                        SyncPercent = (int) ha.syncPercent,
                        SyncStatus = (int) ha.syncStatus,
                        SyncTrafficShare = (int) ha.syncTrafficShare,
                        WaitAutosynch = (int) ha.autosyncPriority,
                        EstimatedTime = ha.syncTimeEstim.ToString()
                    };
                    if (result.SyncStatus == (int)TaskStatusEnum.WaitingForSynchronization)
                    {
                        result.EstimatedTime = ha.syncTimeEstim.ToString();
                    }
                }
            }
            return result;
        }

        public static MiverelTarget GetMiverelTarget(Target target, IEnumerable<MiverelDevice> devices,
            MiverelStorageNode node, bool hasSessions)
        {
            // Keeps only devices owned by this node (owner id compared case-insensitively) and
            // picks the first whose name equals the target's first device entry exactly; if the
            // target lists no devices, or none match, Device is null.
            var device =
                devices.Where(i => i.OwnerStorageId.Equals(node.Id, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault(
                        s => s.Name.Equals(target.devices.FirstOrDefault()));
            return new MiverelTarget { Alias = target.alias, Id = target.id, Name = target.name, Device = device, NodeId = node.Id, HasSessions = hasSessions};
        } 
        #endregion
        

    }
}
