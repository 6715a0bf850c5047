using Utils;

namespace WebApplication1.Stdio;

/// <summary>
/// Returns an inactive licence state so UI tests can exercise the licence-lapsed
/// code path without needing a real JWT. Activated via PGCOMPARE_TEST_LICENCE=inactive.
/// </summary>
internal sealed class AlwaysInactiveLicenceService : ILicenceService
{
    /// <summary>
    /// Expiry is one day before the first use of the type, so it is always in the past.
    /// </summary>
    private static readonly LicenceInfo _inactive = new()
    {
        LicenceActive        = false,
        Tier                 = LicenceTier.Free,
        LicenceType          = "subscription",
        Status               = "inactive",
        UserEmail            = "test@example.com",
        MachineId            = "test-machine",
        LicenceJwt           = "test-jwt",
        LicenceDaysRemaining = -1,
        LicenceExpiry        = DateTime.UtcNow.AddDays(-1),
    };

    public LicenceInfo GetLicenceInfo() => _inactive;
    public void Save(string licenceJwt) { }
    public void Clear() { }
    public void SetDevLicence() { }
    /// <summary>
    /// Both checks reject every token, matching the lapsed state above.
    /// </summary>
    public bool VerifySignature(string licenceJwt) => false;
    public bool VerifyMachineIdentifier(string licenceJwt) => false;
}
