using System.Collections.Generic;
using Norrovia.Caching;
using Norrovia.Core;
using Norrovia.DataProcessing.Notifications;
using Norrovia.Extensibility.Notifications;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Provides consent services. <see cref="Consent"/>
    /// </summary>
    public class ConsentService
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsentService"/> class.
        /// </summary>
        public ConsentService()
        {
            this.Repository = new ConsentRepository();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsentService"/> class with the specified repository.
        /// </summary>
        /// <param name="repository">
        /// The repository.
        /// </param>
        internal ConsentService(ConsentRepository repository)
        {
            Ensure.Argument.NotNull(repository, nameof(repository));

            this.Repository = repository;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the repository.
        /// </summary>
        /// <value>
        /// The repository.
        /// </value>
        internal ConsentRepository Repository { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Gets all consents.
        /// </summary>
        /// <returns>A consent collection.</returns>
        public IEnumerable<Consent> GetConsents()
        {
            return this.Repository.GetAll();
        }

        /// <summary>
        /// Returns a collection of consents for the specified consenter identifier.
        /// </summary>
        /// <param name="subjectId">The consenter identifier.</param>
        /// <param name="subjectType">The consenter type.</param>
        /// <returns>A collection of consents.</returns>
        public IEnumerable<Consent> GetConsentsBySubject(string subjectId, string subjectType)
        {
            Ensure.Argument.NotNullOrEmpty(subjectId, nameof(subjectId));
            Ensure.Argument.NotNullOrEmpty(subjectType, nameof(subjectType));

            return this.Repository.GetBySubject(subjectId, subjectType);
        }

        /// <summary>
        /// Returns a collection of consent given for the specified activity.
        /// </summary>
        /// <param name="activityId">The activity identifier.</param>
        /// <returns>A collection of given consents.</returns>
        public IEnumerable<Consent> GetConsentsByActivity(string activityId)
        {
            Ensure.Argument.NotNullOrEmpty(activityId, nameof(activityId));

            return this.Repository.GetByActivity(activityId);
        }

        /// <summary>
        /// Returns consent by activity, consenter identifier and consenter type.
        /// </summary>
        /// <param name="activityId">The activity identifier.</param>
        /// <param name="subjectId">The consenter identifier.</param>
        /// <param name="subjectType">The consenter type.</param>
        /// <returns>The consent for the specified activity and consenter; otherwise a new consent.</returns>
        public Consent GetConsentById(string activityId, string subjectId, string subjectType)
        {
            Ensure.Argument.NotNullOrEmpty(activityId, nameof(activityId));
            Ensure.Argument.NotNullOrEmpty(subjectId, nameof(subjectId));
            Ensure.Argument.NotNullOrEmpty(subjectType, nameof(subjectType));

            Consent consent = null;

            string key = GetCacheKey(activityId, subjectId, subjectType);
            // The cache is tried first, so a consent written by another process stays hidden until
            // this entry is replaced or removed.
            if (!Cache.Current.TryGet(key, out consent))
            {
                consent = this.Repository.GetById(activityId, subjectId, subjectType);
                // New consent is can't mapped to repository until default status will be changed
                if (consent == null)
                {
                    // A consent with no row is returned as a transient object with status None,
                    // not null. That result is cached as well, so repeated lookups skip the
                    // database.
                    consent = new Consent(activityId, subjectId, subjectType) { Status = ConsentStatus.None };
                }

                // Consent always has not null value because consnet can be ste only to Given or Withdrawn statuses and as result cache is not empty
                if (consent != null)
                {
                    Cache.Current.Set(key, consent);
                }
            }

            return consent;
        }

        /// <summary>
        /// Updates consent with the Given status.
        /// </summary>
        /// <param name="activityId">The activity identifier.</param>
        /// <param name="subjectId">The consenter identifier.</param>
        /// <param name="subjectType">The consenter type.</param>
        /// <param name="requestInfo">Request information.</param>
        /// <returns>The consent for the activity and consenter.</returns>
        /// <exception cref="System.ArgumentNullException">$"{nameof(activityId)}</exception>
        public Consent GiveConsent(string activityId, string subjectId, string subjectType, ConsentRequestInfo requestInfo)
        {
            Consent consent = ChangeConsentStatus(activityId, subjectId, subjectType, ConsentStatus.Given, requestInfo);
            // Notification is sent only after the save succeeds; if the save throws, subscribers
            // are never notified.
            NotificationManager.Notify(ConsentNotification.Given, new ConsentNotificationArgs(consent));
            return consent;
        }

        /// <summary>
        /// Update consent with the Withdrawn status.
        /// </summary>
        /// <param name="activityId">The activity identifier.</param>
        /// <param name="subjectId">The consenter identifier.</param>
        /// <param name="subjectType">The consenter type.</param>
        /// <param name="requestInfo">Request information.</param>
        /// <returns>The consent for the activity and consenter.</returns>
        public Consent WithdrawConsent(string activityId, string subjectId, string subjectType, ConsentRequestInfo requestInfo)
        {
            Consent consent = ChangeConsentStatus(activityId, subjectId, subjectType, ConsentStatus.Withdrawn, requestInfo);
            NotificationManager.Notify(ConsentNotification.Withdrawn, new ConsentNotificationArgs(consent));
            return consent;
        }

        /// <summary>
        /// Deletes consent by activity id, consenter id and type.
        /// </summary>
        /// <param name="activityId">The activity identifier.</param>
        /// <param name="subjectId">The consenter identifier.</param>
        /// <param name="subjectType">The consenter type.</param>
        public void DeleteConsent(string activityId, string subjectId, string subjectType)
        {
            Ensure.Argument.NotNullOrEmpty(activityId, nameof(activityId));
            Ensure.Argument.NotNullOrEmpty(subjectId, nameof(subjectId));
            Ensure.Argument.NotNullOrEmpty(subjectType, nameof(subjectType));

            // The row is deleted before the cache entry is removed; the next GetConsentById then
            // returns a fresh None consent.
            this.Repository.Delete(activityId, subjectId, subjectType);

            string key = GetCacheKey(activityId, subjectId, subjectType);
            Cache.Current.Remove(key);
        }

        /// <summary>
        /// Returns a collection of consents using pagination.
        /// </summary>
        /// <param name="searchText">The search criteria.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The number of items per page.</param>
        /// <param name="orderBy">Sorting expression.</param>
        /// <returns>A collection of consents.</returns>
        public IEnumerable<Consent> GetConsentsByPage(string searchText, int pageNumber, int pageSize, string orderBy)
        {
            return Repository.GetConsentsByPage(searchText,pageNumber, pageSize, orderBy);
        }

        /// <summary>
        /// Gets found consents count.
        /// </summary>
        /// <param name="searchText">The search criteria.</param>
        /// <returns> Action result </returns>
        public int GetFoundConsentsCount(string searchText)
        {
            return Repository.GetFoundConsentsCount(searchText);
        }

        #endregion

        #region Implementation

        private Consent ChangeConsentStatus(string activityId, string subjectId, string subjectType, ConsentStatus status, ConsentRequestInfo requestInfo)
        {
            Ensure.Argument.NotNullOrEmpty(activityId, nameof(activityId));
            Ensure.Argument.NotNullOrEmpty(subjectId, nameof(subjectId));
            Ensure.Argument.NotNullOrEmpty(subjectType, nameof(subjectType));

            // This may return the cached instance, which is then changed in place below. Other
            // holders of that reference see the new status.
            Consent consent = GetConsentById(activityId, subjectId, subjectType);
            if (consent == null)
            {
                consent = new Consent(activityId, subjectId, subjectType);
            }

            // A second GiveConsent call on an already given consent still saves again and sends
            // another notification.
            consent.Status = status;
            consent.RequestInfo = requestInfo;

            this.SaveConsent(consent);

            return consent;
        }

        private void SaveConsent(Consent consent)
        {
            Ensure.Argument.NotNull(consent, nameof(consent));

            // The entry is removed before saving, so a failed save leaves no unsaved status in the
            // cache.
            string key = GetCacheKey(consent.ActivityId, consent.SubjectId, consent.SubjectType);
            Cache.Current.Remove(key);

            // Save refreshes UpdatedDate and Checksum on this same object, so the cached copy
            // carries the values that were stored.
            this.Repository.Save(consent);
            Cache.Current.Set(key, consent);
        }

        private static string GetCacheKey(string activityId, string subjectId, string subjectType)
        {
            // The first two parts are prefixed with their length, so identifiers that contain "_"
            // cannot produce the same key for different triples.
            return "DataProcessingConsent_" + activityId.Length + "_" + activityId + "_" + subjectId.Length + "_" + subjectId + "_" + subjectType;
        }

        #endregion
    }
}
