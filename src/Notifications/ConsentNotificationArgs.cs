using Norrovia.Extensibility.Notifications;

namespace Norrovia.DataProcessing.Notifications
{
    /// <summary>
    /// The notification arguments for consent handling events.
    /// </summary>
    public class ConsentNotificationArgs : NotificationArgs
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsentNotificationArgs"/> class.
        /// </summary>
        /// <param name="consent">The consent.</param>
        public ConsentNotificationArgs(Consent consent)
        {
            // Handlers for the Given and Withdrawn notification codes read the affected consent
            // from this property; it cannot be replaced after construction.
            Consent = consent;
        }

        /// <summary>
        /// The <see cref="Consent"/> object for the notification.
        /// </summary>
        public Consent Consent { get; }
    }
}
