using System;
using Norrovia.Core;
using Norrovia.Environment;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Describes the request that has triggered the consent.
    /// </summary>
    public class ConsentRequestInfo
    {
        /// <summary>
        /// The repository also truncates to this length when saving, to fit the stored column.
        /// </summary>
        internal const int UserAgentMaxLength = 250;
        #region Properties

        /// <summary>
        /// Gets URL from the <see cref="IRequest.Url"/>.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get; internal set; }

        /// <summary>
        /// Gets the user agent from the <see cref="IRequest.UserAgent"/>.
        /// </summary>
        /// <value>
        /// The user agent.
        /// </value>
        public string UserAgent { get; internal set; }

        /// <summary>
        /// Gets the IP address from the <see cref="IRequest.UserHostAddress"/>.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>
        public string UserHostAddress { get; internal set; }

        #endregion

        /// <summary>
        /// Internal so that external code builds instances only through FromRequest.
        /// </summary>
        internal ConsentRequestInfo()
        {
        }

        /// <summary>
        /// Creates <see cref="ConsentRequestInfo"/> from the specified <see cref="IRequest"/>.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public static ConsentRequestInfo FromRequest(IRequest request)
        {
            Ensure.Argument.NotNull(request, nameof(request));

            // The user agent is cut to UserAgentMaxLength characters, and a null user agent stays
            // null. The host address is null if it cannot be parsed.
            return new ConsentRequestInfo
            {
                Url = request.Url.ToString(),
                UserAgent = request.UserAgent?.Substring(0, Math.Min(request.UserAgent.Length, UserAgentMaxLength)),
                UserHostAddress = request.GetClientIpAddress()
            };
        }
    }
}
