using System;
using System.Net;

namespace Miverel.PowershellClient
{
  /// <summary>
  /// Host address plus port and optional name; equality compares only the IP address.
  /// </summary>
  [Serializable]
    public class HostId
    {
        /// <summary>
        /// Port value meaning no port was given.
        /// </summary>
        public const int UndefinedPortNumber = 0;

        public IPAddress Ip { get; private set; }

        public int Port { get; private set; }

        public string Name { get; private set; }

        public HostId(IPAddress ip, int port)
        {
            Ip = ip;
            Port = port;
        }

        public HostId(string name, int port)
        {
            Port = port;
            Name = name;
        }

        public HostId(IPAddress ip, int port, string name)
        {
            Ip = ip;
            Port = port;
            Name = name;
        }

        /// <summary>
        /// An empty or null ip yields a host with no address; a malformed one makes IPAddress.Parse
        /// throw.
        /// </summary>
        public static HostId Create(string ip, int port, string name)
        {
            return new HostId(string.IsNullOrEmpty(ip) ? null : IPAddress.Parse(ip), port, name);
        }

        /// <summary>
        /// Only Ip decides equality, so two hosts differing in port or name are equal, and so are
        /// two hosts without an address.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not HostId second)
            {
                return false;
            }

            return object.Equals(second.Ip, Ip);
        }

        /// <summary>
        /// Hashes Ip alone, as Equals compares it alone.
        /// </summary>
        public override int GetHashCode()
        {
            return Ip?.GetHashCode() ?? 0;
        }
    }
}
