/*
 * Holds just a partner count, like the script's Partners.Count.
 */
namespace Miverel.PowershellClient.Types
{
    public class MiverelDevicePartners
    {
        public int Count { get; set; }
    }
}
