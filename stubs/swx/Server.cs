// Stand-in for the storage node vendor's SDK (class Server) and for the storage nodes themselves,
// which can't be had here. Nodes live in memory in this process, keyed by host (the address up to
// ':'), so every Server to the same host sees the same state. DeclareNode, which only the stand-in
// has, declares a node; image files are real, sparse files in the node's storage pool folder.
using System.Net.NetworkInformation;
using static swx.swapi;

namespace swx
{
    public class Server : IDisposable
    {
        private class Node
        {
            public string Host, Login, Password, StoragePool;
            public List<Device> Devices = new();
            public List<Target> Targets = new();
            public License License;
        }

        // Every node's state is read and changed under a lock on this dictionary.
        private static readonly Dictionary<string, Node> Nodes = new();
        private static int _lastId;
        private readonly Node _node;

        /// <summary>
        /// Stand-in only: declares a node that a Server can then connect to.
        /// </summary>
        public static void DeclareNode(string host, string login, string password, string storagePool)
        {
            lock (Nodes)
                Nodes[host] = new Node { Host = host, Login = login, Password = password, StoragePool = storagePool };
        }

        public Server(string address, string login, string password)
        {
            lock (Nodes)
            {
                if (!Nodes.TryGetValue(HostOf(address), out _node))
                    throw new IOException($"Connection to '{address}' could not be established");
                if (_node.Login != login || _node.Password != password)
                    throw new UnauthorizedAccessException("Command rejected by the server: wrong login or password");
            }
        }

        public void Dispose()
        {
        }

        public License License
        {
            get { lock (Nodes) return _node.License; }
        }

        public VersionInfo VersionInfo
        {
            get
            {
                var version = typeof(Server).Assembly.GetName().Version;
                return new VersionInfo { version = version.ToString(2), build = version.Build };
            }
        }

        public SystemInfo SystemInfo
        {
            get
            {
                // SystemInfo, NetInterfaces and GetDiskSize all read the machine running this
                // process, SystemInfo through the Linux /proc/meminfo file, so every declared node
                // reports the same values rather than those of the node at its address.
                var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemAvailable:"));
                var kb = ulong.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
                return new SystemInfo { ramAvailMB = kb / 1024 };
            }
        }

        public NetInterface[] NetInterfaces =>
            NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Select(a => new NetInterface { ip = a.Address.ToString() })
                .ToArray();

        public string StoragePool
        {
            get { lock (Nodes) return _node.StoragePool; }
            set
            {
                if (!Directory.Exists(value))
                    throw new DirectoryNotFoundException($"Storage pool folder '{value}' does not exist");
                lock (Nodes) _node.StoragePool = value;
            }
        }

        public DiskSize GetDiskSize(string path)
        {
            var drive = new DriveInfo(path);
            return new DiskSize { total = (ulong)drive.TotalSize, free = (ulong)drive.AvailableFreeSpace };
        }

        public Device[] Devices
        {
            get { lock (Nodes) return _node.Devices.ToArray(); }
        }

        public Target[] Targets
        {
            get { lock (Nodes) return _node.Targets.ToArray(); }
        }

        public Device CreateImageFileDevice(ulong size, string name, string path, SectorSize sectorSize, CacheMode cacheMode, ulong cacheSize)
        {
            lock (Nodes)
            {
                if (_node.Devices.Any(d => d.name == name))
                    throw new InvalidOperationException($"Device '{name}' already exists");
                var device = new ImgDevice
                {
                    id = NextId("device"),
                    name = name,
                    serialId = NextId("SN"),
                    type = ImageFileType,
                    file = CreateImage(string.IsNullOrEmpty(path) ? _node.StoragePool : path, name, size),
                    cacheMode = cacheMode,
                    cacheSize = cacheSize,
                    logicalSector = sectorSize
                };
                SetSize(device, size);
                _node.Devices.Add(device);
                return device;
            }
        }

        public void ResizeDevice(string name, ulong size)
        {
            lock (Nodes)
            {
                var device = FindDevice(_node, name);
                using (var image = new FileStream(FileOf(device), FileMode.Open))
                    image.SetLength((long)size);
                SetSize(device, size);
            }
        }

        public void RemoveDevice(string name, bool completely, bool force)
        {
            lock (Nodes)
            {
                var device = FindDevice(_node, name);
                _node.Devices.Remove(device);
                foreach (var target in _node.Targets)
                    target.devices = target.devices.Where(d => d != name).ToArray();
                if (completely)
                    File.Delete(FileOf(device));
            }
        }

        public Target CreateTarget(string name)
        {
            lock (Nodes)
                return AddTarget(_node, Iqn(_node, name), name);
        }

        public void AttachDevice(string targetAlias, string deviceName)
        {
            lock (Nodes)
            {
                var target = _node.Targets.FirstOrDefault(t => t.alias == targetAlias)
                    ?? throw new InvalidOperationException($"Target '{targetAlias}' not found");
                FindDevice(_node, deviceName);
                target.devices = target.devices.Append(deviceName).ToArray();
            }
        }

        public void RemoveTarget(string name, bool force)
        {
            lock (Nodes)
                _node.Targets.Remove(FindTarget(name));
        }

