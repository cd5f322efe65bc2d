/*
 * Exposes storage-node operations: listing targets, reading licences, resizing and removing
 * devices, reading and filtering network interfaces, reading free space, setting the storage pool,
 * and creating simple or HA disks. Each operation opens its own `Server` connection through
 * `GetServer` inside a `using` block and disposes it before returning. No connection is kept
 * between calls; the only shared state is the logger. Most public methods time themselves with
 * `Environment.TickCount`, pass the result to `LogResults`, and on failure log through
 * `LogErrorMessage` before rethrowing. `GetMiverelTargets` merges devices and targets from several
 * nodes, and `AddDiskDevice` picks simple or HA creation from the node count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using swx;
using static swx.swapi;
using Miverel.PowershellClient.Helpers;
using Miverel.PowershellClient.Interfaces;
using Miverel.PowershellClient.Types;
using StarStack.Utils;
using StarStack.Utils.Serialization;

namespace Miverel.PowershellClient.Clients
{
    /// <summary>
    /// Implements the client operations against storage nodes through the `swx` API. Callers pass
    /// node addresses and credentials on every call, so an instance can serve any number of nodes.
    /// </summary>
    public class SWXClient : IMiverelClientOperations
    {
        /// <summary>
        /// Set once in the constructor and used by every method for timing, trace and error output.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Interface addresses containing this link-local prefix are dropped by
        /// `GetStorageNodeIpAliases`, along with loopback.
        /// </summary>
        private const string IP_ZERO_CONFIG = "169.254.";
        private const string IP_LOCALHOST = "127.0.0.1";
        /// <summary>
        /// One mebibyte, 1024 × 1024. For example, a licence limit of 2048 MB becomes 2048 ×
        /// 1048576 = 2147483648 bytes.
        /// </summary>
        private const long BytesInMb = 1048576;

        public SWXClient(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Get targets for all miverel nodes
        /// </summary>
        public string GetTargets(HostId hostId, AuthenticationSettings authSettings, IEnumerable<MiverelStorageNode> storageNodes)
        {
            try
            {
                _logger.Debug("Get targets...");
                var start = Environment.TickCount;
                // Connects to every node in turn; nodes that time out are skipped inside
                // `GetMiverelTargets`, so the list may cover only some of the nodes.
                var targets = GetMiverelTargets(storageNodes);
                // Returns the target list as JSON text rather than objects; `LogResults` then
                // traces that string unchanged.
                string result = targets.ToJsonNew();

                LogResults(result, start, "GetTargets");
                return result;
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "GetTargets");
                throw;
            }
        }

        /// <summary>
        /// Get storage info from all miverel nodes
        /// </summary>
        public MiverelStorageInfo GetStorageInfo(HostId hostId, AuthenticationSettings authSettings, IEnumerable<MiverelStorageNode> storageNodes)
        {
            try
            {
                _logger.Debug("Get storage info ...");

                _logger.Debug("Environment.TickCount ...");
                var start = Environment.TickCount;
                _logger.Debug($"Environment.TickCount {start}");

                _logger.Debug("GetMiverelTargets running");
                var targets = GetMiverelTargets(storageNodes);
                _logger.Debug("GetMiverelTargets finished");

                // Only `Targets` is filled; no other storage information is gathered here.
                var miverelStorage = new MiverelStorageInfo() { Targets = targets };
                LogResults(miverelStorage, start, "GetStorageInfo");

                _logger.Debug("Get storage info finished");
                return miverelStorage;
            }
            catch (Exception ex)
            {
                // The message is logged here and again with more detail by `LogErrorMessage`, so
                // one failure produces two error entries.
                _logger.Error("GetStorageInfo : " + ex.Message);
                LogErrorMessage(ex, "GetStorageInfo");
                throw;
            }
        }

        /// <summary>
        /// Get license info for the storage node (ip, port)
        /// </summary>
        public MiverelStorageNodeLicense GetStorageNodeLicenceInfo(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode)
        {
            try
            {
                _logger.Debug("Get storage node license info...");
                int start = Environment.TickCount;

                MiverelStorageNodeLicense miverelLicence = null;
                // The connection is closed when the using block ends, before timing is logged, so
                // the logged time includes the disconnect.
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    // Every licence field is read through `?.` with a fallback. With no licence
                    // installed, `LicenceNotInstalled` is true, counts and capacity are 0, the
                    // type is the enum value 0, and text fields are null. Capacity is cast to
                    // `long?` before it is multiplied by `BytesInMb`, so the product is computed
                    // in 64 bits.
                    miverelLicence = new MiverelStorageNodeLicense
                    {
                        LicenceNotInstalled = server.License == null,
                        LicenseFree = server.License?.free ?? false,
                        ActiveLicenseCount = server.License?.activeCount ?? 0,
                        LicenseID = server.License?.id.ToString(),
                        LicenseType = (LicenseTypeEnum)(server.License?.type ?? 0),
                        LicensedPlugins = (server.License?.plugins).IEnumerableToString(" "),
                        MachineID = server.License?.machineId,
                        MaxStorageCapacityBytes = ((long?)server.License?.maxStorageMB ?? 0) * BytesInMb,
                        ProductName = $"v{server.VersionInfo.version} (Build {server.VersionInfo.build})",
                        Organization = server.License?.org,
                        ServersPerLicense = server.License?.servers ?? 0,
                        UnlimitedPlugins = (server.License?.pluginsUnlim).IEnumerableToString(" "),
                        UserName = server.License?.org,
                        ExpirationDate = ConvertExpirationDate(server.License?.expDate)
                    };
                }
                // The licence object is not a string, so `LogResults` serializes it to JSON for
                // the trace log.
                LogResults(miverelLicence, start, "GetStorageNodeLicenceInfo");

                return miverelLicence;
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "GetStorageNodeLicenceInfo");
                throw;
            }
        }

        public string ExtendSizeDisk(HostId hostId, AuthenticationSettings authSettings, decimal newDiskSize, MiverelDeviceIdentity deviceIdentity, MiverelStorageNode storageNode)
        {
            try
            {
                _logger.Debug($"Extend size ({newDiskSize}) of the device (serial id: {deviceIdentity.DeviceSerial})...");

                int start = Environment.TickCount;

                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    // The decimal size is converted to ulong with no unit conversion, dropping any
                    // fraction (for example, 1073741824.7 becomes 1073741824). A negative or
                    // out-of-range value throws `OverflowException`, which the catch below logs
                    // and rethrows. The device is addressed by name; the serial appears only in
                    // the log.
                    server.ResizeDevice(deviceIdentity.DeviceName, (ulong)newDiskSize);
                    
                    LogResults("success", start, "ExtendSizeDisk");
                    // Success is reported as the literal text "success"; every failure surfaces as
                    // an exception.
                    return "success";
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "ExtendSizeDisk");
                throw;
            }
        }

        public string ShrinkSizeDisk(HostId hostId, AuthenticationSettings authSettings, decimal newDiskSize, MiverelDeviceIdentity deviceIdentity, MiverelStorageNode storageNode)
        {
            try
            {
                _logger.Debug($"Shrink size ({newDiskSize}) of the device (serial id: {deviceIdentity.DeviceSerial})...");

                int start = Environment.TickCount;

                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    // Shrinking uses the same `ResizeDevice` call as extending, with the same
                    // truncating ulong conversion; the new size alone decides the direction.
                    server.ResizeDevice(deviceIdentity.DeviceName, (ulong)newDiskSize);

                    LogResults("success", start, "ShrinkSizeDisk");
                    return "success";
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "ShrinkSizeDisk");
                throw;
            }
        }

        public bool RemoveStorage(HostId hostId, AuthenticationSettings authSettings, IEnumerable<MiverelStorageNode> storageNodes, string targetAlias, bool completely)
        {
            int start = Environment.TickCount;

            try
            {
                _logger.Debug($"Remove target {targetAlias} (complately: {completely})...");

                // Targets are collected from every node, including device-only entries that
                // `GetMiverelTargets` adds, so an alias of the form "Device: serial" can also be
                // matched here.
                var targets = GetMiverelTargets(storageNodes);
                // Alias matching uses case-sensitive `string.Equals`. When nothing matches, the
                // method returns false without contacting any node again.
                if (!targets.Any(s => s.Alias.Equals(targetAlias)))
                {
                    _logger.Info($"{nameof(SWXClient)}::{nameof(RemoveStorage)} method failed. Target with name '{targetAlias}' not found");
                    return false;
                }

                // Several targets on different nodes can share one alias. Each is handled in list
                // order, so an early return inside the loop can leave earlier matches already
                // removed.
                foreach (var target in targets)
                {
                    if (target.Alias.Equals(targetAlias))
                    {
                        var device = target.Device;
                        // The target's owning node is found by `Id` among the nodes passed in. A
                        // missing node stops the loop with false, even if earlier matches were
                        // already removed.
                        var node = storageNodes.FirstOrDefault(s => s.Id.Equals(target.NodeId));
                        if (node == null)
                            return false;

                        using (var server = GetServer(node.Ip, node.Port, node.Login, node.Password))
                        {
                            // A failure to remove the target is logged and ignored, so removal of
                            // the underlying device is still attempted.
                            try
                            {
                                // remove targets
                                _logger.Info($"{nameof(SWXClient)}::{nameof(RemoveStorage)}: Target with name '{target.Name}' removing ...");
                                server.RemoveTarget(target.Name, true);
                            }
                            catch (Exception ex)
                            {
                                LogErrorMessage(ex, "RemoveStorage RemoveTarget");
                            }

                            _logger.Info($"{nameof(SWXClient)}::{nameof(RemoveStorage)}: Device with name '{device.Name}' removing ...");
                            // Unlike target removal, a device removal failure is not caught
                            // locally; it reaches the outer catch and is rethrown. `completely` is
                            // passed to the server unchanged.
                            server.RemoveDevice(device.Name, completely, true);
                        }
                    }
                }

                // True is returned only after every matching alias has been processed without an
                // uncaught error.
                LogResults("success", start, "RemoveStorage");
                return true;
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "RemoveStorage");
                throw;
            }
        }

        /// <summary>
        /// Return all active network interfaces from miverel storage
        /// </summary>
        public string GetMiverelNodeInterfaces(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode)
        {
            int start = Environment.TickCount;
            _logger.Debug($"Get active interfaces of the storage node... [Ip = '{storageNode.Ip}', Port = '{storageNode.Port}'']");

            try
            {
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    // Serializes the server's whole interface list to JSON, without the filtering
                    // that `GetStorageNodeIpAliases` applies.
                    var result = server.NetInterfaces.ToJsonNew();
                    LogResults(result, start, "GetMiverelNodeInterfaces");

                    return result;
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "GetMiverelNodeInterfaces");
                throw;
            }
        }

        /// <summary>
        /// Create disk miverel
        /// </summary>
        public MiverelDeviceInfo AddDiskDevice(HostId hostId, AuthenticationSettings authSettings, string diskName, string path, decimal diskSizeBytes, IEnumerable<MiverelStorageNodeParam> targetStorageNodes, string cacheMode, decimal cacheSizeMb)
        {
            // The cache size arrives in megabytes and is converted here. For example, 128 MB
            // becomes 128 × 1048576 = 134217728 bytes before it reaches the disk creators.
            var cacheSizeBytes = cacheSizeMb * BytesInMb;
            _logger.Debug($"Add device disk {diskName}...");

            // `Count()` enumerates the sequence; `First` and `OrderBy` below enumerate it again.
            var nodesCount = targetStorageNodes.Count();
            // A single node gets a plain image-file device with one target, created over a
            // connection to that node.
            if (nodesCount == 1)
            {
                var storageNode = targetStorageNodes.First();
                return ExecuteMiverelCommand(storageNode, (server) => CreateSimpleDisk(server, diskName, path, diskSizeBytes, storageNode, cacheMode, cacheSizeBytes));
            }
            else if (nodesCount == 2 || nodesCount == 3)
            {
                // The node with the lowest `Priority` becomes the main node, where the HA device
                // is created. `OrderBy` is stable, so nodes with equal priority keep their input
                // order.
                var nodesByPriority = OrderNodesByPriority(targetStorageNodes);
                var mainNode = nodesByPriority.First();
                // The remaining one or two nodes become HA partners. The main node's connection
                // creates the device, and each partner is contacted later for its target name.
                var partnersNodes = nodesByPriority.Skip(1).ToArray();

                return ExecuteMiverelCommand(mainNode, (server) => CreateHaDisk(server, diskName, path, diskSizeBytes, mainNode, partnersNodes, cacheMode, cacheSizeBytes));
            }

            // Reached for zero nodes or for more than three.
            throw new NotSupportedException($"Unsupported number of storage nodes: {nodesCount}");
        }

        public string GetMiverelNodesFreeSpace(HostId hostId, AuthenticationSettings authSettings, IEnumerable<MiverelStorageNode> storageNodes)
        {
            _logger.Debug($"Get miverel nodes free space...");

            // Always throws after the debug entry; callers must query nodes one at a time through
            // `GetMiverelNodeFreeSpace`.
            throw new NotSupportedException("Getting free space of several nodes is not supported.");
        }

        public string GetMiverelNodeFreeSpace(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode)
        {
            _logger.Debug($"Get node free space...");
            try
            {
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    if (server != null)
                    {
                        try
                        {
                            // Free and total space are read for the pool path the server currently
                            // reports, which `SetStoragePoolPath` can change.
                            var diskSize = server.GetDiskSize(server.StoragePool);
                            var ramAvailableMB = server.SystemInfo.ramAvailMB;

                            var storageFreeSpace = new MiverelStoragePool()
                            {
                                Size = diskSize.total, // total
                                SizeRemaining = diskSize.free, // free space
                                StoragePoolPath = server.StoragePool
                            };

                            // Returns JSON with two properties: `SystemInfoRamMb`, the server's
                            // available RAM, and `StorageFreeSpace`, holding total size, remaining
                            // size and pool path.
                            return new { SystemInfoRamMb = ramAvailableMB, StorageFreeSpace = storageFreeSpace }.ToJsonNew();
                        }
                        catch (Exception ex)
                        {
                            _logger.Debug(ex.Message ?? "");
                            _logger.Warn("Devices not found");
                            throw;
                        }
                    }

                    throw new Exception("Connection to MiveRel server unknown error.");
                }
            }
            catch (TimeoutException ex)
            {
                // A `TimeoutException` here usually comes from `GetServer`, which turns connection
                // failures into timeouts; it is reported as a connection failure and rethrown.
                _logger.Debug(ex.Message);
                _logger.Error("Storage node '" + storageNode.Ip + "' connection failed. Message: " + ex.Message);

                throw;
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
                LogErrorMessage(ex, "GetMiverelNodesFreeSpace");
                throw;
            }
        }

        public string GetStorageNodeIpAliases(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode)
        {
            var start = Environment.TickCount;
            _logger.Debug($"Get storage node Ip aliases... [Ip = '{storageNode.Ip}', Port = '{storageNode.Port}']");

            try
            {
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    var networkIpAliases =
                        server.NetInterfaces
                            .Where(x => !x.ip.Contains(IP_LOCALHOST) && !x.ip.Contains(IP_ZERO_CONFIG))
                            .Select(x => new { ip = x.ip })
                            .ToJsonNew();

                    LogResults(networkIpAliases, start, "GetStorageNodeIpAliases");
                    return networkIpAliases;
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "GetStorageNodeIpAliases");
                throw;
            }
        }

        public bool SetLicense(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode, string filePath)
        {
            int start = Environment.TickCount;
            _logger.Info($"Set license for storage node [Ip = '{storageNode.Ip}', Port = '{storageNode.Port}'] from file '{filePath}'");
            try
            {
                _logger.Info("Connect to server to set license");
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    _logger.Info("Start set license ...");
                    // The license file path is passed to the server call as given; this client
                    // does not open or check the file.
                    server.SetLicense(filePath);
                    _logger.Info("Set license finished");

                    LogResults("success", start, "SetLicense");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "SetLicense");
                throw;
            }
        }

        public bool RemoveLicense(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode)
        {
            int start = Environment.TickCount;
            _logger.Debug($"Remove license from storage node [Ip = '{storageNode.Ip}', Port = '{storageNode.Port}']");
            try
            {
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    server.RemoveLicense();

                    LogResults("success", start, "RemoveLicense");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "RemoveLicense");
                throw;
            }
        }

        public Types.LicenseFileInfo GetLicenseFileInfo(string filePath)
        {
            int start = Environment.TickCount;
            _logger.Debug("Verify license file '" + filePath + "'");
            try
            {
                // Reads and checksums the license file locally through the static API, with no
                // node connection; `authSettings` and `HostId` play no part.
                swapi.ReadLicenseFile(filePath, provideChecksum: true, out swapi.LicenseFileInfo fileInfo);
                LogResults("success", start, "GetLicenseFileInfo");

                // Only the "LicenseType" flag is copied into the result; every other flag is
                // ignored.
                if (fileInfo.flags.ContainsKey("LicenseType"))
                    return new Types.LicenseFileInfo() { LicenseType = fileInfo.flags["LicenseType"] };

                _logger.Error("GetLicenseFileInfo: License file '" + filePath + "' dosn't contain flag 'LicenseType'");
                // A readable file without the flag yields null and an error log, not an exception,
                // while a read failure throws. Callers must handle both outcomes.
                return null;
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "GetLicenseFileInfo");
                throw;
            }
        }

        public bool RemoveDeviceFolders(HostId hostId, AuthenticationSettings authSettings, Dictionary<MiverelStorageNode, string> storageNodes, string targetAlias)
        {
            // Always throws; no folder removal is attempted.
            throw new NotSupportedException("Removing device folders is not supported.");
        }

        public string SetStoragePoolPath(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode, string storagePoolPath)
        {
            _logger.Debug($"Set storage pool path for '{storageNode.Ip}' to '{storagePoolPath}' ...");
            try
            {
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    if (server != null)
                    {
                        try
                        {
                            // Setting the property applies the new pool path on the server through
                            // the open connection.
                            server.StoragePool = storagePoolPath;

                            // Returns the value read back from the server, so the caller sees the
                            // path the server actually reports.
                            return server.StoragePool;
                        }
                        catch (Exception ex)
                        {
                            _logger.Debug(ex.Message ?? "");
                            _logger.Error("Storage pool path not set");
                            throw;
                        }
                    }

                    throw new Exception("Connection to MiveRel server unknown error.");
                }
            }
            catch (TimeoutException ex)
            {
                _logger.Debug(ex.Message);
                _logger.Error("Storage node '" + storageNode.Ip + "' connection failed. Message: " + ex.Message);

                throw;
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
                LogErrorMessage(ex, "SetStoragePoolPath");
                throw;
            }
        }

        /// <summary>
        /// Opens a connection and returns the node's system information as JSON, using the same
        /// timing and error logging pattern as the public methods.
        /// </summary>
        private string GetNodeRam(string ip, int port, string login, string password)
        {
            int start = Environment.TickCount;

            try
            {
                using (var server = GetServer(ip, port, login, password))
                {
                    var result = server.SystemInfo.ToJsonNew();
                    LogResults(result, start, "GetMiverelNodeInterfaces");

                    return result;
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex, "GetMiverelNodeInterfaces");
                throw;
            }
        }

        /// <summary>
        /// Get miverel targets
        /// </summary>
        private List<MiverelTarget> GetMiverelTargets(IEnumerable<MiverelStorageNode> storageNodes)
        {
            // `devices` lives outside the node loop and accumulates across nodes. Each node's
            // target conversion and device-only pass therefore sees devices from every node read
            // so far.
            List<MiverelDevice> devices = new List<MiverelDevice>();
            List<MiverelTarget> targets = new List<MiverelTarget>();

            // Nodes are queried one after another over separate connections; the total time grows
            // with the number of nodes.
            foreach (var storageNode in storageNodes)
            {
                try
                {
                    // `GetServer` turns connection failures into `TimeoutException`, which the
                    // catch below treats as "skip this node". A rejected login becomes
                    // `InvalidCredentialException`, which aborts the whole call.
                    using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                    {
                        if (server != null)
                        {
                            try
                            {
                                // If `Devices` is null, `AddRange(null)` throws
                                // `ArgumentNullException`, and the catch below treats it like any
                                // listing failure: logged at info level and skipped. Devices the
                                // converter maps to null are dropped.
                                devices.AddRange(
                                    server.Devices?.Select((device) => MiverelConvertHelper.GetMiverelDevice(device, storageNode))
                                    .Where(swDevice => swDevice != null));
                            }
                            catch (Exception ex)
                            {
                                // Listing devices is best-effort; the node's targets are still
                                // read even when no devices could be listed.
                                _logger.Debug(ex.Message ?? "");
                                _logger.Info("Devices not found");
                            }

                            // retrieve scsi targets to get alias name
                            if (server.Targets != null)
                            {
                                // Each target costs one extra `GetTargetSessions` round trip. A
                                // target counts as having sessions when at least one session is
                                // returned.
                                foreach (var target in server.Targets)
                                {
                                    var targetSessions = server.GetTargetSessions(target.name);
                                    MiverelTarget miverelTarget =
                                        MiverelConvertHelper.GetMiverelTarget(target, devices, storageNode, targetSessions.Length > 0);
                                    if (miverelTarget != null)
                                        targets.Add(miverelTarget);
                                }
                            }

                            // Add devices that doesn't have target to target list, insted of target set device
                            foreach (var device in devices.Where(d => !targets.Any(t => t.Device?.DeviceId == d.DeviceId)).ToList())
                            {
                                // Devices not matched by any target's `Device.DeviceId` are listed
                                // as pseudo-targets whose alias is "Device: " plus the serial,
                                // with the device id as `Id` and an empty name. Once added, a
                                // device matches its own entry and is not added again for later
                                // nodes.
                                targets.Add(new MiverelTarget()
                                {
                                    Alias = "Device: " + device.SerialId,
                                    Id = device.DeviceId,
                                    Name = string.Empty,
                                    Device = device,
                                    NodeId = storageNode.Id,
                                    HasSessions = false
                                });
                            }
                        }
                    }
                }
                catch (TimeoutException ex)
                {
                    // An unreachable node is logged and skipped; targets from other nodes are
                    // still returned.
                    _logger.Debug(ex.Message);
                    _logger.Error("Storage node '" + storageNode.Ip + "' connection failed. Message: " + ex.Message);
                    continue;
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex.Message);
                    LogErrorMessage(ex, "GetMiverelTargets");
                    // Any other failure, including rejected credentials, aborts the scan; targets
                    // gathered from earlier nodes are discarded.
                    throw;
                }
            }

            _logger.Debug("return target");

            return targets;
        }

        /// <summary>
        /// Log error message with Logger instance
        /// </summary>
        private void LogErrorMessage(Exception e, string commandName)
        {
            // The debug entry records which operation failed before the detailed error entry
            // below.
            _logger.Debug("LogErrorMessage : " + commandName);
            // When there is an inner exception, its full `ToString` text is included, not just its
            // message.
            _logger.Error(e.InnerException != null ?
                $"{nameof(SWXClient)}::{commandName} method failed. [Error:'{e.Message}'. Inner exception: {e.InnerException}][TBD]" :
                $"{nameof(SWXClient)}::{commandName} method failed. [Error:'{e.Message}'][TBD]");

            // The stack trace is logged only at trace level, so it appears only when trace logging
            // is enabled.
            _logger.Trace(commandName + ", StackTrace: " + e.StackTrace);
        }

        private void LogResults(object result, int startTime, string commandName)
        {
            _logger.Debug("LogResult : " + commandName);
            // Elapsed time is the difference between two `TickCount` readings. For example, a
            // start of 5000 and a reading of 5230 log 230 ms.
            _logger.Debug($"{nameof(SWXClient)}::{commandName}: {Environment.TickCount - startTime} ms");
            // A null result logs only the timing.
            if (result != null)
            {
                try
                {
                    // Strings are logged as they are, so JSON already produced by the caller is
                    // not encoded a second time; other objects are serialized first.
                    if (result.GetType() != typeof(string))
                    {
                        var resultJson = result.ToJsonNew();
                        _logger.Trace($"{nameof(SWXClient)}::{commandName}:Response value:{Environment.NewLine}{resultJson}");
                    }
                    else
                    {
                        _logger.Trace($"{nameof(SWXClient)}::{commandName}:Response value:{Environment.NewLine}{result}");
                    }
                }
                catch (Exception ex)
                {
                    // Serialization errors are logged and swallowed, so tracing a result never
                    // makes a successful operation fail.
                    _logger.Error($"{nameof(SWXClient)}::{commandName}:{nameof(LogResults)} error. Message: {ex.Message}");
                }
            }
        }

        private Server GetServer(string ip, int port, string login, string password)
        {
            try
            {
                // The address is the IP alone when the port equals `HostId.UndefinedPortNumber`;
                // otherwise it is "ip:port", for example "host:3261". The connection is made in
                // the `Server` constructor.
                return new Server($"{ip}{(port == HostId.UndefinedPortNumber ? "" : $":{port}")}", login, password);
            }
            catch (Exception ex)
            {
                // Only a message containing "Command rejected by the server" is treated as a
                // credential failure.
                if (ex.Message.Contains("Command rejected by the server"))
                {
                    throw new InvalidCredentialException(ex.Message, ex);
                }
                else
                {
                    // Every other constructor failure is reported as a timeout. Callers such as
                    // `GetMiverelTargets` rely on this mapping to skip unreachable nodes.
                    throw new TimeoutException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Runs a delegate against a fresh connection and returns its result. The connection is
        /// disposed as soon as the delegate returns, so the delegate must finish all its server
        /// work before returning.
        /// </summary>
        private Result ExecuteMiverelCommand<Result>(MiverelStorageNode storageNode, Func<Server, Result> command)
        {
            try
            {
                // A connection failure from `GetServer` arrives here as `TimeoutException` and is
                // logged as a connection failure below.
                using (var server = GetServer(storageNode.Ip, storageNode.Port, storageNode.Login, storageNode.Password))
                {
                    if (server != null)
                    {
                        // Exceptions thrown by the delegate pass through the catch blocks below,
                        // so its failures are logged here too.
                        return command(server);
                    }
                    throw new Exception("Connection to MiveRel server unknown error.");
                }
            }
            catch (TimeoutException ex)
            {
                _logger.Debug(ex.Message);
                _logger.Error("Storage node '" + storageNode.Ip + "' connection failed. Message: " + ex.Message);

                throw;
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
                // The error is labelled with the delegate's method name.
                LogErrorMessage(ex, command.Method.Name);
                throw;
            }
        }

        /// <summary>
        /// Creates a single-node disk: an image-file device, a target named after the disk, and an
        /// attachment between them, all on the given connection in that order.
        /// </summary>
        private MiverelDeviceInfo CreateSimpleDisk(Server miverelServer, string diskName, string path, decimal diskSizeBytes, MiverelStorageNodeParam storageNode, string cacheMode, decimal cacheSizeBytes)
        {
            var swxCacheMode = ConvertCacheMode(cacheMode);
            // Uses 512-byte sectors. Size and cache size are truncated to ulong; a negative value
            // throws `OverflowException`.
            Device device = miverelServer.CreateImageFileDevice((ulong)diskSizeBytes, diskName, path, SectorSize._512, swxCacheMode, (ulong)cacheSizeBytes);

            // The target must exist before the device can be attached to it by the target's alias.
            Target target = miverelServer.CreateTarget(diskName);

            // Attaches by the target alias returned from `CreateTarget` and the device name from
            // `CreateImageFileDevice`, which may differ from `diskName`.
            miverelServer.AttachDevice(target.alias, device.name);

            // Uses the first heartbeat and first iSCSI interface of the node; when a type is
            // missing, the address is null.
            string syncIp = storageNode.SyncInterfaces.FirstOrDefault(p => p.Type == SyncInterfaceType.HEARTBEAT)?.Ip;
            string iscsiIp = storageNode.SyncInterfaces.FirstOrDefault(p => p.Type == SyncInterfaceType.ISCSI)?.Ip;

            // Exactly one connection entry is returned. A null or empty address becomes an empty
            // array rather than an array holding a blank entry.
            List<MiverelDeviceConnectionConfig> listMiverelDeviceConnectionConfigs = new List<MiverelDeviceConnectionConfig>()
            {
                new MiverelDeviceConnectionConfig()
                {
                    TargetIQN = target.name,
                    HeartbeatInterface = string.IsNullOrEmpty(syncIp) ? new string[0] : new string[] { syncIp },
                    IscsiInterface = string.IsNullOrEmpty(iscsiIp) ? new string[0] : new string[] { iscsiIp }
                }
            };

            // `DeviceSize` echoes the requested decimal size, not a size read back from the
            // server.
            return new MiverelDeviceInfo()
            {
                DeviceName = device.name,
                DeviceSerial = device.serialId,
                DeviceSize = diskSizeBytes,
                DevicesConnectionConfig = listMiverelDeviceConnectionConfigs
            };
        }

        /// <summary>
        /// Builds an HA disk: a local image-file device on the main node, an HA device spanning the
        /// partners, a wait for synchronization, then one connection entry per node.
        /// </summary>
        private MiverelDeviceInfo CreateHaDisk(Server miverelServer, string diskName, string path, decimal diskSizeBytes, MiverelStorageNodeParam mainNode, MiverelStorageNodeParam[] partnersNodes, string cacheMode, decimal cacheSizeBytes)
        {
            // Read and held, but not passed to the HA device, which receives `poolName: null`.
            var storagePoolPath = miverelServer.StoragePool;

            var swxCacheMode = ConvertCacheMode(cacheMode);

            string syncIp = mainNode.SyncInterfaces.FirstOrDefault(p => p.Type == SyncInterfaceType.HEARTBEAT)?.Ip;
            string iscsiIp = mainNode.SyncInterfaces.FirstOrDefault(p => p.Type == SyncInterfaceType.ISCSI)?.Ip;
            string haSyncIp = mainNode.SyncInterfaces.FirstOrDefault(p => p.Type == SyncInterfaceType.SYNC)?.Ip;

            // Channels use the form address:role:port:1. With heartbeat address A and sync address
            // B, the result is "A:heartbeat:3260:1,B:sync:3260:1". A missing address leaves the
            // text empty before the first colon.
            string channels = $"{syncIp}:heartbeat:3260:1," +
                              $"{haSyncIp}:sync:3260:1";

            // The HA device below is created from this image device by reusing `device.name`.
            Device device = miverelServer.CreateImageFileDevice((ulong)diskSizeBytes, diskName, path, SectorSize._512, swxCacheMode, (ulong)cacheSizeBytes);

            int partnersCount = partnersNodes.Length;
            HaPartnerParams[] haPartnerParams = new HaPartnerParams[partnersCount];
            // Keeps each partner's node and addresses, so the loop after synchronization can
            // connect to the partner and fill its connection entry.
            var partnersSyncData = new(MiverelStorageNodeParam node, string heartbeatIp, string syncIp)[partnersCount];

            for (int i = 0; i < partnersCount; i++)
            {
                var partnerNode = partnersNodes[i];
                string heartbeatIp = partnerNode.SyncInterfaces.FirstOrDefault(p => p.Type == SyncInterfaceType.HEARTBEAT)?.Ip;
                string partnerSyncIp = partnerNode.SyncInterfaces.FirstOrDefault(p => p.Type == SyncInterfaceType.SYNC)?.Ip;

                partnersSyncData[i].node = partnerNode;
                partnersSyncData[i].heartbeatIp = heartbeatIp;
                partnersSyncData[i].syncIp = partnerSyncIp;

                // Each partner is addressed by its `Ip`, with its own heartbeat and sync channels
                // built in the same format as the main node's.
                haPartnerParams[i] = new HaPartnerParams()
                {
                    addr = partnerNode.Ip,
                    type = HaNodeType.HA_STORAGE_NODE,
                    // 3260 - default port for connection
                    channels = $"{heartbeatIp}:heartbeat:3260:1," +
                               $"{partnerSyncIp}:sync:3260:1"
                };
            }

            // Creates the HA device on the main node with automatic failover, full synchronization
            // and an HDD sync journal. Target name and alias are null, so the target name is taken
            // from the returned device.
            var haDevice = miverelServer.CreateHaDevice(
                name: device.name,
                targetName: null,
                targetAlias: null,
                nodeType: HaNodeType.HA_STORAGE_NODE,
                failoverStrategy: HaFailoverType.HA_FOB_SERVER_AUTO,
                channels: channels,
                syncJournal:
                    new HaSettingsSyncJournal()
                    {
                        typeJournal = TypeSyncJournal.SYNC_JOURNAL_HDD, // SYNC_JOURNAL_DISABLED, SYNC_JOURNAL_HDD
                        typeStrategy = TypeSyncStrategy.FULL_SYNC, // FULL_SYNC, FAST_CHANGE_TRACKING
                        pathDir = "" // by default. used while syncJournalMode = HDD
                    },
                firstHAPartner: haPartnerParams,
                syncType: HaSyncType.SYNC_TYPE_REGULAR,
                poolName: null,
                progressReport: null );

            _logger.Info($"Start waiting for partner node synchronization for device '{haDevice.name}'.");

            // This blocks until the partner wait finishes, so AddDiskDevice returns only after the
            // partner check has passed, and throws when it times out.
            var waitPartnersTask = WaitSynchronizedPartners(miverelServer, haDevice);
            waitPartnersTask.Wait();
            _logger.Info($"Waiting for partner node synchronization for device '{haDevice.name}' was completed. [Successfully: {!waitPartnersTask.IsCanceled}]");

            // retrieve connection info for additional targets
            List<MiverelDeviceConnectionConfig> listMiverelDeviceConnectionConfigs = new List<MiverelDeviceConnectionConfig>()
            {
                new MiverelDeviceConnectionConfig()
                {
                    // The main node's entry uses the target name reported by the new HA device,
                    // plus the main node's heartbeat and iSCSI addresses.
                    TargetIQN = haDevice.targetName,
                    HeartbeatInterface = string.IsNullOrEmpty(syncIp) ? new string[0] : new string[] { syncIp },
                    IscsiInterface = string.IsNullOrEmpty(iscsiIp) ? new string[0] : new string[] { iscsiIp }
                }
            };

            // Each partner is contacted over its own connection after synchronization, to find the
            // target that holds the HA device.
            foreach (var (node, heartbeatIp, _) in partnersSyncData)
            {
                // we don't know targetName from HA device configuration, so have to retrieve it
                var partnerTarget = ExecuteMiverelCommand(node, (server) => GetTarget(server, haDevice.name));

                // Partner entries carry only a heartbeat address; their iSCSI list is always
                // empty.
                listMiverelDeviceConnectionConfigs.Add(new MiverelDeviceConnectionConfig()
                {
                    TargetIQN = partnerTarget.name,
                    HeartbeatInterface = string.IsNullOrEmpty(heartbeatIp) ? new string[0] : new string[] { heartbeatIp },
                    IscsiInterface = new string[0]
                });
            }

            return new MiverelDeviceInfo()
            {
                DeviceName = haDevice.name,
                DeviceSerial = haDevice.serialId,
                DeviceSize = diskSizeBytes,
                DevicesConnectionConfig = listMiverelDeviceConnectionConfigs
            };
        }

        /// <summary>
        /// Starts a background poll that finishes once the HA device's partners all report
        /// synchronized, or is cancelled by the token.
        /// </summary>
        private Task WaitSynchronizedPartners(Server miverelServer, Device haDevice)
        {
            // The ten-minute token is handed to Task.Run and to the delay, so a partner that never
            // synchronizes cancels the wait and Wait throws.
            var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(10));
            return Task.Run(async () =>
            {
                bool partnersSynchronized = false;
                do
                {
                    // Fetches the current partner list on each pass, so status changes made on the
                    // server are seen.
                    var haPartners = miverelServer.GetHaPartners(haDevice.name);

                    // `All` is true for an empty partner list, so a device reporting no partners
                    // counts as synchronized.
                    partnersSynchronized = haPartners.All(p => p.syncStatus == HaSyncStatus.HA_SYNC_STATUS_SYNCHRONIZED);

                    // The status check runs before the delay, so even an immediately synchronized
                    // device finishes only after one one-second pause.
                    await Task.Delay(1000, cts.Token);

                } while (!partnersSynchronized);
            }, cts.Token);
        }

        /// <summary>
        /// Sorts ascending by `Priority`, so the smallest value comes first and becomes the main
        /// node in `AddDiskDevice`.
        /// </summary>
        private IEnumerable<MiverelStorageNodeParam> OrderNodesByPriority(IEnumerable<MiverelStorageNodeParam> storageNodes)
        {
            // Sorting is deferred: the ordering runs again each time the result is enumerated.
            return storageNodes.OrderBy(p => p.Priority);
        }

        /// <summary>
        /// Finds the first target whose device list contains the device name; returns null when no
        /// target matches.
        /// </summary>
        private Target GetTarget(Server miverelServer, string deviceName)
        {
            // Device names are compared with `==`, which is a case-sensitive ordinal comparison.
            return miverelServer.Targets.FirstOrDefault(p => p.devices.Any(name => name == deviceName));
        }

        /// <summary>
        /// Maps the cache mode text "NONE", "WB" and "WT" to server cache modes; the match is
        /// case-sensitive.
        /// </summary>
        private CacheMode ConvertCacheMode(string cacheMode)
        {
            // An unknown cache mode is logged as a warning and falls back to battery-backed
            // write-back.
            switch (cacheMode)
            {
                // enum MiveRel32_Device->cacheMode
                case "NONE":
                    return CacheMode.NONE;
                case "WB":
                    return CacheMode.WRITE_BACK;
                case "WT":
                    return CacheMode.READ_CACHE;
                default:
                    _logger.Warn("Not supported cache mode: '" + cacheMode + "'");
                    return CacheMode.BATTERY_BACKED_WRITE_BACK;
            }
        }

        // formate for expirationDate: 2022-06-22 20:00:00
        // outpur format: yyyy-MM-dd
        private DateTime? ConvertExpirationDate(string expirationDate)
        {
            // A null or empty expiration is treated as "no expiration date" and is not logged as
            // an error.
            if (string.IsNullOrEmpty(expirationDate))
            {
                return null;
            }

            // Only the text before the first space is parsed, so "yyyy-MM-dd HH:mm:ss" input keeps
            // just the date part, yielding midnight with an unspecified kind. Any other layout
            // fails and yields null after an error log.
            if (!DateTime.TryParseExact(expirationDate.Split(" ").First(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime convertedDate))
            {
                _logger.Error("Can't parse '" + expirationDate + "' to date");
                return null;
            }
            // The time of day from the source string is always discarded.
            return convertedDate;
        }
    }
}
