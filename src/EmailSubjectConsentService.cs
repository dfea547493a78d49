using Norrovia.Security.UserManagement;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Provides services for managing consents from the emails.
    /// </summary>
    /// <seealso cref="SubjectConsentService{String}" />
    public class EmailSubjectConsentService : SubjectConsentService<string>
    {
        internal EmailSubjectConsentService(ConsentService consentService)
            : base(consentService, "Email")
        {
        }

        protected override string GetCurrentSubjectId()
        {
            // The result is null when there is no current extranet user or the user is not a
            // LimitedUser.
            var user = User.GetCurrentExtranetUser() as LimitedUser;
            return user?.Email;
        }
    }
}
