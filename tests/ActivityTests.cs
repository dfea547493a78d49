/*
 * Tests saving, reading, paging and searching activities through ActivityService and
 * ConsentManager.Current against the database. Each test instance applies the module's updates in
 * its constructor, and every name starts with a fresh Platform.NewId, so rows left by other tests
 * or runs don't match the ids or search prefixes being asserted.
 */
using System;
using System.Linq;
using Xunit;

namespace Norrovia.DataProcessing.Tests
{
    public class ActivityTests
    {
        private readonly ActivityService service = new ActivityService();

        public ActivityTests()
        {
            Platform.ApplyUpdates();
        }

        [Fact]
        public void SavedActivityIsFoundUpdatedAndDeleted()
        {
            var activity = new Activity(Platform.NewId(), "Monthly news");
            service.SaveActivity(activity);
            Assert.False(string.IsNullOrEmpty(activity.Id));
            Assert.Equal(activity.Name, ConsentManager.Current.GetActivity(activity.Id).Name);

            // Kept from before the rename so the second save can be shown to keep CreatedDate and
            // advance UpdatedDate; the strict greater-than needs the clock to move between the two
            // saves.
            var saved = service.GetActivities().Single(a => a.Id == activity.Id);
            activity.Name = Platform.NewId();
            service.SaveActivity(activity);
            var updated = ConsentManager.Current.GetActivities().Single(a => a.Id == activity.Id);
            Assert.Equal(activity.Name, updated.Name);
            Assert.Equal("Monthly news", updated.Description);
            Assert.Equal(saved.CreatedDate, updated.CreatedDate);
            Assert.True(updated.UpdatedDate > saved.UpdatedDate);

            service.DeleteActivity(activity.Id);
            Assert.Null(service.GetActivityById(activity.Id));
            Assert.DoesNotContain(service.GetActivities(), a => a.Id == activity.Id);
        }

        [Fact]
        public void PagesFollowTheOrderAndFallBackToNewestFirstForAnInvalidOrder()
        {
            var search = Platform.NewId();
            foreach (var name in new[] { "b", "c", "a" })
            {
                service.SaveActivity(new Activity(search + name));
            }

            // Saved in the order b, c, a: an ascending sort gives a, b on page 1 and c alone on
            // page 2, while "(ActivityName)" is expected to be rejected and fall back to newest
            // first, which is a, c, b.
            Assert.Equal(new[] { "a", "b" }, Names(service.GetActivitiesByPage(search, 1, 2, "[ActivityName] ASC"), search));
            Assert.Equal(new[] { "c" }, Names(service.GetActivitiesByPage(search, 2, 2, "ActivityName"), search));
            Assert.Equal(new[] { "a", "c", "b" }, Names(service.GetActivitiesByPage(search, 1, 5, "(ActivityName)"), search));
            Assert.Equal(3, service.GetFoundActivitiesCount(search));
        }

        [Fact]
        public void SearchFindsQuotesAndPercentSignsAsTheyAre()
        {
            var search = Platform.NewId();
            service.SaveActivity(new Activity(search + " 50% off for O'Brien"));
            service.SaveActivity(new Activity(search + " 500 off for O'Brien"));

            // As a LIKE wildcard the percent sign would also match "500 off for O'Brien", so the
            // single result shows the search text, quote included, is matched as it is.
            var found = service.GetActivitiesByPage(search + " 50% off for O'", 1, 10, null);

            Assert.Equal(search + " 50% off for O'Brien", Assert.Single(found).Name);
            Assert.Equal(1, service.GetFoundActivitiesCount(search + " 50% off for O'"));
        }

        [Fact]
        public void EmptyNameOrIdThrows()
        {
            Assert.Throws<ArgumentNullException>("name", () => new Activity(""));
            Assert.Throws<ArgumentNullException>("id", () => service.GetActivityById(""));
        }

        private static string[] Names(System.Collections.Generic.IEnumerable<Activity> activities, string search)
        {
            return activities.Select(a => a.Name.Substring(search.Length)).ToArray();
        }
    }
}
