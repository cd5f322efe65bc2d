using NLog;
using Miverel.PowershellClient.Clients;
using Miverel.PowershellClient.Interfaces;
using Miverel.PowershellClient.Types;
using swx;
using System.Collections.Generic;

namespace Miverel.PowershellClient;

/// <summary>
/// Facade that forwards each call to an operations object.
/// </summary>
public class MiverelPowershellClient : IMiverelPowershellClient
{
  public MiverelPowershellClient()
  {
  }

  /// <summary>
  /// The injected client is replaced by a new SWXClient in every method that assigns _client, so it
  /// is never used there.
  /// </summary>
  public MiverelPowershellClient(IMiverelClientOperations client)
  {
    _client = client;
  }

  public string GetTargets(HostId hostId, AuthenticationSettings authSettings,
    IEnumerable<MiverelStorageNode> storageNodes)
  {
    // A fresh client per call; the previous one held in _client is discarded.
    _client = new SWXClient(_logger);

    return _client.GetTargets(hostId, authSettings, storageNodes);
  }

  public MiverelStorageInfo GetStorageInfo(HostId hostId, AuthenticationSettings authSettings,
    IEnumerable<MiverelStorageNode> storageNodes)
  {
    _client = new SWXClient(_logger);

    return _client.GetStorageInfo(hostId, authSettings, storageNodes);
  }

  public MiverelStorageNodeLicense GetStorageNodeLicenceInfo(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    // The only method that logs before forwarding.
    _logger.Debug("Get storage node license info...");
    _client = new SWXClient(_logger);

    return _client.GetStorageNodeLicenceInfo(hostId, authSettings, storageNode);
  }

  public string ExtendSizeDisk(HostId hostId, AuthenticationSettings authSettings, decimal newDiskSize,
    MiverelDeviceIdentity deviceIdentity, MiverelStorageNode storageNode)
  {
    _client = new SWXClient(_logger);

    return _client.ExtendSizeDisk(hostId, authSettings, newDiskSize, deviceIdentity, storageNode);
  }

  public string ShrinkSizeDisk(HostId hostId, AuthenticationSettings authSettings, decimal newDiskSize,
    MiverelDeviceIdentity deviceIdentity, MiverelStorageNode storageNode)
  {
    _client = new SWXClient(_logger);

    return _client.ShrinkSizeDisk(hostId, authSettings, newDiskSize, deviceIdentity, storageNode);
  }

    public bool RemoveStorage(HostId hostId, AuthenticationSettings authSettings,
        IEnumerable<MiverelStorageNode> storageNodes, string targetAlias, bool completely = false)
    {
        _client = new SWXClient(_logger);

        return _client.RemoveStorage(hostId, authSettings, storageNodes, targetAlias, completely);
    }

    public MiverelDeviceInfo AddDiskDevice(HostId hostId, AuthenticationSettings authSettings, string diskName, string path,
      decimal diskSizeBytes, IEnumerable<MiverelStorageNodeParam> targetStorageNodes, string cacheMode, decimal cahceSizeMb)
    {
        _client = new SWXClient(_logger);

        return _client.AddDiskDevice(hostId, authSettings, diskName, path, diskSizeBytes, targetStorageNodes, cacheMode, cahceSizeMb);
    }

  public string GetMiverelNodesFreeSpace(HostId hostId, AuthenticationSettings authSettings,
    IEnumerable<MiverelStorageNode> storageNodes)
  {
    _client = new SWXClient(_logger);

    return _client.GetMiverelNodesFreeSpace(hostId, authSettings, storageNodes);
  }

  public string GetMiverelNodeFreeSpace(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    _client = new SWXClient(_logger);

    return _client.GetMiverelNodeFreeSpace(hostId, authSettings, storageNode);
  }

  public string GetMiverelNodeInterfaces(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    _client = new SWXClient(_logger);

    return _client.GetMiverelNodeInterfaces(hostId, authSettings, storageNode);
  }

  public string GetStorageNodeIpAliases(HostId hostId, AuthenticationSettings authSettings,
    MiverelStorageNode storageNode)
  {
    // These calls build a client without storing it, leaving _client unchanged.
    return ((IMiverelClientOperations)new SWXClient(_logger)).GetStorageNodeIpAliases(hostId, authSettings, storageNode);
  }

  public bool SetLicense(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode,
    string filePath)
  {
    return ((IMiverelClientOperations)new SWXClient(_logger)).SetLicense(hostId, authSettings, storageNode, filePath);
  }

  public bool RemoveLicense(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode)
  {
    return ((IMiverelClientOperations)new SWXClient(_logger)).RemoveLicense(hostId, authSettings, storageNode);
  }

  /// <summary>
  /// Reads a local file only; no host or credentials are involved.
  /// </summary>
  public LicenseFileInfo GetLicenseFileInfo(string filePath)
  {
    return ((IMiverelClientOperations)new SWXClient(_logger)).GetLicenseFileInfo(filePath);
  }

  public string SetStoragePoolPath(HostId hostId, AuthenticationSettings authSettings, MiverelStorageNode storageNode,
    string path)
  {
    return ((IMiverelClientOperations)new SWXClient(_logger)).SetStoragePoolPath(hostId, authSettings, storageNode, path);
  }

  private IMiverelClientOperations _client;
  private ILogger _logger = LogManager.GetCurrentClassLogger();
}
