using Norrovia.Core;
using System;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Describes a process activity.
    /// </summary>
    public class Activity
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Activity"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <exception cref="ArgumentNullException">'name' cannot be empty.</exception>
        public Activity(string name)
        {
            // Name is the only required field; a null or empty value throws before any state is
            // set.
            Ensure.Argument.NotNullOrEmpty(name, nameof(name));

            // Id stays unset here; it is assigned only when the repository inserts the activity.
            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Activity"/> class with the specified description.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <exception cref="ArgumentNullException">'name' cannot be empty.</exception>
        public Activity(string name, string description)
            : this(name)
        {
            // Description may be null or empty; it is stored as given.
            Description = description;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the created date.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        public DateTime CreatedDate { get; internal set; } = DateTime.Now;

        /// <summary>
        /// Gets the updated date.
        /// </summary>
        /// <value>
        /// The updated date.
        /// </value>
        public DateTime UpdatedDate { get; internal set; } = DateTime.Now;

        #endregion
    }
}
