using System;
using Norrovia.Core;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Describes a consent for a process activity.
    /// </summary>
    /// <seealso cref="Norrovia.DataProcessing.Activity" />
    public class Consent
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Consent" /> class.
        /// </summary>
        /// <param name="activityId">
        /// The activity identifier.
        /// </param>
        /// <param name="subjectId">
        /// The consenter identifier.
        /// </param>
        /// <param name="subjectType">
        /// The consenter type.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// 'activityId' or 'subjectId' or 'subjectType' cannot be empty.
        /// </exception>
        public Consent(string activityId, string subjectId, string subjectType)
        {
            // All three key parts are required because together they form the composite key of the
            // stored row.
            Ensure.Argument.NotNullOrEmpty(activityId, nameof(activityId));
            Ensure.Argument.NotNullOrEmpty(subjectId, nameof(subjectId));
            Ensure.Argument.NotNullOrEmpty(subjectType, nameof(subjectType));

            this.ActivityId = activityId;
            this.SubjectId = subjectId;
            this.SubjectType = subjectType;
            // Both dates start out equal; the repository moves UpdatedDate forward on each save.
            CreatedDate = DateTime.Now;
            UpdatedDate = CreatedDate;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the activity identifier.
        /// </summary>
        /// <value>
        /// The activity identifier.
        /// </value> 
        public string ActivityId { get; }

        /// <summary>
        /// Gets the consenter identifier.
        /// </summary>
        /// <value>
        /// The consenter identifier.
        /// </value>
        public string SubjectId { get; }

        /// <summary>
        /// Gets the consenter type.
        /// </summary>
        /// <value>
        /// The consenter type.
        /// </value>
        public string SubjectType { get; }

        /// <summary>
        /// Gets the consent status.
        /// </summary>
        /// <value>
        /// The consent status.
        /// </value>
        public ConsentStatus Status { get; internal set; } = ConsentStatus.Given;

        /// <summary>
        /// Gets the consent request information.
        /// </summary>
        /// <value>
        /// The consent request information.
        /// </value>
        /// <seealso cref="RequestInfo"/>
        public ConsentRequestInfo RequestInfo { get; internal set; } = new ConsentRequestInfo();

        /// <summary>
        /// Stamp to checksum of one consent
        /// </summary>
        public string Checksum { get; internal set; }

        /// <summary>
        /// Gets the created date.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        public DateTime CreatedDate { get; internal set; }

        /// <summary>
        /// Gets the updated date.
        /// </summary>
        /// <value>
        /// The updated date.
        /// </value>
        public DateTime UpdatedDate { get; internal set; }

        #endregion
    }
}
