namespace Utils
{
    /// <summary>
    /// The tier a licence is sold at. Free is the default: options are narrowed
    /// (see DraraVia.Services.FreeTier) unless an active licence says otherwise.
    /// </summary>
    public enum LicenceTier
    {
        Free,
        Team
    }
}
