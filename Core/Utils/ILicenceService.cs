namespace Utils
{
    /// <summary>
    /// Licence key storage and checks. The dispatcher's LicenceSet calls VerifySignature before
    /// Save, and sends a blank key to Clear.
    /// </summary>
    public interface ILicenceService
    {
        /// <summary>
        /// The licence's current state. Called on every gated request, so implementations cache it.
        /// </summary>
        LicenceInfo GetLicenceInfo();

        /// <summary>
        /// Stores a licence key (a JWT issued by the licensing server) for this machine.
        /// </summary>
        void Save(string licenceJwt);

        /// <summary>
        /// Removes the stored licence key.
        /// </summary>
        void Clear();

        /// <summary>
        /// Development builds only. Makes no licence active.
        /// </summary>
        void SetDevLicence();

        /// <summary>
        /// True when the licence key carries a valid signature from the licensing server.
        /// </summary>
        bool VerifySignature(string licenceJwt);

        /// <summary>
        /// True when the licence key is activated for this machine.
        /// </summary>
        bool VerifyMachineIdentifier(string licenceJwt);
    }
}
