using Norrovia.Core;
using Norrovia.Environment;
using Norrovia.Security.UserManagement;
using System;
using System.Collections.Generic;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Base class for consent management classes for subjects.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public abstract class SubjectConsentService<TKey> where TKey : IConvertible, IComparable
    {
        /// <summary>
        /// Shared by both subject types; rows are told apart by SubjectType together with the
        /// subject key.
        /// </summary>
        internal ConsentService ConsentService { get; }
        internal string SubjectType { get; }
        internal SubjectConsentService(ConsentService consentService, string subjectType)
        {
            ConsentService = consentService;
            SubjectType = subjectType;
        }

        /// <summary>
        /// Gets a list of all consents of the current subject.
        /// </summary>
        /// <returns></returns>
        public ICollection<Consent> GetConsents()
        {
            var subjectId = GetCurrentSubjectId();
            return GetConsents(subjectId);
        }

        /// <summary>
        /// Gets a list of all consents for the specified subject.
        /// </summary>
        /// <returns></returns>
        public ICollection<Consent> GetConsents(TKey subjectId)
        {
            var result = new List<Consent>();
            // Keys are stored as text, so int user ids and string visitor ids both go through this
            // conversion before any lookup.
            string subjectKey = Converter.ToString(subjectId);
            // A default key (0 for the user service, null for the visitor service) or a key that
            // converts to blank text means no identifiable subject, so an empty list is returned
            // instead of querying.
            if (!object.Equals(default(TKey), subjectId) && !string.IsNullOrWhiteSpace(subjectKey))
            {
                result.AddRange(ConsentService.GetConsentsBySubject(subjectKey, SubjectType));
            }
            return result;
        }

        /// <summary>
        /// Gets a consent of the current subject.
        /// </summary>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public Consent GetConsent(string activityId)
        {
            var subjectId = GetCurrentSubjectId();
            return GetConsent(activityId, subjectId);
        }

        /// <summary>
        /// Gets a consent of the specified subject.
        /// </summary>
        /// <param name="activityId"></param>
        /// <param name="subjectId"></param>
        /// <returns></returns>
        public Consent GetConsent(string activityId, TKey subjectId)
        {
            Consent consent = null;
            string subjectKey = Converter.ToString(subjectId);
            // A blank activity id or an unidentifiable subject returns null rather than throwing.
            if (!string.IsNullOrWhiteSpace(activityId))
            {
                if (!object.Equals(default(TKey), subjectId) && !string.IsNullOrWhiteSpace(subjectKey))
                {
                    consent = ConsentService.GetConsentById(activityId, subjectKey, SubjectType);
                }
            }
            return consent;
        }

        /// <summary>
        /// Gives a consent of the current subject.
        /// </summary>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public void GiveConsent(string activityId)
        {
            var subjectId = GetCurrentSubjectId();
            GiveConsent(activityId, subjectId);
        }

        /// <summary>
        /// Gives a consent of the specified subject.
        /// </summary>
        /// <param name="activityId"></param>
        /// <param name="subjectId"></param>
        /// <returns></returns>
        public void GiveConsent(string activityId, TKey subjectId)
        {
            string subjectKey = Converter.ToString(subjectId);
            if (!string.IsNullOrWhiteSpace(activityId))
            {
                // Without an activity or an identifiable subject the call silently does nothing,
                // so anonymous callers never create rows keyed on a default id.
                if (!object.Equals(default(TKey), subjectId) && !string.IsNullOrWhiteSpace(subjectKey))
                {
                    // Request details are read from the current context, so this overload needs an
                    // active request even when the subject id is passed explicitly.
                    ConsentService.GiveConsent(activityId, subjectKey, SubjectType, ConsentRequestInfo.FromRequest(Context.Current.Request));
                }
            }
        }

        /// <summary>
        /// Withdraws a consent of the current subject.
        /// </summary>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public void WithdrawConsent(string activityId)
        {
            var subjectId = GetCurrentSubjectId();
            WithdrawConsent(activityId, subjectId);
        }

        /// <summary>
        /// Withdraws a consent of the specified subject.
        /// </summary>
        /// <param name="activityId"></param>
        /// <param name="subjectId"></param>
        /// <returns></returns>
        public void WithdrawConsent(string activityId, TKey subjectId)
        {
            string subjectKey = Converter.ToString(subjectId);
            if (!string.IsNullOrWhiteSpace(activityId))
            {
                if (!object.Equals(default(TKey), subjectId) && !string.IsNullOrWhiteSpace(subjectKey))
                {
                    // As with giving, withdrawal records details of the current request and is
                    // skipped for a blank activity or subject.
                    ConsentService.WithdrawConsent(activityId, subjectKey, SubjectType, ConsentRequestInfo.FromRequest(Context.Current.Request));
                }
            }
        }

        /// <summary>
        /// Checks if user gave consent to activity.
        /// </summary>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public bool IsConsentGiven(string activityId)
        {
            var subjectId = GetCurrentSubjectId();
            return IsConsentGiven(activityId, subjectId);
        }

        /// <summary>
        /// Checks if user gave consent to activity.
        /// </summary>
        /// <param name="activityId"></param>
        /// <param name="subjectId"></param>
        /// <returns></returns>
        public bool IsConsentGiven(string activityId, TKey subjectId)
        {
            var consent = GetConsent(activityId, subjectId);
            // A missing consent and a withdrawn one both count as not given.
            return consent?.Status == ConsentStatus.Given;
        }

        /// <summary>
        /// Returns current subject id.
        /// </summary>
        /// <returns></returns>
        protected abstract TKey GetCurrentSubjectId();
    }

    /// <summary>
    /// Subject consent service for extranet user.
    /// </summary>
    public class UserSubjectConsentService : SubjectConsentService<int>
    {
        /// <summary>
        /// The "User" subject type keys these rows; changing it would orphan consents already
        /// stored.
        /// </summary>
        internal UserSubjectConsentService(ConsentService consentService) : base(consentService, "User")
        { }

        /// <summary>
        /// An id of 0 means no logged-in user, and the base class then skips every lookup and
        /// change.
        /// </summary>
        protected override int GetCurrentSubjectId() => User.GetCurrentExtranetUserId();
    }

    /// <summary>
    /// Subject consent service for visitor.
    /// </summary>
    public class VisitorSubjectConsentService : SubjectConsentService<string>
    {
        internal VisitorSubjectConsentService(ConsentService consentService) : base(consentService, "Visitor")
        { }

        protected override string GetCurrentSubjectId()
        {
            // A visitor without this cookie or its VisitorId value yields null, which the base
            // class treats as no subject.
            var cookie = CookieManager.GetCookie("Norrovia");
            return cookie?["VisitorId"];
        }
    }
}
