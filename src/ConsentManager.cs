using System;
using System.Collections.Generic;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Provides consent management services.
    /// </summary>
    public class ConsentManager
    {
        /// <summary>
        /// Lazy construction creates a single instance on first access, and Lazy's default mode
        /// makes that creation thread-safe.
        /// </summary>
        private static readonly Lazy<ConsentManager> instance = new Lazy<ConsentManager>(() => { return new ConsentManager(); });

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsentManager"/> class.
        /// </summary>
        private ConsentManager()
        {
            this.ActivityService = new ActivityService();
            // All three subject services share one ConsentService, and therefore one repository.
            var consentService = new ConsentService();
            this.User = new UserSubjectConsentService(consentService);
            this.Visitor = new VisitorSubjectConsentService(consentService);
            this.Email = new EmailSubjectConsentService(consentService);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Retrieves application's instance.
        /// </summary>
        /// <returns>The instance</returns>
        public static ConsentManager Current
        {
            get
            {
                return instance.Value;
            }
        }

        internal ActivityService ActivityService { get; }

        #endregion

        #region Subject Consent Services

        /// <summary>
        /// Gets the <see cref="Consent"/> service for the current user.
        /// </summary>
        /// <value>
        /// A service for the current user.
        /// </value>
        public UserSubjectConsentService User { get; }

        /// <summary>
        /// Gets the <see cref="Consent"/> service for the current visitor.
        /// </summary>
        /// <value>
        /// A service for the current visitor.
        /// </value>
        public VisitorSubjectConsentService Visitor { get; }

        /// <summary>
        /// Gets the <see cref="Consent"/> service for the current email.
        /// </summary>
        /// <value>
        /// A service for the email.
        /// </value>
        public EmailSubjectConsentService Email { get; }
        #endregion

        /// <summary>
        /// Returns <see cref="Activity"/> by its identifier.
        /// </summary>
        /// <param name="activityId">
        /// The activity identifier.
        /// </param>
        /// <returns>
        /// The activity with specified <paramref name="activityId" />; otherwise null.
        /// </returns>
        public Activity GetActivity(string activityId)
        {
            return this.ActivityService.GetActivityById(activityId);
        }

        /// <summary>
        /// Gets all activities.
        /// </summary>
        /// <returns>
        /// A collection of activities.
        /// </returns>
        public ICollection<Activity> GetActivities()
        {
            // Copies the results into a list so callers get a collection with a count rather than
            // a lazily enumerated sequence.
            var activities = new List<Activity>();
            activities.AddRange(this.ActivityService.GetActivities());
            return activities;
        }

    }
}
