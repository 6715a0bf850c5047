// STAND-IN. This is not the vendor's licensing client. The real LicensingClient talks to the
// vendor's licensing server (signature checks and machine activations), which can't be had here.
// This stand-in always refuses: every signature is invalid and every activation is refused, with
// a status saying so. So no licence is ever active through it: the backend answers
// "Licence not active" on gated routes and `pgc license` refuses activation.
// It holds no key and contacts nothing.

namespace Utils
{
    /// <summary>
    /// Stand-in for the vendor's licensing server client. Always refuses.
    /// </summary>
    public class LicensingClient
    {
        private readonly string m_BaseUrl;

        public LicensingClient(string baseUrl)
        {
            m_BaseUrl = baseUrl ?? string.Empty;
        }

        /// <summary>
        /// Always false: the stand-in has no key to check a signature with.
        /// </summary>
        public bool VerifySignature(string licenceJwt)
        {
            return false;
        }

        /// <summary>
        /// Asks whether the licence key is activated for the machine. The stand-in always refuses.
        /// </summary>
        public LicenceInfo CheckActivation(string licenceJwt, string machineId)
        {
            return new LicenceInfo
            {
                LicenceActive = false,
                Tier = LicenceTier.Free,
                MachineId = machineId,
                Status = "Licence inactive: activation refused. This build's licensing client is a stand-in " +
                         "for the vendor's licensing server client (" + m_BaseUrl + ") and refuses every licence."
            };
        }
    }
}
