using Utils;

namespace WebApplication1.Stdio;

/// <summary>
/// Test-mode licence service. Always returns an active licence so UI tests
/// can exercise the full experience without contacting the licensing server.
/// Opt-in via PGCOMPARE_TEST_MODE=1 or PGCOMPARE_TEST_LICENCE=active.
/// </summary>
internal sealed class AlwaysActiveLicenceService : ILicenceService
{
    /// <summary>
    /// Built once when the type is first used, so the expiry is fixed at that moment and does not
    /// move. Every call returns this same shared instance.
    /// </summary>
    private static readonly LicenceInfo _active = new()
    {
        LicenceActive        = true,
        Tier                 = LicenceTier.Team,
        LicenceType          = "subscription",
        Status               = "active",
        UserEmail            = "test@example.com",
        MachineId            = "test-machine",
        LicenceJwt           = "test-jwt",
        LicenceDaysRemaining = 365,
        LicenceExpiry        = DateTime.UtcNow.AddDays(365),
    };

    public LicenceInfo GetLicenceInfo() => _active;
    public void Save(string licenceJwt) { }
    public void Clear() { }
    public void SetDevLicence() { }
    /// <summary>
    /// Both checks accept any token, so no real licence is needed.
    /// </summary>
    public bool VerifySignature(string licenceJwt) => true;
    public bool VerifyMachineIdentifier(string licenceJwt) => true;
}
