/*
 * Holds a storage node's license details and derives a coarse license category from them. Setting
 * LicenseType maps it through ConvertLicenseTypeToGeneral and caches the result. The
 * GeneralLicenseType getter, however, uses that cached value only to detect Unlicensed; otherwise
 * it decides from ExpirationDate and LicenseFree. Because the mapping reads LicenceNotInstalled at
 * the moment LicenseType is assigned, LicenceNotInstalled must be set first.
 */
namespace Miverel.PowershellClient.Types
{
    public class MiverelStorageNodeLicense
    {
        //to fill with another default value use constructor
        public int ActiveLicenseCount { get; set; } = -1;
        public bool LicenceNotInstalled { get; set; }
        public string LicenseID { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string UserName { get; set; }
        public string Organization { get; set; }
        public string MachineID { get; set; }
        public int TrialDaysLeft { get; set; }
        public long MaxStorageCapacityBytes { get; set; }
        public int ServersPerLicense { get; set; }
        public string LicensedPlugins { get; set; }
        public bool LicenseFree { get; set; }

        private LicenseTypeEnum _licenseType;
        public LicenseTypeEnum LicenseType
        {
            get { return _licenseType; }
            set
            {
                // The category is computed from the current LicenceNotInstalled value; changing
                // that flag later does not update the cached category unless LicenseType is
                // assigned again.
                var generalLicenseType = ConvertLicenseTypeToGeneral(value);
                _licenseType = value;
                _generalLicenseType = generalLicenseType;
            }
        }
        /// <summary>
        /// Stays at the enum's default until LicenseType is first assigned.
        /// </summary>
        private GeneralLicenseType _generalLicenseType;

        /// <summary>
        /// Unlicensed when LicenseType stored it (no licence installed). Otherwise an expiration
        /// date always means Trial, whatever LicenseType holds. Without one, LicenseFree alone
        /// chooses between Free and Paid.
        /// </summary>
        public GeneralLicenseType GeneralLicenseType
        {
            get
            {
                // Other cached categories are ignored here; for example EntUnlim maps to Paid, yet
                // with an ExpirationDate set the getter reports Trial.
                if (_generalLicenseType == GeneralLicenseType.Unlicensed)
                {
                    return GeneralLicenseType.Unlicensed;
                }
                if (ExpirationDate.HasValue)
                {
                    return GeneralLicenseType.Trial;
                }
                if (!LicenseFree)
                {
                    return GeneralLicenseType.Paid;
                }
                return GeneralLicenseType.Free;
            }
        }
        public string UnlimitedPlugins { get; set; }
        public string ProductName { get; set; }

        /// <summary>
        /// LicenceNotInstalled overrides the type entirely; otherwise each listed free edition maps
        /// to Free, the limited and core trial editions to Trial, and every other value, including
        /// unlisted ones, falls to Paid.
        /// </summary>
        private GeneralLicenseType ConvertLicenseTypeToGeneral(LicenseTypeEnum licenseType)
        {
            if (LicenceNotInstalled)
            {
                return GeneralLicenseType.Unlicensed;
            }
            switch (licenseType)
            {
                case LicenseTypeEnum.Free:
                case LicenseTypeEnum.NativeSanFree:
                case LicenseTypeEnum.HaForHyperVFree:
                case LicenseTypeEnum.HaForEsxiFree:
                case LicenseTypeEnum.HaForHyperVVMFree:
                case LicenseTypeEnum.Ha2Free:
                case LicenseTypeEnum.CoreFree:
                case LicenseTypeEnum.HaVirtualSanFree:
                case LicenseTypeEnum.VsaFreeStandalone:
                    return GeneralLicenseType.Free;
                case LicenseTypeEnum.EntLim:
                case LicenseTypeEnum.EntHaLim:
                case LicenseTypeEnum.CoreTrial:
                    return GeneralLicenseType.Trial;
                case LicenseTypeEnum.Server:
                case LicenseTypeEnum.VTL:
                case LicenseTypeEnum.EntUnlim:
                case LicenseTypeEnum.EntHaUnlim:
                case LicenseTypeEnum.Custom:
                case LicenseTypeEnum.Unlim:
                case LicenseTypeEnum.HaNativeSan:
                case LicenseTypeEnum.HaForHyperV:
                case LicenseTypeEnum.HaForEsxi:
                case LicenseTypeEnum.HaPlusAsyncReplica:
                case LicenseTypeEnum.VTLOnly:
                case LicenseTypeEnum.VsaForEsx:
                case LicenseTypeEnum.VtlWasabi:
                case LicenseTypeEnum.VtlB2:
                case LicenseTypeEnum.TapeRedirector:
                case LicenseTypeEnum.NvmfInitiatorCom:
                    return GeneralLicenseType.Paid;
                default:
                    return GeneralLicenseType.Paid;
            }
        }
    }
}
