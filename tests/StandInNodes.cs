/*
 * Base class for the tests: each instance makes its own temporary pool folder, declares nodes to
 * Server under distinct loopback addresses, builds matching node parameters for the client, and
 * deletes the folder on Dispose.
 */
using Miverel.PowershellClient;
using Miverel.PowershellClient.Types;
using Newtonsoft.Json;
using swx;

namespace Miverel.PowershellClient.Tests;

/// <summary>
/// Declares stand-in nodes at loopback addresses of their own, with pools in a temporary folder
/// that goes with the test.
/// </summary>
public abstract class StandInNodes : IDisposable
{
    protected const decimal MB = 1048576;
    /// <summary>
    /// Shared by all instances and advanced with Interlocked, so nodes declared by tests running in
    /// parallel do not share an address.
    /// </summary>
    private static int _lastHost;
    protected readonly DirectoryInfo Pools = Directory.CreateTempSubdirectory("miverel-tests-");
    protected readonly MiverelPowershellClient Client = new();
    protected readonly AuthenticationSettings Auth = new();

    protected List<MiverelStorageNodeParam> Declare(int count)
    {
        var nodes = new List<MiverelStorageNodeParam>();
        for (var i = 0; i < count; i++)
        {
            var n = Interlocked.Increment(ref _lastHost);
            var ip = $"127.0.{n / 200}.{n % 200 + 10}";
            var pool = Directory.CreateDirectory(Path.Combine(Pools.FullName, ip)).FullName;
            Server.DeclareNode(ip, "admin", "secret", pool);
            // Priority follows the order within this call, and the heartbeat, sync and iSCSI
            // interfaces all use the node's own address.
            nodes.Add(new MiverelStorageNodeParam
            {
                Id = "node-" + n, Ip = ip, Login = "admin", Password = "secret", Priority = i,
                SyncInterfaces = new List<MiverelInterfaces>
                {
                    new() { Type = SyncInterfaceType.HEARTBEAT, Ip = ip },
                    new() { Type = SyncInterfaceType.SYNC, Ip = ip },
                    new() { Type = SyncInterfaceType.ISCSI, Ip = ip }
                }
            });
        }
        return nodes;
    }

    /// <summary>
    /// The targets that GetTargets reports for the nodes, read back from its JSON.
    /// </summary>
    protected List<MiverelTarget> Targets(IEnumerable<MiverelStorageNode> nodes) =>
        JsonConvert.DeserializeObject<List<MiverelTarget>>(Client.GetTargets(null, Auth, nodes));

    protected string WriteFile(string name, params string[] lines)
    {
        // Files go into the pool folder, so Dispose removes them along with the pools.
        var path = Path.Combine(Pools.FullName, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    public void Dispose() => Pools.Delete(true);
}
