/*
 * Checks that ConsentManager's user, visitor and email subjects record consents under the current
 * request's identity, separately from each other, and store nothing when there is no identity.
 * Each test opens a request through Platform.BeginRequest, then acts and asserts through the
 * shared manager.
 */
using System;
using Norrovia.Security.UserManagement;
using Xunit;

namespace Norrovia.DataProcessing.Tests
{
    public class SubjectTests
    {
        private readonly ConsentManager manager = ConsentManager.Current;

        /// <summary>
        /// xUnit makes a new instance for each test, so the updates run before each test.
        /// </summary>
        public SubjectTests()
        {
            Platform.ApplyUpdates();
        }

        [Fact]
        public void CurrentUserVisitorAndEmailGiveAndWithdrawTheirOwnConsents()
        {
            var activityId = Platform.NewId();
            var userId = new Random().Next(1, int.MaxValue);
            var email = Platform.NewId() + "@example.com";
            var visitorId = Platform.NewId();
            // The user, email and visitor ids give all three subjects an identity.
            Platform.BeginRequest(new LimitedUser { Id = userId, Email = email }, visitorId);

            manager.User.GiveConsent(activityId);
            manager.Visitor.GiveConsent(activityId);
            manager.Email.GiveConsent(activityId);
            // Only the visitor withdraws, and the checks below show the user's consent to the same
            // activity is untouched.
            manager.Visitor.WithdrawConsent(activityId);

            Assert.True(manager.User.IsConsentGiven(activityId));
            Assert.False(manager.Visitor.IsConsentGiven(activityId));
            Assert.Equal(ConsentStatus.Withdrawn, manager.Visitor.GetConsent(activityId, visitorId).Status);
            Assert.Equal(email, Assert.Single(manager.Email.GetConsents()).SubjectId);
            Assert.Equal(userId.ToString(), manager.User.GetConsent(activityId).SubjectId);

            // This request has no user, so the calls below pass the subject explicitly.
            Platform.BeginRequest();
            Assert.True(manager.Email.IsConsentGiven(activityId, email));
            manager.User.WithdrawConsent(activityId, userId);
            Assert.Equal(ConsentStatus.Withdrawn, Assert.Single(manager.User.GetConsents(userId)).Status);
        }

        [Fact]
        public void WithoutASubjectNothingIsStoredOrFound()
        {
            var activityId = Platform.NewId();
            Platform.BeginRequest();
            manager.User.GiveConsent(activityId);
            manager.Visitor.GiveConsent(activityId);
            manager.Email.GiveConsent(activityId);
            Assert.False(manager.User.IsConsentGiven(activityId));
            Assert.Empty(manager.Visitor.GetConsents());

            // A plain User with no email set leaves the email subject without an identity.
            Platform.BeginRequest(new User { Id = new Random().Next(1, int.MaxValue) });
            manager.Email.GiveConsent(activityId);
            Assert.False(manager.Email.IsConsentGiven(activityId));

            Assert.Empty(new ConsentService().GetConsentsByActivity(activityId));
        }
    }
}
