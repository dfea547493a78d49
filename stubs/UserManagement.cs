// Stands in for the Norrovia platform (Norrovia.Security.UserManagement): users. Sign-in is not rebuilt;
// the host sets the signed-in extranet user on Context.Current.
using Norrovia.Environment;

namespace Norrovia.Security.UserManagement
{
    /// <summary>
    /// A user of the site.
    /// </summary>
    public class User
    {
        public int Id { get; set; }

        /// <summary>
        /// Returns the extranet user signed in for the current request; otherwise null.
        /// </summary>
        public static User GetCurrentExtranetUser()
        {
            return Context.Current?.ExtranetUser;
        }

        /// <summary>
        /// Returns the id of the extranet user signed in for the current request; otherwise 0.
        /// </summary>
        public static int GetCurrentExtranetUserId()
        {
            return GetCurrentExtranetUser()?.Id ?? 0;
        }
    }

    /// <summary>
    /// A user known by email.
    /// </summary>
    public class LimitedUser : User
    {
        public string Email { get; set; }
    }
}
