/*
 * Result of GetLicenseFileInfo: the license type as a bare integer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Miverel.PowershellClient.Types;

public class LicenseFileInfo
{
    public int LicenseType { get; set; }
}
