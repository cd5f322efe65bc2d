using System.Security.Authentication;
using Miverel.PowershellClient.Types;
using Newtonsoft.Json.Linq;

namespace Miverel.PowershellClient.Tests;

public class ClientTests : StandInNodes
{
    [Fact]
    public void AddDiskDevice_OnOneNode_CreatesImageFileWithTarget()
    {
        var node = Declare(1)[0];

        // With one node the disk is a plain image file device; the test expects its file in a pool
        // folder under Pools named after the node's Ip, with a length equal to the requested size.
        var disk = Client.AddDiskDevice(null, Auth, "disk1", "", 8 * MB, new[] { node }, "WB", 2);

        Assert.Equal("disk1", disk.DeviceName);
        Assert.Equal(8 * MB, new FileInfo(Path.Combine(Pools.FullName, node.Ip, "disk1.img")).Length);
        var config = Assert.Single(disk.DevicesConnectionConfig);
        Assert.Contains("disk1", config.TargetIQN);
        // On a single node both the heartbeat and the iSCSI interface lists hold only that node's
        // own Ip.
        Assert.Equal(new[] { node.Ip }, config.HeartbeatInterface);
        Assert.Equal(new[] { node.Ip }, config.IscsiInterface);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(4)]
    public void AddDiskDevice_OnUnsupportedNodeCount_Throws(int count)
    {
        // Both zero nodes and four nodes must be rejected before anything is created; the tests
        // elsewhere use one, two and three nodes as working counts.
        Assert.Throws<NotSupportedException>(() => Client.AddDiskDevice(null, Auth, "disk1", "", 8 * MB, Declare(count), "WB", 2));
    }

    [Fact]
    public void GetTargetsAndStorageInfo_ListTheDiskWithItsSize()
    {
        var nodes = Declare(2);
        // The disk goes on the first node only, so the second node is queried but has nothing to
        // list.
        var disk = Client.AddDiskDevice(null, Auth, "disk1", "", 8 * MB, nodes.Take(1), "NONE", 0);

        var targets = Targets(nodes);
        var info = Client.GetStorageInfo(null, Auth, nodes);

        // The same checks run on the Targets listing and on GetStorageInfo, so both paths must
        // report the same fields. A single-node image disk has replication factor 1 and must still
        // report SyncStatus 1, the Synchronized value of TaskStatusEnum.
        foreach (var target in new[] { Assert.Single(targets), Assert.Single(info.Targets) })
        {
            Assert.Equal("disk1", target.Alias);
            Assert.Equal(nodes[0].Id, target.NodeId);
            Assert.Equal(disk.DeviceSerial, target.Device.SerialId);
            Assert.Equal(8 * MB, target.Device.Size);
            Assert.Equal(MiverelConstants.MiverelDeviceTypeImageFile, target.Device.DeviceType);
            Assert.Equal(1, target.Device.ReplicationFactor);
            Assert.Equal("NONE", target.Device.CacheMode);
            Assert.Equal((int)StarStack.Utils.TaskStatusEnum.Synchronized, target.Device.SyncStatus);
        }
    }

    [Fact]
    public void GetTargets_SkipsAnUnreachableNode()
    {
        var nodes = Declare(2);
        Client.AddDiskDevice(null, Auth, "disk2", "", 8 * MB, nodes.Skip(1), "WB", 0);
        // Changing the Ip after the disk is made points the first node at a host that was never
        // declared, so connecting to it fails; the listing is expected to skip that node and still
        // return the second node's disk.
        nodes[0].Ip = "127.255.255.254";

        var targets = Targets(nodes);

        Assert.Equal("disk2", Assert.Single(targets).Alias);
    }

    [Fact]
    public void ExtendAndShrinkSizeDisk_ResizeTheImage()
    {
        var node = Declare(1)[0];
        var disk = Client.AddDiskDevice(null, Auth, "disk1", "", 8 * MB, new[] { node }, "WB", 0);
        var identity = new MiverelDeviceIdentity(disk.DeviceName, disk.DeviceSerial);
        // Size reads the listing again on every call, so each assertion sees the size after the
        // latest resize.
        decimal Size() => Targets(new[] { node })[0].Device.Size;

        Assert.Equal("success", Client.ExtendSizeDisk(null, Auth, 6 * 1024 * MB, identity, node));
        Assert.Equal(6 * 1024 * MB, Size());
        Assert.Equal("success", Client.ShrinkSizeDisk(null, Auth, 4 * MB, identity, node));
        Assert.Equal(4 * MB, Size());
        // Reading the file length directly checks that the shrink reached the image file itself,
        // not only the reported size.
        Assert.Equal(4 * MB, new FileInfo(Path.Combine(Pools.FullName, node.Ip, "disk1.img")).Length);
    }

