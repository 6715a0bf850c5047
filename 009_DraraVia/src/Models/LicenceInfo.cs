/*
 * Holds licence state as plain settable properties with no logic of their own: whether it is
 * active, its type and expiry, the days remaining, identity fields and a token string.
 */
using System;

namespace DraraVia.Models
{
    public class LicenceInfo
    {
        public bool LicenceActive { get; set; }
        public string? LicenceType { get; set; }
        public string? MachineId { get; set; }
        public string? UserEmail { get; set; }
        public DateTime LicenceExpiry { get; set; }
        public int LicenceDaysRemaining { get; set; }

        public string? LicenceJwt { get; set; }

        public string? Status { get; set; }
    }
}
