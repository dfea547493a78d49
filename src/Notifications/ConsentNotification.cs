namespace Norrovia.DataProcessing.Notifications
{
    /// <summary>
    /// Provides DataProcessing notification codes.
    /// </summary>
    public sealed class ConsentNotification
    {
        /// <summary>
        /// This notification is sent when consent was given.
        /// </summary>
        public const string Given = "DWN_DATAPROCESSING_CONSENT_GIVEN";

        /// <summary>
        /// This notification is sent when consent was withdrawn.
        /// </summary>
        public const string Withdrawn = "DWN_DATAPROCESSING_CONSENT_WITHDRAWN";
    }
}
