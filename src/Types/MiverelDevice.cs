/*
 * Describes one storage device as read from JSON with Newtonsoft.Json. The JSON field File maps to
 * FilePath, and the three decimal sizes go through DecimalConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StarStack.Utils.Serialization;

namespace Miverel.PowershellClient.Types
{
    public class MiverelDevice
    {
        [JsonProperty("File")]
        public string FilePath { get; set; }

        public string Name { get; set; }

        public string DeviceId { get; set; }

        [JsonConverter(typeof(DecimalConverter))]
        public decimal Size { get; set; }

        public string DeviceLUN { get; set; }

        /// <summary>
        /// Nullable, so a missing or null JSON value stays null instead of becoming 0; the same
        /// applies to the other int? members.
        /// </summary>
        public int? SyncPercent { get; set; }

        public bool? IsWaitingAutosync { get; set; }

        public string DeviceType { get; set; }

		[JsonConverter(typeof(DecimalConverter))]
        public decimal SectorSize { get; set; }

        public int? State { get; set; }

        public string SerialId { get; set; }

        /// <summary>
        /// Carries the value the targets script adds: 1 for an image file, partner count plus one
        /// for an HA Image.
        /// </summary>
        public int ReplicationFactor { get; set; }

        public string OwnerStorageId { get; set; }

        public int? SyncStatus { get; set; }

        public int? SyncTrafficShare { get; set; }

        public string EstimatedTime { get; set; }

        public int? WaitAutosynch { get; set; }

        public string CacheMode { get; set; }

        [JsonConverter(typeof(DecimalConverter))]
        public decimal CacheSize { get; set; }
    }
}
