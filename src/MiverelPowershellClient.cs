/*
 * Implements IMiverelPowershellClient by handing each call, with its arguments unchanged, to an
 * IMiverelClientOperations instance fixed at construction. Only GetStorageNodeLicenceInfo adds
 * behaviour of its own, a debug log line before forwarding. The parameterless constructor builds
 * an SWXClient and passes it this class's NLog logger. The other constructor accepts any
 * implementation, such as a test double. Return values and exceptions come straight from that
 * client, since no method here catches or transforms them.
 */
using NLog;
using Miverel.PowershellClient.Clients;
using Miverel.PowershellClient.Interfaces;
using Miverel.PowershellClient.Types;
using swx;
using System.Collections.Generic;

namespace Miverel.PowershellClient;

public class MiverelPowershellClient : IMiverelPowershellClient
{
  /// <summary>
  /// Forwards to an SWXClient, which keeps no state between calls.
  /// </summary>
  public MiverelPowershellClient()
  {
    // Field initializers run before the constructor body, so _logger is already set when it is
    // passed here.
    _client = new SWXClient(_logger);
  }

  /// <summary>
  /// Forwards every call to the given client.
  /// </summary>
  public MiverelPowershellClient(IMiverelClientOperations client)
  {
    // A null client is stored as is and fails only later, with NullReferenceException, at the
    // first forwarded call.
    _client = client;
  }

  public string GetTargets(HostId hostId, AuthenticationSettings authSettings,
    IEnumerable<MiverelStorageNode> storageNodes)
  {
    return _client.GetTargets(hostId, authSettings, storageNodes);
  }

  public MiverelStorageInfo GetStorageInfo(HostId hostId, AuthenticationSettings authSettings,
    IEnumerable<MiverelStorageNode> storageNodes)
  {
    return _client.GetStorageInfo(hostId, authSettings, storageNodes);
  }

  public MiverelStorageNodeLicense GetStorageNodeLicenceInfo(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    _logger.Debug("Get storage node license info...");
    return _client.GetStorageNodeLicenceInfo(hostId, authSettings, storageNode);
  }

  public string ExtendSizeDisk(HostId hostId, AuthenticationSettings authSettings, decimal newDiskSize,
    MiverelDeviceIdentity deviceIdentity, MiverelStorageNode storageNode)
  {
    return _client.ExtendSizeDisk(hostId, authSettings, newDiskSize, deviceIdentity, storageNode);
  }

  public string ShrinkSizeDisk(HostId hostId, AuthenticationSettings authSettings, decimal newDiskSize,
    MiverelDeviceIdentity deviceIdentity, MiverelStorageNode storageNode)
  {
    return _client.ShrinkSizeDisk(hostId, authSettings, newDiskSize, deviceIdentity, storageNode);
  }

    /// <summary>
    /// The completely flag is forwarded unchanged; callers that omit it pass false.
    /// </summary>
    public bool RemoveStorage(HostId hostId, AuthenticationSettings authSettings,
        IEnumerable<MiverelStorageNode> storageNodes, string targetAlias, bool completely = false)
    {
        return _client.RemoveStorage(hostId, authSettings, storageNodes, targetAlias, completely);
    }

    /// <summary>
    /// Both sizes and the cache mode string are passed through as given, with no unit conversion in
    /// this class.
    /// </summary>
    public MiverelDeviceInfo AddDiskDevice(HostId hostId, AuthenticationSettings authSettings, string diskName, string path,
      decimal diskSizeBytes, IEnumerable<MiverelStorageNodeParam> targetStorageNodes, string cacheMode, decimal cahceSizeMb)
    {
        return _client.AddDiskDevice(hostId, authSettings, diskName, path, diskSizeBytes, targetStorageNodes, cacheMode, cahceSizeMb);
    }

  public string GetMiverelNodesFreeSpace(HostId hostId, AuthenticationSettings authSettings,
    IEnumerable<MiverelStorageNode> storageNodes)
  {
    return _client.GetMiverelNodesFreeSpace(hostId, authSettings, storageNodes);
  }

  public string GetMiverelNodeFreeSpace(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    return _client.GetMiverelNodeFreeSpace(hostId, authSettings, storageNode);
  }

  public string GetMiverelNodeInterfaces(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    return _client.GetMiverelNodeInterfaces(hostId, authSettings, storageNode);
  }

  public string GetStorageNodeIpAliases(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    return _client.GetStorageNodeIpAliases(hostId, authSettings, storageNode);
  }

  public bool SetLicense(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode,
    string filePath)
  {
    return _client.SetLicense(hostId, authSettings, storageNode, filePath);
  }

  public bool RemoveLicense(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode)
  {
    return _client.RemoveLicense(hostId, authSettings, storageNode);
  }

  /// <summary>
  /// The only operation that takes neither a host nor credentials, just a file path.
  /// </summary>
  public LicenseFileInfo GetLicenseFileInfo(string filePath)
  {
    return _client.GetLicenseFileInfo(filePath);
  }

  public string SetStoragePoolPath(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode,
    string path)
  {
    return _client.SetStoragePoolPath(hostId, authSettings, storageNode, path);
  }

  /// <summary>
  /// Assigned only by the two constructors and read by every public method.
  /// </summary>
  private IMiverelClientOperations _client;
  private ILogger _logger = LogManager.GetCurrentClassLogger();
}
