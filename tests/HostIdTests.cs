/*
 * Checks that HostId equality and hashing look at the address alone, ignoring port and name.
 */
using System.Net;

namespace Miverel.PowershellClient.Tests;

public class HostIdTests
{
    [Fact]
    public void Hosts_AreEqualAndHashedByAddressAlone_WithPortOrNameOrAddressMissing()
    {
        var named = HostId.Create("127.0.0.5", 3260, "node-1");
        var hosts = new HashSet<HostId> { named, HostId.Create("127.0.0.5", 0, "node-2"), new HostId(IPAddress.Loopback, 3260) };

        Assert.Equal(2, hosts.Count);
        Assert.Contains(new HostId(IPAddress.Parse("127.0.0.5"), 1), hosts);
        // The same name and port without an address is not equal, nor is an empty address string
        // with that name.
        Assert.False(named.Equals(new HostId("node-1", 3260)));
        Assert.False(named.Equals(HostId.Create("", 3260, "node-1")));
    }
}
