namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Provides constants for consent status.
    /// </summary>
    public enum ConsentStatus
    {
        /// <summary>
        /// Consent action isn't performed.
        /// </summary>
        None = 0,

        /// <summary>
        /// Consent action Given.
        /// </summary>
        Given = 1,

        /// <summary>
        /// Consent action Withdrawn.
        /// </summary>
        Withdrawn = 2
    }
}
