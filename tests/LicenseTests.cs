/*
 * Tests licence handling end to end: each test writes key=value licence files, installs or removes
 * them on a newly declared node, and reads the outcome back through GetStorageNodeLicenceInfo, so
 * each read reflects the last change on that node; GetLicenseFileInfo is checked on files alone.
 */
using Miverel.PowershellClient.Types;

namespace Miverel.PowershellClient.Tests;

public class LicenseTests : StandInNodes
{
    [Fact]
    public void SetLicense_InstallsTheFile_AndLicenceInfoReadsIt()
    {
        var node = Declare(1)[0];
        var file = WriteFile("license.txt", "id=1001", "LicenseType=19", "free=false", "activeCount=2", "plugins=HA, Cache",
            "machineId=M-1", "maxStorageMB=2048", "org=Example Org", "servers=3", "expDate=2022-06-22 20:00:00");

        Assert.True(Client.SetLicense(null, Auth, node, file));
        var license = Client.GetStorageNodeLicenceInfo(null, Auth, node);

        Assert.False(license.LicenceNotInstalled);
        Assert.Equal("1001", license.LicenseID);
        Assert.Equal(LicenseTypeEnum.CoreTrial, license.LicenseType);
        Assert.Equal(2, license.ActiveLicenseCount);
        // The comma-separated plugin list comes back joined by single spaces.
        Assert.Equal("HA Cache", license.LicensedPlugins);
        Assert.Equal("M-1", license.MachineID);
        // Megabytes become bytes: 2048 times 1048576.
        Assert.Equal(2048L * 1048576, license.MaxStorageCapacityBytes);
        Assert.Equal("Example Org", license.Organization);
        Assert.Equal(3, license.ServersPerLicense);
        // Only the day of the expiry is expected back; the time of day given in the file is
        // dropped.
        Assert.Equal(new DateTime(2022, 6, 22), license.ExpirationDate);
    }

    [Fact]
    public void RemoveLicense_LeavesTheNodeWithoutLicence()
    {
        var node = Declare(1)[0];
        Client.SetLicense(null, Auth, node, WriteFile("license.txt", "id=7", "LicenseType=6", "plugins=HA"));

        Assert.True(Client.RemoveLicense(null, Auth, node));
        var license = Client.GetStorageNodeLicenceInfo(null, Auth, node);

        // After removal the optional fields read as null rather than keeping the removed licence's
        // values.
        Assert.True(license.LicenceNotInstalled);
        Assert.Null(license.LicenseID);
        Assert.Null(license.LicensedPlugins);
        Assert.Null(license.ExpirationDate);
    }

    [Fact]
    public void GetLicenseFileInfo_ReadsTheType_AndAFileWithoutTypeGivesNull()
    {
        Assert.Equal(6, Client.GetLicenseFileInfo(WriteFile("typed.txt", "org=Example Org", "LicenseType=6")).LicenseType);
        // A file with no LicenseType line yields null, not an object.
        Assert.Null(Client.GetLicenseFileInfo(WriteFile("untyped.txt", "org=Example Org")));
    }

    [Fact]
    public void GeneralLicenseType_FollowsTheInstalledLicence()
    {
        var node = Declare(1)[0];
        GeneralLicenseType General() => Client.GetStorageNodeLicenceInfo(null, Auth, node).GeneralLicenseType;

        // Type 6 reads as Paid with no expiry and as Trial once expDate is present, so the expiry
        // decides between them.
        Assert.Equal(GeneralLicenseType.Unlicensed, General());
        Client.SetLicense(null, Auth, node, WriteFile("paid.txt", "id=1", "LicenseType=6"));
        Assert.Equal(GeneralLicenseType.Paid, General());
        Client.SetLicense(null, Auth, node, WriteFile("trial.txt", "id=2", "LicenseType=6", "expDate=2022-06-22 20:00:00"));
        Assert.Equal(GeneralLicenseType.Trial, General());
        Client.RemoveLicense(null, Auth, node);
        Assert.Equal(GeneralLicenseType.Unlicensed, General());
    }
}
