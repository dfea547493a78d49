/*
 * Tests ConsentService against the database: storing, withdrawing, reading, paging, deleting and
 * checksumming consents, and the notifications each change sends. The constructor applies the
 * module's updates, each test uses fresh subject or activity ids from Platform.NewId, and
 * Platform.BeginRequest sets the current request whose URL and host address the stored request
 * info is expected to carry. Some tests write rows with Platform.Sql, going round the service, to
 * see how it handles data it did not write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrovia.DataProcessing.Notifications;
using Norrovia.Extensibility.Notifications;
using Xunit;

namespace Norrovia.DataProcessing.Tests
{
    public class ConsentTests
    {
        private readonly ConsentService service = new ConsentService();

        public ConsentTests()
        {
            Platform.ApplyUpdates();
        }

        [Fact]
        public void GivenAndWithdrawnConsentsAreStoredAndNotified()
        {
            var subject = Platform.NewId();
            var notified = new List<string>();
            foreach (var code in new[] { ConsentNotification.Given, ConsentNotification.Withdrawn })
            {
                // NotificationManager keeps its subscribers in a static list with no way to
                // unsubscribe, so handlers from earlier tests stay subscribed; checking the
                // subject keeps only this test's consents.
                NotificationManager.Subscribe(code, args =>
                {
                    var consent = ((ConsentNotificationArgs)args).Consent;
                    if (consent.SubjectId == subject)
                    {
                        notified.Add(code + " " + consent.Status);
                    }
                });
            }

            var info = ConsentRequestInfo.FromRequest(Platform.BeginRequest());
            service.GiveConsent("activity", subject, "User", info);
            var given = Assert.Single(service.GetConsentsBySubject(subject, "User"));
            Assert.Equal(ConsentStatus.Given, given.Status);
            Assert.Equal("https://shop.example/privacy", given.RequestInfo.Url);
            Assert.Equal("198.51.100.7", given.RequestInfo.UserHostAddress);
            Assert.Equal(ConsentChecksum.CalculateChecksum(given), given.Checksum);

            service.WithdrawConsent("activity", subject, "User", info);
            // Still a single row: withdrawing is expected to change the stored consent's status,
            // not add a second record.
            Assert.Equal(ConsentStatus.Withdrawn, Assert.Single(service.GetConsentsBySubject(subject, "User")).Status);
            Assert.Equal(new[] { ConsentNotification.Given + " Given", ConsentNotification.Withdrawn + " Withdrawn" }, notified);
        }

        [Fact]
        public void ConsentReadsNoneUntilGivenAndAfterDeletion()
        {
            var activityId = Platform.NewId();
            // A consent never given reads back as an object with status None rather than null.
            Assert.Equal(ConsentStatus.None, service.GetConsentById(activityId, "7", "User").Status);
            Assert.Empty(service.GetConsentsByActivity(activityId));

            service.GiveConsent(activityId, "7", "User", ConsentRequestInfo.FromRequest(Platform.BeginRequest()));
            Assert.Equal(ConsentStatus.Given, service.GetConsentById(activityId, "7", "User").Status);
            Assert.Equal("7", Assert.Single(service.GetConsentsByActivity(activityId)).SubjectId);
            Assert.Contains(service.GetConsents(), c => c.ActivityId == activityId);

            service.DeleteConsent(activityId, "7", "User");
            Assert.Equal(ConsentStatus.None, service.GetConsentById(activityId, "7", "User").Status);
            Assert.Empty(service.GetConsentsByActivity(activityId));
        }

        [Fact]
        public void ConsentPagesFollowTheOrderAndTheCountMatchesTheSearch()
        {
            var search = Platform.NewId();
            var info = ConsentRequestInfo.FromRequest(Platform.BeginRequest());
            foreach (var subject in new[] { "b", "c", "a" })
            {
                service.GiveConsent("activity", search + subject, "Visitor", info);
            }

            // Ordered c, b, a by descending subject, page 2 of size 2 holds only a, while the
            // count still covers all three.
            var second = service.GetConsentsByPage(search, 2, 2, "ConsentSubjectId DESC");

            Assert.Equal(search + "a", Assert.Single(second).SubjectId);
            Assert.Equal(3, service.GetFoundConsentsCount(search));
        }

        [Fact]
        public void StoredChecksumValidatesAndAnAlteredConsentFails()
        {
            var subject = Platform.NewId();
            service.GiveConsent("activity", subject, "Email", ConsentRequestInfo.FromRequest(Platform.BeginRequest()));
            Assert.True(ConsentChecksum.ValidateChecksum(Stored(subject)));

            // Changing the status directly leaves the stored checksum as computed for Given, so
            // validation must fail.
            Platform.Sql("UPDATE DataProcessingConsent SET ConsentStatus = {0} WHERE ConsentSubjectId = {1}", (int)ConsentStatus.Withdrawn, subject);
            Assert.False(ConsentChecksum.ValidateChecksum(Stored(subject)));

            // With the status restored, the checksum column alone differs from what the service
            // wrote, and validation is still expected to fail.
            Platform.Sql("UPDATE DataProcessingConsent SET ConsentStatus = {0}, ConsentChecksum = {1} WHERE ConsentSubjectId = {2}", (int)ConsentStatus.Given, "", subject);
            Assert.False(ConsentChecksum.ValidateChecksum(Stored(subject)));
        }

        [Fact]
        public void ConsentGivenOverARowStoredElsewhereKeepsItsCreatedDateAndValidates()
        {
            var subject = Platform.NewId();
            Assert.Equal(ConsentStatus.None, service.GetConsentById("activity", subject, "Email").Status);
            var created = new DateTime(2020, 1, 2, 3, 4, 5);
            // CommandBuilder turns both {4} placeholders into @p4, so one value fills both dates;
            // the row sets no checksum or request info, as if written elsewhere.
            Platform.Sql("INSERT INTO DataProcessingConsent (ConsentActivityId, ConsentSubjectId, ConsentSubjectType, ConsentStatus, ConsentCreatedDate, ConsentUpdatedDate) VALUES ({0}, {1}, {2}, {3}, {4}, {4})", "activity", subject, "Email", (int)ConsentStatus.Withdrawn, created);

            service.GiveConsent("activity", subject, "Email", ConsentRequestInfo.FromRequest(Platform.BeginRequest()));

            var stored = Stored(subject);
            Assert.Equal(created, stored.CreatedDate);
            // Giving consent over that row must keep its created date yet store a checksum that
            // matches the updated values.
            Assert.True(ConsentChecksum.ValidateChecksum(stored));
        }

        [Fact]
        public void AConsentThatFailsToSaveKeepsItsStoredStatus()
        {
            // Longer than the subject column, so the save fails.
            var subject = new string('v', 256);
            Assert.Equal(ConsentStatus.None, service.GetConsentById("activity", subject, "Visitor").Status);

            // ThrowsAny accepts whichever exception type the failed save raises; the reread shows
            // it left no consent stored.
            Assert.ThrowsAny<Exception>(() => service.GiveConsent("activity", subject, "Visitor", ConsentRequestInfo.FromRequest(Platform.BeginRequest())));

            Assert.Equal(ConsentStatus.None, service.GetConsentById("activity", subject, "Visitor").Status);
        }

        /// <summary>
        /// Reads the single consent of an Email subject, the type these checksum tests give.
        /// </summary>
        private Consent Stored(string subject)
        {
            return Assert.Single(service.GetConsentsBySubject(subject, "Email"));
        }
    }
}
