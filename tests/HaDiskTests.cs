using Miverel.PowershellClient.Types;

namespace Miverel.PowershellClient.Tests;

public class HaDiskTests : StandInNodes
{
    [Fact]
    public void AddDiskDevice_OnTwoNodes_CreatesHaDiskOnBoth_AndRemoveStorageRemovesBothCopies()
    {
        var nodes = Declare(2);
        // With Priority 5 set on the first node, the test expects the second node's connection
        // config first and the first node's after it.
        nodes[0].Priority = 5;

        var disk = Client.AddDiskDevice(null, Auth, "ha1", "", 8 * MB, nodes, "WB", 0);

        Assert.Collection(disk.DevicesConnectionConfig,
            main =>
            {
                Assert.Contains(nodes[1].Ip, main.TargetIQN);
                Assert.Equal(new[] { nodes[1].Ip }, main.HeartbeatInterface);
                Assert.Equal(new[] { nodes[1].Ip }, main.IscsiInterface);
            },
            partner =>
            {
                Assert.Contains(nodes[0].Ip, partner.TargetIQN);
                Assert.Equal(new[] { nodes[0].Ip }, partner.HeartbeatInterface);
                // The partner config carries a heartbeat interface but no iSCSI interface.
                Assert.Empty(partner.IscsiInterface);
            });
        var targets = Targets(nodes);
        Assert.Equal(nodes.Select(n => n.Id).Order(), targets.Select(t => t.NodeId).Order());
        Assert.All(targets, t =>
        {
            Assert.Equal("ha1", t.Alias);
            Assert.Equal(MiverelConstants.MiverelDeviceTypeHAImage, t.Device.DeviceType);
            Assert.Equal(disk.DeviceSerial, t.Device.SerialId);
            // Replication factor equals the number of copies, here one per node.
            Assert.Equal(2, t.Device.ReplicationFactor);
        });

        Assert.True(Client.RemoveStorage(null, Auth, nodes, "ha1"));
        // An empty JSON array means no target is left on either node.
        Assert.Equal("[]", Client.GetTargets(null, Auth, nodes));
    }

    [Fact]
    public void AddDiskDevice_OnThreeNodes_GivesThreeConnectionConfigs()
    {
        var disk = Client.AddDiskDevice(null, Auth, "ha3", "", 8 * MB, Declare(3), "WB", 0);

        Assert.Equal(3, disk.DevicesConnectionConfig.Select(c => c.TargetIQN).Distinct().Count());
    }
}
