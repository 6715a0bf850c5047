/*
 * Checks that a LicenceService, given a licensing client on an unused local port and a file in a
 * new temp folder, stays free and inactive after saving an unsigned token and after SetDevLicence,
 * and that Clear deletes the stored file.
 */
using Utils;
using Xunit;

namespace Tests;

public class LicenceTests
{
    [Fact]
    public void ActivationIsRefusedAndTheLicenceStaysInactive()
    {
        var file = Path.Combine(Path.GetTempPath(), "pgc-licence-" + Guid.NewGuid().ToString("N"), "licence.dat");
        var service = new LicenceService(new LicensingClient("http://localhost:1/"), file);

        var before = service.GetLicenceInfo();
        Assert.False(before.LicenceActive);
        Assert.Equal(LicenceTier.Free, before.Tier);

        service.Save("header.payload.signature");
        Assert.False(service.VerifySignature("header.payload.signature"));
        var after = service.GetLicenceInfo();
        Assert.False(after.LicenceActive);
        Assert.False(string.IsNullOrEmpty(after.Status));

        service.SetDevLicence();
        Assert.False(service.GetLicenceInfo().LicenceActive);

        service.Clear();
        Assert.False(File.Exists(file));
    }
}
