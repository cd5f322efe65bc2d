// The library's example: two storage nodes of the stand-in SDK (stubs/swx), managed through
// MiverelPowershellClient as a back-end service would.
using Miverel.PowershellClient;
using Miverel.PowershellClient.Types;
using swx;

// Each node gets its own pool folder under this temporary folder, and the whole tree is deleted at
// the end.
var pools = Directory.CreateTempSubdirectory("miverel-example-");
var nodes = new List<MiverelStorageNodeParam>();
foreach (var (id, ip) in new[] { ("node-1", "127.0.0.11"), ("node-2", "127.0.0.12") })
{
    var pool = Directory.CreateDirectory(Path.Combine(pools.FullName, id)).FullName;
    Server.DeclareNode(ip, "admin", "secret", pool);
    nodes.Add(new MiverelStorageNodeParam
    {
        Id = id, Ip = ip, Login = "admin", Password = "secret",
        SyncInterfaces = new List<MiverelInterfaces> { new() { Type = SyncInterfaceType.ISCSI, Ip = ip } }
    });
}
var node = nodes[0];
var auth = new AuthenticationSettings();
var client = new MiverelPowershellClient();

// 64 * 1048576 bytes is 64 MiB; with a single node in the list the disk is a plain image file
// device with one connection config.
var disk = client.AddDiskDevice(null, auth, "disk1", "", 64 * 1048576m, new[] { node }, "WB", 16);
Console.WriteLine($"AddDiskDevice: {disk.DeviceName} ({disk.DeviceSerial}), target {disk.DevicesConnectionConfig.First().TargetIQN}");
Console.WriteLine($"GetTargets: {client.GetTargets(null, auth, nodes)}");
// The device is identified by the name and serial AddDiskDevice returned, and grows here from 64
// MiB to 134217728 bytes, 128 MiB.
Console.WriteLine($"ExtendSizeDisk: {client.ExtendSizeDisk(null, auth, 128 * 1048576m, new MiverelDeviceIdentity(disk.DeviceName, disk.DeviceSerial), node)}");
Console.WriteLine($"GetMiverelNodeFreeSpace: {client.GetMiverelNodeFreeSpace(null, auth, node)}");
Console.WriteLine($"GetMiverelNodeInterfaces: {client.GetMiverelNodeInterfaces(null, auth, node)}");
Console.WriteLine($"GetStorageNodeIpAliases: {client.GetStorageNodeIpAliases(null, auth, node)}");

var licenseFile = Path.Combine(pools.FullName, "license.txt");
File.WriteAllLines(licenseFile, new[] { "id=1001", "LicenseType=6", "org=Example Org", "servers=2", "maxStorageMB=1048576", "plugins=HA,Cache" });
Console.WriteLine($"SetLicense: {client.SetLicense(null, auth, node, licenseFile)}");
var license = client.GetStorageNodeLicenceInfo(null, auth, node);
Console.WriteLine($"GetStorageNodeLicenceInfo: {license.LicenseType} ({license.GeneralLicenseType}) for {license.Organization}, plugins: {license.LicensedPlugins}, {license.ProductName}");

// The alias is matched on every node in the list, so any copy of disk1 is removed.
Console.WriteLine($"RemoveStorage: {client.RemoveStorage(null, auth, nodes, "disk1", true)}");
// The recursive delete removes the pools and image files; the declared nodes stay in memory until
// the process ends.
pools.Delete(true);
