using System.Collections.Generic;
using Norrovia.Caching;
using Norrovia.Core;

namespace  Norrovia.DataProcessing
{
    /// <summary>
    /// Provides activity services.
    /// </summary>
    public class ActivityService
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityService"/> class.
        /// </summary>
        public ActivityService()
        {
            this.Repository = new ActivityRepository();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityService"/> class with the specified repository.
        /// </summary>
        /// <param name="repository">
        /// The repository.
        /// </param>
        internal ActivityService(ActivityRepository repository)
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
        internal ActivityRepository Repository { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a collection of all activities.
        /// </summary>
        /// <returns>
        /// A collection of all activities
        /// </returns>
        public IEnumerable<Activity> GetActivities()
        {
            return this.Repository.GetAll();
        }

        /// <summary>
        /// Returns a collection of activities using pagination.
        /// </summary>
        /// <param name="searchText">The search criteria.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The number of items per page.</param>
        /// <param name="orderBy">The sorting expression.</param>
        /// <returns>A collection of activities.</returns>
        public IEnumerable<Activity> GetActivitiesByPage(string searchText, int pageNumber, int pageSize, string orderBy)
        {
            return this.Repository.GetActivitiesByPage(searchText, pageNumber, pageSize, orderBy);
        }

        /// <summary>
        /// Gets found activities count.
        /// </summary>
        /// <param name="searchText">The search criteria.</param>
        /// <returns></returns>
        public int GetFoundActivitiesCount(string searchText)
        {
            return this.Repository.GetFoundActivitiesCount(searchText);
        }

        /// <summary>
        /// Returns activity by its identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The activity with specified identifier; otherwise null.</returns>
        public Activity GetActivityById(string id)
        {
            Ensure.Argument.NotNullOrEmpty(id, nameof(id));

            Activity activity;

            string key = GetCacheKey(id);
            // Only found activities are cached, so a missing Id goes back to the database on every
            // call.
            if (!Cache.Current.TryGet(key, out activity))
            {
                activity = this.Repository.GetById(id);
                if (activity != null)
                {
                    // The cached instance is shared; any change a caller makes to it is seen by
                    // later lookups until the entry is replaced or removed.
                    Cache.Current.Set(key, activity);
                }
            }

            return activity;
        }

        /// <summary>
        /// Saves the specified activity.
        /// </summary>
        /// <param name="activity">The activity to save.</param>
        public void SaveActivity(Activity activity)
        {
            Ensure.Argument.NotNull(activity, nameof(activity));

            this.Repository.Save(activity);

            // The key is read after Save because an insert only assigns Id inside Save.
            string key = GetCacheKey(activity.Id);
            Cache.Current.Set(key, activity);
        }

        /// <summary>
        /// Removes the specified activity.
        /// </summary>
        /// <param name="id">The activity identifier.</param>
        public void DeleteActivity(string id)
        {
            Ensure.Argument.NotNullOrEmpty(id, nameof(id));

            // The row is deleted before the cache entry is removed, so a concurrent read could
            // re-cache the old value in between.
            this.Repository.Delete(id);

            string key = GetCacheKey(id);
            Cache.Current.Remove(key);
        }

        #endregion

        #region Implementation

        private static string GetCacheKey(string id)
        {
            // Activity keys use a prefix that differs from consent keys, so the two cannot collide
            // in the shared cache.
            return "DataProcessingActivity_" + id;
        }

        #endregion
    }
}
