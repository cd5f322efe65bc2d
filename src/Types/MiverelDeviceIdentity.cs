/*
 * Immutable name-and-serial pair that identifies the device for the extend and shrink operations.
 */
namespace Miverel.PowershellClient.Types
{
    public class MiverelDeviceIdentity
    {
        public readonly string DeviceName;
        public readonly string DeviceSerial;

        public MiverelDeviceIdentity(string name, string serial)
        {
            DeviceName = name;
            DeviceSerial = serial;
        }
    }
}
