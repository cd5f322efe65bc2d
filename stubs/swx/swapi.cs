// Stand-in for the storage node vendor's SDK (namespace swx): the types that Server hands out and
// the licence file reader. The real SDK and the nodes can't be had here; see Server.cs.
namespace swx
{
    public static class swapi
    {
        public const string ImageFileType = "Image file";
        public const string HaImageType = "HA Image";

        public enum SectorSize { _512 = 512 }

        public enum CacheMode { NONE, BATTERY_BACKED_WRITE_BACK, WRITE_BACK, READ_CACHE }

        public enum HaNodeType { HA_STORAGE_NODE }

        public enum HaFailoverType { HA_FOB_SERVER_AUTO }

        public enum HaSyncType { SYNC_TYPE_REGULAR }

        public enum TypeSyncJournal { SYNC_JOURNAL_DISABLED, SYNC_JOURNAL_HDD }

        public enum TypeSyncStrategy { FULL_SYNC, FAST_CHANGE_TRACKING }

        public enum HaSyncStatus
        {
            HA_SYNC_STATUS_SYNCHRONIZED = 1,
            HA_SYNC_STATUS_SYNCHRONIZING = 2,
            HA_SYNC_STATUS_NOT_SYNCHRONIZED = 3
        }

        public class Device
        {
            public string id;
            public string name;
            public string serialId;
            public string type;
            public CacheMode cacheMode;
            public ulong cacheSize;
            public int scsiLun;
            public SectorSize logicalSector;
            public uint sizeHigh;
            public uint sizeLow;
            public int state;
        }

        public class ImgDevice : Device
        {
            public string file;
        }

        public class HaDevice : Device
        {
            public string header;
            public string targetName;
            public uint partnersCount;
            public HaSyncStatus syncStatus;
            public int syncPercent;
            public int syncTrafficShare;
            public int autosyncPriority;
            public bool waitingAutosync;
            public ulong syncTimeEstim;
            // Hosts of the other copies of this device.
            internal string[] partners = [];
        }

        public class Target
        {
            public string id;
            public string name;
            public string alias;
            public string[] devices = [];
        }

        public class HaPartnerParams
        {
            public string addr;
            public HaNodeType type;
            public string channels;
        }

        public class HaPartner
        {
            public string addr;
            public HaSyncStatus syncStatus;
        }

        public class HaSettingsSyncJournal
        {
            public TypeSyncJournal typeJournal;
            public TypeSyncStrategy typeStrategy;
            public string pathDir;
        }

        public class License
        {
            public int id;
            public int type;
            public bool free;
            public int activeCount;
            public string[] plugins;
            public string[] pluginsUnlim;
            public string machineId;
            public ulong maxStorageMB;
            public string org;
            public int servers;
            public string expDate;
        }

        public class LicenseFileInfo
        {
            public Dictionary<string, int> flags;
        }

        public class VersionInfo
        {
            public string version;
            public int build;
        }

        public class SystemInfo
        {
            public ulong ramAvailMB;
        }

        public class NetInterface
        {
            public string ip;
        }

        public class DiskSize
        {
            public ulong total;
            public ulong free;
        }

        /// <summary>
        /// The stand-in's licence file is plain text, one key=value a line; flags takes the values
        /// that are integers. A missing file or a line without '=' fails.
        /// </summary>
        public static void ReadLicenseFile(string path, bool provideChecksum, out LicenseFileInfo info)
        {
            info = new LicenseFileInfo
            {
                flags = ReadKeyValues(path)
                    .Where(p => int.TryParse(p.Value, out _))
                    .ToDictionary(p => p.Key, p => int.Parse(p.Value))
            };
        }

        internal static Dictionary<string, string> ReadKeyValues(string path)
        {
            var values = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
            {
                var at = line.IndexOf('=');
                if (at <= 0)
                    throw new FormatException($"Malformed licence file '{path}': '{line}'");
                values[line[..at].Trim()] = line[(at + 1)..].Trim();
            }
            return values;
        }
    }
}
