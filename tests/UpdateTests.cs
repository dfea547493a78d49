/*
 * Drops both tables, runs Platform.ApplyUpdates twice with an activity saved in between, and
 * checks that both tables exist and the saved activity is still found once.
 */
using Xunit;

namespace Norrovia.DataProcessing.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void UpdatesMakeBothTablesOnceAndKeepTheirRowsWhenAppliedAgain()
        {
            Platform.Sql("DROP TABLE IF EXISTS DataProcessingConsent, DataProcessingActivity");

            Platform.ApplyUpdates();
            var name = Platform.NewId();
            new ActivityService().SaveActivity(new Activity(name));
            Platform.ApplyUpdates();

            // COUNT(*) is compared as a long.
            Assert.Equal(2L, Platform.Sql("SELECT COUNT(*) FROM information_schema.tables WHERE table_name IN ({0}, {1})", "dataprocessingactivity", "dataprocessingconsent"));
            Assert.Equal(1, new ActivityService().GetFoundActivitiesCount(name));
        }
    }
}