    [Fact]
    public void RemoveStorage_RemovesTargetAndDevice_AndAnUnknownAliasGivesFalse()
    {
        var nodes = Declare(2);
        Client.AddDiskDevice(null, Auth, "disk1", "", 8 * MB, nodes.Take(1), "WB", 0);
        // DISK1 differs from disk1 only in case and lives on the other node; it must survive the
        // removal of disk1, so alias matching is expected to be case-sensitive.
        Client.AddDiskDevice(null, Auth, "DISK1", "", 8 * MB, nodes.Skip(1), "WB", 0);
        var image = Path.Combine(Pools.FullName, nodes[0].Ip, "disk1.img");

        // An alias that no node has gives false and must leave the existing image file in place.
        Assert.False(Client.RemoveStorage(null, Auth, nodes, "disk9"));
        Assert.True(File.Exists(image));
        // Called with true, the removal is expected to delete the image file as well, which the
        // last assertion checks.
        Assert.True(Client.RemoveStorage(null, Auth, nodes, "disk1", true));

        var left = Targets(nodes);
        Assert.Equal("DISK1", Assert.Single(left).Alias);
        Assert.False(File.Exists(image));
    }

    [Fact]
    public void GetMiverelNodeFreeSpace_GivesThePoolVolumeAndRam()
    {
        var node = Declare(1)[0];
        var pool = Path.Combine(Pools.FullName, node.Ip);

        // The stub measures the volume that holds the pool folder, so the reported total size must
        // equal what DriveInfo gives for that folder here.
        var result = JObject.Parse(Client.GetMiverelNodeFreeSpace(null, Auth, node));

        var drive = new DriveInfo(pool);
        Assert.Equal(pool, (string)result["StorageFreeSpace"]["StoragePoolPath"]);
        Assert.Equal(drive.TotalSize, (long)result["StorageFreeSpace"]["Size"]);
        // Free space is only checked to lie in range, since it can change between the client's
        // call and this one.
        Assert.InRange((long)result["StorageFreeSpace"]["SizeRemaining"], 1, drive.TotalSize);
        Assert.True((long)result["SystemInfoRamMb"] > 0);
    }

    [Fact]
    public void InterfacesAndIpAliases_ListTheNodeAddresses_AliasesWithoutLoopback()
    {
        var node = Declare(1)[0];

        var interfaces = JArray.Parse(Client.GetMiverelNodeInterfaces(null, Auth, node)).Select(i => (string)i["ip"]).ToList();
        var aliases = JArray.Parse(Client.GetStorageNodeIpAliases(null, Auth, node)).Select(i => (string)i["ip"]).ToList();

        Assert.Contains("127.0.0.1", interfaces);
        Assert.DoesNotContain("127.0.0.1", aliases);
        Assert.Equal(interfaces.Where(ip => ip != "127.0.0.1"), aliases);
    }

    [Fact]
    public void SetStoragePoolPath_MovesWhereNewDisksGo()
    {
        var node = Declare(1)[0];
        var pool = Pools.CreateSubdirectory("other").FullName;

        // SetStoragePoolPath returns the new path, and the disk made next must land in that folder
        // instead of the node's first pool.
        Assert.Equal(pool, Client.SetStoragePoolPath(null, Auth, node, pool));
        Client.AddDiskDevice(null, Auth, "disk1", "", 8 * MB, new[] { node }, "WB", 0);

        Assert.True(File.Exists(Path.Combine(pool, "disk1.img")));
        // The stub throws DirectoryNotFoundException for a folder that does not exist; it derives
        // from IOException, hence ThrowsAny instead of Throws.
        Assert.ThrowsAny<IOException>(() => Client.SetStoragePoolPath(null, Auth, node, Path.Combine(pool, "missing")));
    }

    [Fact]
    public void UndeclaredNode_GivesTimeout_WrongPassword_GivesInvalidCredential()
    {
        var node = Declare(1)[0];
        var unknown = new MiverelStorageNode { Ip = "127.255.255.254", Login = "admin", Password = "secret" };

        // The stub throws IOException for an undeclared host and UnauthorizedAccessException for a
        // wrong password; the test expects the client to surface them as TimeoutException and
        // InvalidCredentialException.
        Assert.Throws<TimeoutException>(() => Client.GetMiverelNodeInterfaces(null, Auth, unknown));
        node.Password = "wrong";
        Assert.Throws<InvalidCredentialException>(() => Client.GetMiverelNodeInterfaces(null, Auth, node));
    }

    [Fact]
    public void CommandTemplates_ReturnTheirText_WithBalancedBraces()
    {
        var templates = typeof(MiverelPowershellCommands).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

        // Exactly 12 public static methods are expected, and each is invoked with no arguments to
        // get its template text.
        Assert.Equal(12, templates.Length);
        foreach (var template in templates)
        {
            var text = (string)template.Invoke(null, null);
            Assert.False(string.IsNullOrWhiteSpace(text));
            // Single-quoted literals on one line are removed before counting, so braces inside
            // quotes don't count; for example, { Write '{' } becomes { Write  } with one of each.
            text = System.Text.RegularExpressions.Regex.Replace(text, "'[^'\n]*'", "");
            Assert.True(text.Count(c => c == '{') == text.Count(c => c == '}'), template.Name);
        }
    }
}
