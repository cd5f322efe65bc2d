/*
 * Lists three device cache modes; NONE is zero, the default enum value.
 */
namespace Miverel.PowershellClient.Types
{
    public enum MiverelDeviceCacheMode
    {
        NONE = 0,
        WB = 1,
        WT = 2
    }
}
