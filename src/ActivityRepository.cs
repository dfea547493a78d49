/*
 * Reads and writes Activity rows in the DataProcessingActivity table by building SQL text with
 * CommandBuilder and running it through the static Database helper. Every read path turns rows
 * into Activity objects through the private Read method, so a column added to the table must be
 * added to each SELECT list and to Read. Save chooses between UPDATE and INSERT only by whether
 * the activity already has an Id. The paged query and the count query share GetSearchCondition, so
 * a page and its total cover the same rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Norrovia.Data;
using Norrovia.Core;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Provides access to persisted activities.
    /// </summary>
    internal class ActivityRepository
    {
        #region Methods

        /// <summary>
        /// Returns <see cref="Activity"/> by its identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier.
        /// </param>
        /// <returns>The activity with specified <paramref name="id" />; otherwise null.</returns>
        public virtual Activity GetById(string id)
        {
            // Stays null when no row has this id, which is the not-found result callers check for.
            Activity activity = null;

            var commands = new CommandBuilder();
            commands.Add("SELECT ActivityId, ActivityName, ActivityDescription, ActivityCreatedDate, ActivityUpdatedDate FROM [DataProcessingActivity]");
            commands.Add("WHERE ActivityId = {0}", id);
            using (var data = Database.CreateDataReader(commands))
            {
                // Only the first row is read; any further rows with the same id are ignored.
                if (data.Read())
                {
                    activity = this.Read(data);
                }
            }

            return activity;
        }

        /// <summary>
        /// Gets all available activities.
        /// </summary>
        /// <returns>A collection of the available activities</returns>
        public virtual IEnumerable<Activity> GetAll()
        {
            var activities = new List<Activity>();
            var commands = new CommandBuilder();

            commands.Add("SELECT ActivityId, ActivityName, ActivityDescription, ActivityCreatedDate, ActivityUpdatedDate FROM [DataProcessingActivity]");

            using (var data = Database.CreateDataReader(commands))
            {
                while (data.Read())
                {
                    var activity = this.Read(data);
                    activities.Add(activity);
                }
            }

            return activities;
        }

        /// <summary>
        /// Saves the specified activity.
        /// </summary>
        /// <param name="activity">
        /// The activity to save.
        /// </param>
        public virtual void Save(Activity activity)
        {
            
            CommandBuilder commands;
            // A non-empty Id means the activity was stored before; activities made with the public
            // constructors have no Id until this method sets one.
            if (!string.IsNullOrEmpty(activity.Id))
            {
                // The new time is set on the object as well as in the row, so the caller sees the
                // stored value; CreatedDate is left out of the UPDATE and keeps its value.
                activity.UpdatedDate = DateTime.Now;
                commands = new CommandBuilder();
                commands.Add("UPDATE [DataProcessingActivity] SET");
                commands.Add("ActivityName = {0}, ", activity.Name);
                commands.Add("ActivityDescription = {0}, ", activity.Description);
                commands.Add("ActivityUpdatedDate = {0} ", activity.UpdatedDate);
                commands.Add("WHERE ActivityId = {0}", activity.Id);
                Database.ExecuteNonQuery(commands);
            }
            else
            {
                // The Id is written onto the passed object before the INSERT, so the caller can
                // use it once Save returns. Both dates come from the object, which sets them when
                // it is constructed.
                activity.Id = Guid.NewGuid().ToString();

                commands = new CommandBuilder();
                commands.Add("INSERT INTO [DataProcessingActivity] (ActivityId, ActivityName, ActivityDescription, ActivityCreatedDate, ActivityUpdatedDate)");
                commands.Add("VALUES ({0}, {1}, {2}, {3}, {4})", activity.Id, activity.Name, activity.Description, activity.CreatedDate, activity.UpdatedDate);
                Database.ExecuteNonQuery(commands);
            }
        }

        /// <summary>
        /// Removes the specified activity.
        /// </summary>
        /// <param name="id">
        /// The activity identifier.
        /// </param>
        public virtual void Delete(string id)
        {
            var commands = new CommandBuilder();
            commands.Add("DELETE FROM [DataProcessingActivity]");
            commands.Add("WHERE [ActivityId] = {0}", id);
            Database.ExecuteNonQuery(commands);
        }

        /// <summary>
        /// Gets activities by page.
        /// </summary>
        /// <param name="searchText">Search text or null</param>
        /// <param name="pageNumber">Page index</param>
        /// <param name="pageSize">Items per page</param>
        /// <param name="orderBy">Sorting expression or null (it's sql statement)</param>
        /// <returns>A collection of <see cref="Activity"/></returns>
        public virtual IEnumerable<Activity> GetActivitiesByPage(string searchText, int pageNumber, int pageSize, string orderBy)
        {
            var activities = new List<Activity>();
            // orderBy is concatenated into the SQL text rather than passed as a value, so an empty
            // expression or one that IsValidOrderBy rejects falls back to newest first.
            if (string.IsNullOrEmpty(orderBy) || !IsValidOrderBy(orderBy))
            {
                orderBy = "ActivityCreatedDate DESC";
            }

            var commands = new CommandBuilder();
            commands.Add(" WITH Activities AS ");
            // ROW_NUMBER numbers the filtered rows in the requested order, and the outer query
            // keeps one page of them.
            commands.Add("(SELECT ROW_NUMBER() OVER(ORDER BY "+ orderBy + ") AS RowNumber,");
            commands.Add("ActivityId, ActivityName, ActivityDescription, ActivityCreatedDate, ActivityUpdatedDate FROM [DataProcessingActivity] ");
            if (!string.IsNullOrEmpty(searchText))
            {
                commands.Add("WHERE ");
                commands.Add(GetSearchCondition(searchText));
            }
            // Pages are 1-based: pageNumber 3 with pageSize 10 gives rows 21 to 30, and pageNumber
            // 0 gives -9 to 0, which matches nothing.
            commands.Add(") SELECT * FROM Activities WHERE RowNumber BETWEEN {0} AND {1} ORDER BY RowNumber", (pageNumber - 1) * pageSize + 1, pageNumber * pageSize);
            
            using (var data = Database.CreateDataReader(commands))
            {
                while (data.Read())
                {
                    var activity = this.Read(data);
                    activities.Add(activity);
                }
            }

            return activities;
        }

        /// <summary>
        /// Gets found activities count.
        /// </summary>
        /// <param name="searchText">Search text or null</param>
        /// <returns>Found activities count</returns>
        public virtual int GetFoundActivitiesCount(string searchText)
        {
            var commands = new CommandBuilder();
            commands.Add("SELECT COUNT(ActivityId) FROM [DataProcessingActivity]");
            if (!string.IsNullOrEmpty(searchText))
            {
                commands.Add("WHERE");
                commands.Add(GetSearchCondition(searchText));
            }

            // Uses the same search condition as GetActivitiesByPage, so the total fits the pages
            // it returns.
            return Converter.ToInt32(Database.ExecuteScalar(commands));
        }

        #endregion

        #region Retrieval

        /// <summary>
        /// The constructor checks ActivityName with Ensure.Argument.NotNullOrEmpty, and the
        /// initializer replaces the constructor's current-time dates with the stored ones.
        /// </summary>
        private Activity Read(IDataRecord record)
        {
            var id = Converter.ToString(record["ActivityId"]);
            var name = Converter.ToString(record["ActivityName"]);
            var description = Converter.ToString(record["ActivityDescription"]);

            var activity = new Activity(name, description)
            {
                Id = id,
                CreatedDate = Converter.ToDateTime(record["ActivityCreatedDate"]),
                UpdatedDate = Converter.ToDateTime(record["ActivityUpdatedDate"])
            };
            
            return activity;
        }

        private string GetSearchCondition(string searchText)
        {
            StringBuilder stringSearch = new StringBuilder();
            if (!string.IsNullOrEmpty(searchText))
            {
                // The text goes through Database.SqlEscapeInjection because it is concatenated
                // into the N'...' literals instead of being supplied as a placeholder value.
                searchText = Database.SqlEscapeInjection(searchText, true);
                // A match anywhere in the name or the description is enough; both callers only
                // call this with non-empty text.
                stringSearch.Append("ActivityName LIKE N'%" + searchText + "%' OR ");
                stringSearch.Append("ActivityDescription LIKE N'%" + searchText + "%' ");
            }
            return stringSearch.ToString();
        }

        /// <summary>
        /// Accepts only comma-separated column names, each optionally in square brackets and
        /// optionally followed by ASC or DESC in any case, such as 'ActivityName asc,
        /// [ActivityUpdatedDate] DESC'; an expression like 'LEN(ActivityName)' fails.
        /// </summary>
        private static bool IsValidOrderBy(string orderBy)
        {
            return Regex.IsMatch(orderBy, @"^\s*\[?\w+\]?(\s+(ASC|DESC))?(\s*,\s*\[?\w+\]?(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase);
        }

        #endregion
    }
}
