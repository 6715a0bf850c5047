using Utils;

namespace DraraVia.Services
{
    /// <summary>
    /// Helpers for narrowing the API surface served under a Free-tier licence.
    /// </summary>
    public static class FreeTier
    {
        /// <summary>
        /// True when the licence is on the free tier.
        /// </summary>
        public static bool RestrictsOptions(Utils.ILicenceService licence)
            => licence.GetLicenceInfo().Tier == LicenceTier.Free;
    }
}
