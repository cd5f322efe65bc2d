using System.Collections.Generic;
using Miverel.PowershellClient.Types;

namespace Miverel.PowershellClient.Interfaces
{
    /// <summary>
    /// Mirrors IMiverelClientOperations member for member except RemoveDeviceFolders, so a change
    /// to a shared signature must be made in both interfaces.
    /// </summary>
    public interface IMiverelPowershellClient
    {
        /// <summary>
        /// The explicit public modifier is allowed on interface members since C# 8 and does not
        /// change the contract.
        /// </summary>
        public string GetTargets(
            HostId hostId,
            AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes);

        /// <summary>
        /// Same shape as the operations method, taking several nodes and returning one combined
        /// result.
        /// </summary>
        MiverelStorageInfo GetStorageInfo(
            HostId hostId,
            AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes);

        /// <summary>
        /// Return information about storage node licence
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        public MiverelStorageNodeLicense GetStorageNodeLicenceInfo(HostId hostId,
            AuthenticationSettings authSettings,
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
        public string ExtendSizeDisk(HostId hostId, AuthenticationSettings authSettings,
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
        public string ShrinkSizeDisk(HostId hostId, AuthenticationSettings authSettings,
            decimal newDiskSize, MiverelDeviceIdentity deviceIdentity,
            MiverelStorageNode storageNode);

        /// <summary>
        /// The default for completely is taken from the type the caller compiles against; keep it
        /// equal to the default in IMiverelClientOperations, or the same call behaves differently
        /// through each interface.
        /// </summary>
        public bool RemoveStorage(
            HostId hostId,
            AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes,
            string targetAlias,
            bool completely = false);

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
        public MiverelDeviceInfo AddDiskDevice(
            HostId hostId,
            AuthenticationSettings authSettings,
            string diskName,
            string path,
            decimal diskSizeBytes,
            IEnumerable<MiverelStorageNodeParam> targetStorageNodes,
            string cacheMode,
            decimal cahceSize);

        /// <summary>
        /// Get free space of Miverel nodes
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNodes"></param>
        /// <returns></returns>
        public string GetMiverelNodesFreeSpace(HostId hostId,
            AuthenticationSettings authSettings,
            IEnumerable<MiverelStorageNode> storageNodes);

        /// <summary>
        /// Get free space of the Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        public string GetMiverelNodeFreeSpace(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Retrieve IP addresses of Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        public string GetMiverelNodeInterfaces(HostId hostId, AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Retrieve IP addresses and aliasies of Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <returns></returns>
        public string GetStorageNodeIpAliases(HostId hostId, AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Sets license for Miverel node
        /// </summary>
        /// <param name="hostId"></param>
        /// <param name="authSettings"></param>
        /// <param name="storageNode"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool SetLicense(HostId hostId,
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
        public bool RemoveLicense(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode);

        /// <summary>
        /// Gets license file information
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public LicenseFileInfo GetLicenseFileInfo(string filePath);

        /// <summary>
        /// The last parameter is named path here but storagePoolPath in IMiverelClientOperations,
        /// so callers using named arguments must use the name of the interface they call through.
        /// </summary>
        public string SetStoragePoolPath(HostId hostId,
            AuthenticationSettings authSettings,
            MiverelStorageNode storageNode,
            string path);
    }
}
