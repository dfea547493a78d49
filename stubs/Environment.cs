// Stands in for the Norrovia platform (Norrovia.Environment): the current request, which the host sets.
using System;
using System.Collections.Specialized;
using System.Threading;
using Norrovia.Security.UserManagement;

namespace Norrovia.Environment
{
    /// <summary>
    /// Describes an HTTP request.
    /// </summary>
    public interface IRequest
    {
        Uri Url { get; }

        string UserAgent { get; }

        string UserHostAddress { get; }

        /// <summary>
        /// Gets the headers, matched ignoring case.
        /// </summary>
        NameValueCollection Headers { get; }
    }

    /// <summary>
    /// A plain request, as the host builds it.
    /// </summary>
    public class Request : IRequest
    {
        public Uri Url { get; set; }

        public string UserAgent { get; set; }

        public string UserHostAddress { get; set; }

        public NameValueCollection Headers { get; } = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The context of the request being served.
    /// </summary>
    public class Context
    {
        private static readonly AsyncLocal<Context> current = new AsyncLocal<Context>();

        public Context(IRequest request)
        {
            Request = request;
        }

        /// <summary>
        /// Gets or sets (the host does) the context of the current request.
        /// </summary>
        public static Context Current
        {
            get { return current.Value; }
            set { current.Value = value; }
        }

        public IRequest Request { get; }

        /// <summary>
        /// Gets or sets the signed-in extranet user; the host signs the user in.
        /// </summary>
        public User ExtranetUser { get; set; }
    }

    /// <summary>
    /// Reads the cookies of the current request from its Cookie header.
    /// </summary>
    public static class CookieManager
    {
        /// <summary>
        /// Returns the named cookie of the current request; otherwise null.
        /// </summary>
        public static HttpCookie GetCookie(string name)
        {
            var header = Context.Current?.Request?.Headers["Cookie"];
            foreach (var pair in (header ?? string.Empty).Split(';'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0 && pair.Substring(0, separator).Trim() == name)
                {
                    return new HttpCookie(pair.Substring(separator + 1).Trim());
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A cookie whose value holds keys, as in "VisitorId=…&amp;Other=…".
    /// </summary>
    public class HttpCookie
    {
        private readonly NameValueCollection values = new NameValueCollection();

        public HttpCookie(string value)
        {
            foreach (var pair in value.Split('&'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                {
                    values[Uri.UnescapeDataString(pair.Substring(0, separator))] = Uri.UnescapeDataString(pair.Substring(separator + 1));
                }
            }
        }

        /// <summary>
        /// Gets the value of a key; otherwise null.
        /// </summary>
        public string this[string key] => values[key];
    }
}
