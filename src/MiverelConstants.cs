/*
 * Holds the device-type strings that the targets script compares DeviceType against, plus the
 * success and failure response words.
 */
namespace Miverel.PowershellClient
{
    public class MiverelConstants
    {
        public const string MiverelDeviceTypeImageFile = "Image file";
        public const string MiverelDeviceTypeHAImage = "HA Image";

        public const string SuccessResponseMessage = "success";
        public const string OperationFailedResponseMessage = "failed";
    }
}