        /// <summary>
        /// Initiators connected to the target: none, as nothing here is an initiator.
        /// </summary>
        public string[] GetTargetSessions(string name)
        {
            lock (Nodes)
                FindTarget(name);
            return [];
        }

        /// <summary>
        /// Turns the image device of that name into an HA device, and makes a copy of it, with a
        /// target, on the node of each partner handed in.
        /// </summary>
        public HaDevice CreateHaDevice(string name, string targetName, string targetAlias, HaNodeType nodeType,
            HaFailoverType failoverStrategy, string channels, HaSettingsSyncJournal syncJournal,
            HaPartnerParams[] firstHAPartner, HaSyncType syncType, string poolName, Action<int> progressReport)
        {
            lock (Nodes)
            {
                var image = FindDevice(_node, name) as ImgDevice
                    ?? throw new InvalidOperationException($"Device '{name}' is not an image file device");
                var nodes = new[] { _node }.Concat((firstHAPartner ?? []).Select(p =>
                    Nodes.GetValueOrDefault(HostOf(p.addr))
                    ?? throw new IOException($"Partner '{p.addr}' could not be reached"))).ToList();
                var size = (ulong)image.sizeHigh << 32 | image.sizeLow;

                _node.Devices.Remove(image);
                HaDevice main = null;
                foreach (var node in nodes)
                {
                    var ha = new HaDevice
                    {
                        id = node == _node ? image.id : NextId("device"),
                        name = name,
                        serialId = image.serialId,
                        type = HaImageType,
                        header = node == _node ? image.file : CreateImage(node.StoragePool, name, size),
                        targetName = node == _node && targetName != null ? targetName : Iqn(node, name),
                        cacheMode = image.cacheMode,
                        cacheSize = image.cacheSize,
                        logicalSector = image.logicalSector,
                        partnersCount = (uint)nodes.Count - 1,
                        partners = nodes.Where(n => n != node).Select(n => n.Host).ToArray(),
                        syncStatus = HaSyncStatus.HA_SYNC_STATUS_SYNCHRONIZED
                    };
                    SetSize(ha, size);
                    node.Devices.Add(ha);
                    AddTarget(node, ha.targetName, node == _node && targetAlias != null ? targetAlias : name).devices = [name];
                    main ??= ha;
                }
                return main;
            }
        }

        public HaPartner[] GetHaPartners(string name)
        {
            lock (Nodes)
            {
                var device = FindDevice(_node, name) as HaDevice
                    ?? throw new InvalidOperationException($"Device '{name}' is not an HA device");
                return device.partners.Select(host => new HaPartner
                {
                    addr = host,
                    syncStatus = Nodes.TryGetValue(host, out var node) && node.Devices.FirstOrDefault(d => d.name == name) is HaDevice copy
                        ? copy.syncStatus
                        : HaSyncStatus.HA_SYNC_STATUS_NOT_SYNCHRONIZED
                }).ToArray();
            }
        }

        public void SetLicense(string path)
        {
            var values = ReadKeyValues(path);
            string Text(string key) => values.GetValueOrDefault(key);
            int Number(string key) => int.Parse(Text(key) ?? "0");
            string[] List(string key) => (Text(key) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            var license = new License
            {
                id = Number("id"),
                type = Number("LicenseType"),
                free = bool.Parse(Text("free") ?? "false"),
                activeCount = Number("activeCount"),
                plugins = List("plugins"),
                pluginsUnlim = List("pluginsUnlim"),
                machineId = Text("machineId"),
                maxStorageMB = ulong.Parse(Text("maxStorageMB") ?? "0"),
                org = Text("org"),
                servers = Number("servers"),
                expDate = Text("expDate")
            };
            lock (Nodes) _node.License = license;
        }

        public void RemoveLicense()
        {
            lock (Nodes) _node.License = null;
        }

        private static string HostOf(string address) => address.Split(':')[0];

        private static string NextId(string prefix) => $"{prefix}{Interlocked.Increment(ref _lastId):D8}";

        private static string Iqn(Node node, string name) => $"iqn.2026-01.swx.stand-in:{node.Host}-{name}".ToLowerInvariant();

        private static string FileOf(Device device) => device is HaDevice ha ? ha.header : ((ImgDevice)device).file;

        private static void SetSize(Device device, ulong size)
        {
            device.sizeHigh = (uint)(size >> 32);
            device.sizeLow = (uint)size;
        }

        private static string CreateImage(string folder, string name, ulong size)
        {
            var file = Path.Combine(folder, name + ".img");
            using (var image = new FileStream(file, FileMode.CreateNew))
                image.SetLength((long)size);
            return file;
        }

        private static Device FindDevice(Node node, string name) =>
            node.Devices.FirstOrDefault(d => d.name == name)
            ?? throw new InvalidOperationException($"Device '{name}' not found on '{node.Host}'");

        private Target FindTarget(string name) =>
            _node.Targets.FirstOrDefault(t => t.name == name)
            ?? throw new InvalidOperationException($"Target '{name}' not found");

        private static Target AddTarget(Node node, string name, string alias)
        {
            if (node.Targets.Any(t => t.name == name || t.alias == alias))
                throw new InvalidOperationException($"Target '{alias}' already exists");
            var target = new Target { id = NextId("target"), name = name, alias = alias };
            node.Targets.Add(target);
            return target;
        }
    }
}
