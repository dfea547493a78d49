/*
 * Persists Consent records in the DataProcessingConsent table, where a consent is identified by
 * the triple of activity id, subject id and subject type. The single-row, list, paged and count
 * queries build SQL with CommandBuilder and run it through the static Database helper, and every
 * row becomes a Consent through the private Read method. Save shortens the user agent, settles
 * both dates and computes the checksum with ConsentChecksum before upserting the row with MERGE,
 * so the checksum is computed from the values passed to the MERGE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Norrovia.Core;
using Norrovia.Data;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Provides access to persisted consents.
    /// </summary>
    internal class ConsentRepository
    {
        #region Methods

        /// <summary>
        /// Returns <see cref="Consent"/> by its identifier.
        /// </summary>
        /// <param name="activityId">
        /// The consent identifier.
        /// </param>
        /// <param name="subjectId">
        /// The consenter identifier.
        /// </param>
        /// <param name="subjectType">
        /// The consenter type.
        /// </param>
        /// <returns>The consent with specified <paramref name="activityId" />; otherwise null.</returns>
        public virtual Consent GetById(string activityId, string subjectId, string subjectType)
        {
            // Remains null when no row has this triple.
            Consent consent = null;

            var commands = new CommandBuilder();
            commands.Add("SELECT ConsentActivityId, ConsentSubjectId, ConsentSubjectType, ConsentStatus, ConsentCreatedDate, ConsentUpdatedDate, ConsentRequestUrl, ConsentRequestUserAgent, ConsentRequestUserHostAddress, ConsentChecksum FROM [DataProcessingConsent]");
            commands.Add("WHERE ConsentActivityId = {0} AND ConsentSubjectId = {1} AND ConsentSubjectType = {2}", activityId, subjectId, subjectType);
            using (var data = Database.CreateDataReader(commands))
            {
                if (data.Read())
                {
                    consent = this.Read(data);
                }
            }

            return consent;
        }

        /// <summary>
        /// Gets all consents.
        /// </summary>
        /// <returns>A consent collection.</returns>
        public virtual IEnumerable<Consent> GetAll()
        {
            // A null condition makes GetByQuery select every row without a WHERE clause.
            return this.GetByQuery(null);
        }

        /// <summary>
        /// Returns a collection of consents for the specified activity identifier.
        /// </summary>
        /// <param name="activityId">The activity identifier.</param>
        /// <returns>A collection of consents.</returns>
        public virtual IEnumerable<Consent> GetByActivity(string activityId)
        {
            // The builder holds only the condition; GetByQuery adds the WHERE keyword in front of
            // it.
            var where = new CommandBuilder();
            where.Add("ConsentActivityId = {0}", activityId);
            return this.GetByQuery(where);
        }

        /// <summary>
        /// Returns a collection of consents for the specified consenter identifier.
        /// </summary>
        /// <param name="subjectId">The consenter identifier.</param>
        /// <param name="subjectType">The consenter type.</param>
        /// <returns>A collection of consents.</returns>
        public virtual IEnumerable<Consent> GetBySubject(string subjectId, string subjectType)
        {
            var where = new CommandBuilder();
            where.Add("ConsentSubjectId = {0} AND ConsentSubjectType = {1}", subjectId, subjectType);
            return this.GetByQuery(where);
        }

        /// <summary>
        /// Shared by the list queries so that all of them select the same columns and map rows
        /// through Read; an empty list is returned when nothing matches.
        /// </summary>
        private IEnumerable<Consent> GetByQuery(CommandBuilder where)
        {
            var consents = new List<Consent>();
            var commands = new CommandBuilder();
            commands.Add("SELECT ConsentActivityId, ConsentSubjectId, ConsentSubjectType, ConsentStatus, ConsentCreatedDate, ConsentUpdatedDate, ConsentRequestUrl, ConsentRequestUserAgent, ConsentRequestUserHostAddress, ConsentChecksum FROM [DataProcessingConsent]");
            if (where != null)
            {
                commands.Add("WHERE");
                commands.Add(where);
            }

            using (var data = Database.CreateDataReader(commands))
            {
                while (data.Read())
                {
                    var consent = this.Read(data);
                    consents.Add(consent);
                }
            }

            return consents;
        }

        /// <summary>
        /// Saves the specified consent.
        /// </summary>
        /// <param name="consent">The consent to save.</param>
        public virtual void Save(Consent consent)
        {
            // Shortening happens before hashing, so the checksum matches the stored value: a
            // 300-character user agent keeps its first 250 characters, and a null one stays null.
            // RequestInfo itself must be non-null because its properties are read here.
            consent.RequestInfo.UserAgent = consent.RequestInfo.UserAgent?.Substring(0, Math.Min(consent.RequestInfo.UserAgent.Length, ConsentRequestInfo.UserAgentMaxLength));

            // The update time is set on the caller's object before hashing, so the returned
            // consent carries the same UpdatedDate and Checksum as the row.
            consent.UpdatedDate = DateTime.Now;
            // A stored row keeps its created date on update, so the hash takes that date.
            var stored = this.GetById(consent.ActivityId, consent.SubjectId, consent.SubjectType);
            if (stored != null)
            {
                consent.CreatedDate = stored.CreatedDate;
            }

            // Must run after the user agent and both dates are settled; computing it earlier would
            // store a checksum that ValidateChecksum rejects when the consent is read back.
            consent.Checksum = ConsentChecksum.CalculateChecksum(consent);

            var commands = new CommandBuilder();
            // The SERIALIZABLE hint runs the lookup and the insert-or-update under serializable
            // locking within one statement, keyed on the triple.
            commands.Add("MERGE [DataProcessingConsent] WITH (SERIALIZABLE) AS T");
            commands.Add("USING (VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9})) AS S (ConsentActivityId, ConsentSubjectId, ConsentSubjectType, ConsentStatus, ConsentCreatedDate, ConsentUpdatedDate, ConsentRequestUrl, ConsentRequestUserAgent, ConsentRequestUserHostAddress, ConsentChecksum)", consent.ActivityId, consent.SubjectId, consent.SubjectType, consent.Status, consent.CreatedDate, consent.UpdatedDate, consent.RequestInfo.Url, consent.RequestInfo.UserAgent, consent.RequestInfo.UserHostAddress, consent.Checksum);
            commands.Add("ON S.ConsentActivityId = T.ConsentActivityId AND S.ConsentSubjectId = T.ConsentSubjectId AND S.ConsentSubjectType = T.ConsentSubjectType");
            commands.Add("WHEN MATCHED");
            // An existing row keeps its key columns and ConsentCreatedDate; only status, update
            // time, request details and checksum change.
            commands.Add("THEN UPDATE SET T.ConsentStatus = S.ConsentStatus, T.ConsentUpdatedDate = S.ConsentUpdatedDate, T.ConsentRequestUrl = S.ConsentRequestUrl, T.ConsentRequestUserAgent = S.ConsentRequestUserAgent, T.ConsentRequestUserHostAddress = S.ConsentRequestUserHostAddress, T.ConsentChecksum = S.ConsentChecksum");
            commands.Add("WHEN NOT MATCHED");
            // A new row gets every column, including the CreatedDate set when the Consent was
            // constructed.
            commands.Add("THEN INSERT (ConsentActivityId, ConsentSubjectId, ConsentSubjectType, ConsentStatus, ConsentCreatedDate, ConsentUpdatedDate, ConsentRequestUrl, ConsentRequestUserAgent, ConsentRequestUserHostAddress, ConsentChecksum)");
            commands.Add("VALUES (S.ConsentActivityId, S.ConsentSubjectId, S.ConsentSubjectType, S.ConsentStatus, S.ConsentCreatedDate, S.ConsentUpdatedDate, S.ConsentRequestUrl, S.ConsentRequestUserAgent, S.ConsentRequestUserHostAddress, S.ConsentChecksum);");

            Database.ExecuteNonQuery(commands);
        }

        /// <summary>
        /// Removes the specified consent.
        /// </summary>
        /// <param name="activityId">
        /// The consent identifier.
        /// </param>
        /// <param name="subjectId">
        /// The consenter identifier.
        /// </param>
        /// <param name="subjectType">
        /// The consenter type.
        /// </param>
        public virtual void Delete(string activityId, string subjectId, string subjectType)
        {
            var commands = new CommandBuilder();
            commands.Add("DELETE FROM [DataProcessingConsent]");
            commands.Add("WHERE ConsentActivityId = {0} AND ConsentSubjectId = {1} AND ConsentSubjectType = {2}", activityId, subjectId, subjectType);
            Database.ExecuteNonQuery(commands);
        }

        #endregion

        #region Retrieval

        /// <summary>
        /// The constructor checks that all three key columns are non-empty with
        /// Ensure.Argument.NotNullOrEmpty and sets both dates to the current time, which the
        /// initializer then replaces with the stored dates.
        /// </summary>
        private Consent Read(IDataRecord record)
        {
            var activityId = Converter.ToString(record["ConsentActivityId"]);
            var subjectId = Converter.ToString(record["ConsentSubjectId"]);
            var subjectType = Converter.ToString(record["ConsentSubjectType"]);

            var consent = new Consent(activityId, subjectId, subjectType)
            {
                CreatedDate = Converter.ToDateTime(record["ConsentCreatedDate"]),
                UpdatedDate = Converter.ToDateTime(record["ConsentUpdatedDate"])
            };

            ConsentStatus status;
            // If the stored integer cannot be parsed as a ConsentStatus, Status keeps the Consent
            // default of Given.
            if (Converter.TryParseEnum<ConsentStatus>(Converter.ToInt32(record["ConsentStatus"]), out status))
            {
                consent.Status = status;
            }

            // These fill the RequestInfo instance that Consent creates in its own initializer
            // rather than replacing it.
            consent.RequestInfo.Url = Converter.ToString(record["ConsentRequestUrl"]);
            consent.RequestInfo.UserAgent = Converter.ToString(record["ConsentRequestUserAgent"]);
            consent.RequestInfo.UserHostAddress = Converter.ToString(record["ConsentRequestUserHostAddress"]);
            // The stored checksum is read back unchanged, so callers can pass the consent to
            // ConsentChecksum.ValidateChecksum to compare it with a fresh hash.
            consent.Checksum = Converter.ToString(record["ConsentChecksum"]);

            return consent;
        }

        /// <summary>
        /// Returns a collection of consents using pagination.
        /// </summary>
        /// <param name="searchText">The search criteria.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The number of items per page.</param>
        /// <param name="orderBy">Sorting expression.</param>
        /// <returns>A collection of consents.</returns>
        public virtual IEnumerable<Consent> GetConsentsByPage(string searchText, int pageNumber, int pageSize, string orderBy)
        {
            var consents = new List<Consent>();
            // The order expression is concatenated into the SQL, so anything IsValidOrderBy
            // rejects falls back to the newest consent first.
            if (string.IsNullOrEmpty(orderBy) || !IsValidOrderBy(orderBy))
            {
                orderBy = "ConsentCreatedDate DESC";
            }

            var commands = new CommandBuilder();
            commands.Add(" WITH Consents AS ");
            commands.Add("(SELECT ROW_NUMBER() OVER(ORDER BY " + orderBy + ") AS RowNumber,");
            commands.Add("ConsentActivityId, ConsentSubjectId, ConsentSubjectType, ConsentStatus, ConsentCreatedDate, ConsentUpdatedDate, ConsentRequestUrl, ConsentRequestUserAgent, ConsentRequestUserHostAddress, ConsentChecksum FROM [DataProcessingConsent] ");
            if (!string.IsNullOrEmpty(searchText))
            {
                commands.Add("WHERE ");
                commands.Add(GetSearchCondition(searchText));
            }

            // Paging is 1-based: pageNumber 2 with pageSize 25 selects rows 26 to 50 of the
            // ordered, filtered set.
            commands.Add(")SELECT* FROM Consents WHERE RowNumber BETWEEN {0} AND {1} ORDER BY RowNumber", (pageNumber - 1) * pageSize + 1, pageNumber * pageSize);

            using (var data = Database.CreateDataReader(commands))
            {
                while (data.Read())
                {
                    var consent = this.Read(data);
                    consents.Add(consent);
                }
            }

            return consents;
        }

        /// <summary>
        /// Gets found consents count.
        /// </summary>
        /// <param name="searchText">Search text</param>
        /// <returns> Found consents count </returns>
        public virtual int GetFoundConsentsCount(string searchText)
        {
            var commands = new CommandBuilder();
            commands.Add("SELECT COUNT(ConsentActivityId) FROM [DataProcessingConsent]");
            if (!string.IsNullOrEmpty(searchText))
            {
                commands.Add("WHERE");
                commands.Add(GetSearchCondition(searchText));
            }

            // Shares GetSearchCondition with GetConsentsByPage, so the count matches the rows the
            // pages cover.
            return Converter.ToInt32(Database.ExecuteScalar(commands));
        }

        private string GetSearchCondition(string searchText)
        {
            StringBuilder stringSearch = new StringBuilder();
            if (!string.IsNullOrEmpty(searchText))
            {
                // The text goes through Database.SqlEscapeInjection before being concatenated into
                // the N'...' LIKE literals.
                searchText = Database.SqlEscapeInjection(searchText, true);
                // A match anywhere in any one of the six columns, including the checksum, is
                // enough.
                stringSearch.Append("ConsentSubjectId LIKE N'%" + searchText + "%' OR ");
                stringSearch.Append("ConsentSubjectType LIKE N'%" + searchText + "%' OR ");
                stringSearch.Append("ConsentRequestUrl LIKE N'%" + searchText + "%' OR ");
                stringSearch.Append("ConsentRequestUserHostAddress LIKE N'%" + searchText + "%' OR ");
                stringSearch.Append("ConsentRequestUserAgent LIKE N'%" + searchText + "%' OR ");
                stringSearch.Append("ConsentChecksum LIKE N'%" + searchText + "%' ");
            }
            return stringSearch.ToString();
        }

        private static bool IsValidOrderBy(string orderBy)
        {
            // Allows only comma-separated column names, optionally bracketed and followed by ASC
            // or DESC in any case, for example 'ConsentSubjectType, [ConsentUpdatedDate] desc'.
            return Regex.IsMatch(orderBy, @"^\s*\[?\w+\]?(\s+(ASC|DESC))?(\s*,\s*\[?\w+\]?(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase);
        }

        #endregion
    }
}
