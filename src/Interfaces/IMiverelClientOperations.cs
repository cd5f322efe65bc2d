using System.Collections.Generic;
using Miverel.PowershellClient.Types;


namespace Miverel.PowershellClient.Interfaces
{
    /// <summary>
    /// Operations against storage nodes reached through a host; every remote call takes the host
    /// and the credentials to use, and only GetLicenseFileInfo works from a file path alone.
    /// </summary>
    public interface IMiverelClientOperations
    {
        /// <summary>
        /// The result is returned as a raw string, so callers must parse it themselves.
        /// </summary>
        string GetTargets(HostId hostId, AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes);
        /// <summary>
        /// Takes a collection of nodes, so one call can cover several nodes; an empty collection
        /// gives no node to query.
        /// </summary>
        MiverelStorageInfo GetStorageInfo(HostId hostId, AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes);

        /// <summary>
        /// Return information about storage node licence
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        MiverelStorageNodeLicense GetStorageNodeLicenceInfo(HostId hostId, AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Extends the size of the disk
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="newDiskSize">new size of the disk</param>
        /// <param name="deviceIdentity">disk identity</param>
        /// <param name="storageNode"></param>
        /// <returns>Command execution message</returns>
        string ExtendSizeDisk(HostId hostId, AuthenticationSettings authSettings,
            decimal newDiskSize, MiverelDeviceIdentity deviceIdentity,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Shrinks the size of the disk
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="newDiskSize">new size of the disk</param>
        /// <param name="deviceIdentity">disk identity</param>
        /// <param name="storageNode"></param>
        /// <returns>Command execution message</returns>
        string ShrinkSizeDisk(HostId hostId, AuthenticationSettings authSettings,
            decimal newDiskSize, MiverelDeviceIdentity deviceIdentity,
            MiverelStorageNode storageNode);

        /// <summary>
        /// With completely left false, callers get the narrower removal; passing true asks for the
        /// fuller one, and the result reports success as a bool rather than throwing.
        /// </summary>
        bool RemoveStorage(HostId hostId, AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes, string targetAlias, bool completely = false);

        /// <summary>
        /// Adds new disk device to Miverel nodes
        /// if targetStorageNodes is empty array
        /// </summary>
        /// <param name="hostId">Host ID</param>
        /// <param name="authSettings"></param>
        /// <param name="diskName"></param>
        /// <param name="path">Remote path where device will be created</param>
        /// <param name="diskSizeBytes"></param>
        /// <param name="targetStorageNodes"></param>
        /// <param name="cacheMode"></param>
        /// <param name="cahceSize">Size of cache</param>
        /// <returns>
        ///     Device's ID and image file name
        /// </returns>
        /// <exception cref="Exception">Exception</exception>
        MiverelDeviceInfo AddDiskDevice(HostId hostId,
            AuthenticationSettings authSettings,
            string diskName,
            string path,
            decimal diskSizeBytes,
            IEnumerable<MiverelStorageNodeParam> targetStorageNodes,
            string cacheMode, decimal cahceSize);

        /// <summary>
        /// Gets free space of Miverel nodes
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNodes"></param>
        /// <returns></returns>
        string GetMiverelNodesFreeSpace(HostId hostId,
            AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes);

        /// <summary>
        /// Gets free space of the Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        string GetMiverelNodeFreeSpace(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Retrieve IP addresses of Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        string GetMiverelNodeInterfaces(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Retrieve IP addresses and aliasies of Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        string GetStorageNodeIpAliases(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Removes device folders
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNodes"></param>
        /// <param name="targetAlias"></param>
        /// <returns></returns>
        bool RemoveDeviceFolders(HostId hostId,
            AuthenticationSettings authSettings,
            Dictionary<MiverelStorageNode, string> storageNodes, string targetAlias);

        /// <summary>
        /// Sets license for Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        bool SetLicense(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode,
            string filePath);
        
        /// <summary>
        /// Removes license from Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        bool RemoveLicense(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Gets license file information
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        LicenseFileInfo GetLicenseFileInfo(string filePath);

        /// <summary>
        /// Sets storage pool path
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <param name="storagePoolPath"></param>
        /// <returns></returns>
        string SetStoragePoolPath(HostId hostId, 
            AuthenticationSettings authSettings, 
            MiverelStorageNode storageNode, 
            string storagePoolPath);
    }
}
