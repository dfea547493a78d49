// The module's example host: does the Norrovia platform's part for one request, then calls the module
// as the platform's pages do.
using System;
using Norrovia.DataProcessing.Notifications;
using Norrovia.DataProcessing.Updates;
using Norrovia.Environment;
using Norrovia.Extensibility.Notifications;
using Norrovia.Security.UserManagement;

namespace Norrovia.DataProcessing.Example
{
    internal static class Program
    {
        private static void Main()
        {
            // Applies each update the module's provider returns before anything is saved or read,
            // as the host does at start-up.
            foreach (var update in new DataProcessingUpdateProvider().GetUpdates())
            {
                update.Apply();
            }

            foreach (var code in new[] { ConsentNotification.Given, ConsentNotification.Withdrawn })
            {
                // Notify calls handlers synchronously in subscription order, and each lambda
                // captures its own iteration's code, so every give or withdraw below prints under
                // its own code.
                NotificationManager.Subscribe(code, args =>
                {
                    var consent = ((ConsentNotificationArgs)args).Consent;
                    Console.WriteLine($"{code}: {consent.SubjectType} {consent.SubjectId}, {consent.Status}");
                });
            }

            var activity = new Activity("Newsletter", "Monthly news by email");
            new ActivityService().SaveActivity(activity);

            var request = new Request
            {
                Url = new Uri("https://shop.example/privacy"),
                UserAgent = "Mozilla/5.0 (X11; Linux x86_64)",
                UserHostAddress = "10.0.0.2"
            };
            request.Headers["X-Forwarded-For"] = "203.0.113.5, 10.0.0.1";
            // Read through CookieManager.GetCookie("Norrovia"), the pair splits at its first '=',
            // leaving "VisitorId=<guid>", from which HttpCookie yields the VisitorId key.
            request.Headers["Cookie"] = "Norrovia=VisitorId=" + Guid.NewGuid();
            // Context.Current is async-local and is set before the consent calls so they see this
            // request; with this user, GetCurrentExtranetUserId returns 42.
            Context.Current = new Context(request) { ExtranetUser = new LimitedUser { Id = 42, Email = "ann@example.com" } };

            var manager = ConsentManager.Current;
            manager.User.GiveConsent(activity.Id);
            manager.Visitor.GiveConsent(activity.Id);
            manager.Email.GiveConsent(activity.Id);
            // The withdrawal comes last, so the visitor's consent ends withdrawn while the user's
            // and the email's stay given.
            manager.Visitor.WithdrawConsent(activity.Id);

            Print("User", manager.User.GetConsent(activity.Id));
            Print("Visitor", manager.Visitor.GetConsent(activity.Id));
            Print("Email", manager.Email.GetConsent(activity.Id));
        }

        private static void Print(string subject, Consent consent)
        {
            Console.WriteLine($"{subject} {consent.SubjectId}: {consent.Status}, client address {consent.RequestInfo.UserHostAddress}, checksum valid: {ConsentChecksum.ValidateChecksum(consent)}");
        }
    }
}
