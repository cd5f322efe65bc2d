/*
 * Checks that a SWXClient handed to the MiverelPowershellClient constructor is the one that does
 * the work: its logger writes into an in-memory NLog target, and the messages of two calls must
 * show up there.
 */
using Miverel.PowershellClient.Clients;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Miverel.PowershellClient.Tests;

public class FacadeTests : StandInNodes
{
    [Fact]
    public void ClientHandedToTheConstructor_ReceivesTheCalls()
    {
        var node = Declare(1)[0];
        // A private LogFactory and configuration keep log messages from other tests' loggers out
        // of this memory target.
        var factory = new LogFactory();
        var memory = new MemoryTarget { Layout = "${message}" };
        var config = new LoggingConfiguration(factory);
        config.AddRuleForAllLevels(memory);
        factory.Configuration = config;
        var client = new MiverelPowershellClient(new SWXClient(factory.GetLogger("caller")));

        client.GetStorageNodeIpAliases(null, Auth, node);
        client.SetStoragePoolPath(null, Auth, node, Pools.FullName);

        // Only the start of each message is matched, so text logged after it may change freely.
        Assert.Contains(memory.Logs, m => m.StartsWith("Get storage node Ip aliases..."));
        Assert.Contains(memory.Logs, m => m.StartsWith($"Set storage pool path for '{node.Ip}'"));
    }
}
