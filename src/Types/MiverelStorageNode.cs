/*
 * Serializable connection details for one storage node: address, port, id, login and password,
 * plus its synchronization interfaces.
 */
using System;
using System.Collections.Generic;

namespace Miverel.PowershellClient.Types
{
    [Serializable]
    public class MiverelStorageNode
    {
        public string Ip { get; set; }
        public string Id { get; set; }
        public int Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public IList<MiverelInterfaces> SyncInterfaces { get; set; }
    }
}
