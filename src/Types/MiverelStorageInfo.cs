/*
 * Storage info returned by GetStorageInfo: the list of targets.
 */
using System.Collections.Generic;

namespace Miverel.PowershellClient.Types
{
    public class MiverelStorageInfo
    {
        public List<MiverelTarget> Targets { get; set; }
    }
}
