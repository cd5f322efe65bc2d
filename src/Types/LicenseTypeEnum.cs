namespace Miverel.PowershellClient.Types
{
    /// <summary>
    /// Numbers are explicit and contiguous from 0 to 27; add new kinds with the next free number
    /// rather than renumbering, because stored or transmitted integers would then map to a
    /// different licence.
    /// </summary>
    public enum LicenseTypeEnum
    {
        Free = 0,          // Free serwer
        Server = 1,        // Server serwer
        VTL = 2,           // serwer z licencja na OpenVTL
        EntLim = 3,        // serwer L4 z limita-tami
        EntUnlim = 4,      // serwer L4
        EntHaLim = 5,      // HA z limitami
        EntHaUnlim = 6,    // HA bez limitow
        Custom = 7,        // Serwer z custom license
        Unlim = 8,         // HA unlimited
        NativeSanFree = 9,        // Native SAN Free
        HaNativeSan = 10,          // HA Native SAN
        HaForHyperVFree = 11,     // HA for Hyper-V Free
        HaForHyperV = 12,         // HA for Hyper-V
        HaForEsxiFree = 13,       // HA for ESXi Free
        HaForEsxi = 14,           // HA for ESXi
        HaPlusAsyncReplica = 15,  // HA with Async Replica
        HaForHyperVVMFree = 16,   // HA for Hyper-V VM Free
        Ha2Free  = 17,            // HA2 Free
        CoreFree = 18,            // CoreFree for RAID Storages
        CoreTrial = 19,           // Core Trial
        VTLOnly = 20,             // VTLOnly
        VsaForEsx = 21,           // VSA for ESXi
        HaVirtualSanFree = 22,    // HA Virtual Free
        VtlWasabi = 23,           // VTL Wasabi
        VtlB2 = 24,               // VTL B2
        TapeRedirector = 25,      // Tape Redirector
        VsaFreeStandalone = 26,   // VSA Free Standalone
        NvmfInitiatorCom = 27,    // NVMf/TCP Initiator
    }
}
