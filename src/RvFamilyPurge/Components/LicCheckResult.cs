/*
 * Lists the outcomes a licence check can report, from a valid licence through the specific
 * failures.
 */
namespace RvFamilyPurge.Components
{
    public enum LicCheckResult
    {
        Valid,
        FirstRun,
        TrialExpired,
        NotFound,
        Expired,
        WrongDomain,
        WrongVersion,
        NoFreeNetworkLicense,
        NoFreeSingleLicense,
        HardwareChanged,
        NoInternet,
        Unknown
    }
}
