/*
 * Pairs two sets of string keys: MiverelCommandNames, internal because it has no access modifier,
 * names the remote operations, and MiverelCommandParameters names their inputs. The parameter
 * values match the bracketed placeholders in the MiverelPowershellCommands scripts. For example,
 * MIVEREL_NODES_PARAMS, whose value is "MiverelNodesParams", corresponds to
 * [$MiverelNodesParams$], so renaming a value breaks that match.
 */
namespace Miverel.PowershellClient
{
    class MiverelCommandNames
    {
        public const string GET_TARGETS = "Get_Targets";
        public const string EXTEND_SIZE_DISK = "ExtendSize_Disk";
        public const string GET_STORAGE_INFO = "Get_Storage_Info";
        public const string GET_LICENSE_INFO = "Get_License_Info";
        public const string SHRINK_SIZE_DISK = "ShrinkSize_Disk";

        public const string ADD_DEVICE_DISK = "AddDevice_Disk";

        public const string REMOVE_STORAGE_COMPLETELY = "Remove_Storage_Completely";
        public const string REMOVE_STORAGE = "Remove_Storage";
        /// <summary>
        /// Declared static rather than const, so it is read at run time, can be reassigned, and
        /// cannot serve as a switch case or attribute argument; the same holds for the other static
        /// strings here.
        /// </summary>
        public static string REMOVE_DEVICE_FOLDER = "Remove_Device_Folder";
        public const string GET_NODES_FREE_SPACE = "Get_Nodes_Free_Space";
        public const string GET_NODE_SPACE_INFO = "Get_Node_Free_Space";
        public const string GET_STORAGE_NODE_INTERFACES = "Get_Storage_Node_Interfaces";
        public const string GET_NODE_NETWORK_ADAPTERS = "Get_Node_NetworkAdapter";
        public const string GET_NODE_IP_ALIASES = "Get_Node_IpAliases";
    }
    public class MiverelCommandParameters
    {
        public const string DISK_NAME = "DiskName";

        public static string STORAGE_NAME = "StorageName";

        public static string TARGET_NAME = "TargetName";
        public const string DEVICE_SIZE = "DeviceSize";

        public const string DISK_MOUNT_POINT = "DiskMountPoint";
        public const string MIVEREL_NODES_PARAMS = "MiverelNodesParams";

        public const string DISK_SERIAL_ID = "DiskSerialId";
        public static string REMOTE_ROOT_FOLDER_PATH = "RemoteRootFolderPath";
        public const string VHD_PATH = "VHDPath";
        public static string REPLICATION_FACTOR = "ReplicationFactor";

        public const string CLUSTER_NODES_ADRESS = "ClusterNodesAddress";

        public const string CACHE_MODE = "CacheMode";
        public const string CACHE_SIZE = "CacheSize";
    }
}
