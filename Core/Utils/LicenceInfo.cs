using System;

namespace Utils
{
    /// <summary>
    /// The state of this machine's licence, as answered by GET /api/licence and shown by `pgc license`.
    /// </summary>
    public class LicenceInfo
    {
        public bool LicenceActive { get; set; }
        public LicenceTier Tier { get; set; }
        public string? LicenceType { get; set; }
        public string? MachineId { get; set; }
        public string? UserEmail { get; set; }
        public DateTime LicenceExpiry { get; set; }
        public int LicenceDaysRemaining { get; set; }

        public string? LicenceJwt { get; set; }

        public string? Status { get; set; }
    }
}
