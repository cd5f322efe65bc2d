/*
 * Returned by AddDiskDevice: the device's name, serial and size, with size read through
 * DecimalConverter. It also holds a collection of connection configs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using StarStack.Utils.Serialization;

namespace Miverel.PowershellClient.Types
{
    public class MiverelDeviceInfo
    {
        public string DeviceName { get; set; }

        public string DeviceSerial { get; set; }

		[JsonConverter(typeof(DecimalConverter))]
		public decimal DeviceSize { get; set; }

        public ICollection<MiverelDeviceConnectionConfig> DevicesConnectionConfig { get; set; }
    }
}
