/*
 * Lists four general license categories; Unlicensed is zero, so an unset value reads as
 * Unlicensed.
 */
namespace Miverel.PowershellClient.Types
{
    public enum GeneralLicenseType
    {
        Unlicensed = 0,
        Free = 1,
        Trial = 2,
        Paid = 3
    }
}
