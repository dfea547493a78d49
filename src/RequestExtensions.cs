/*
 * Picks a client IP address for a request, preferring the last public address in a forwarding
 * header and otherwise using the connection's address.
 */
using System.Net;
using Norrovia.Environment;

namespace Norrovia.DataProcessing
{
    internal static class RequestExtensions
    {
        public static string GetClientIpAddress(this IRequest request)
        {
            try
            {
                var ipAddress = request.UserHostAddress;
                // Throws when UserHostAddress is not a valid address, and the catch then makes the
                // result null.
                IPAddress.Parse(ipAddress);
                var ipChain = request.Headers["X-FORWARDED-FOR"];

                if (string.IsNullOrEmpty(ipChain))
                {
                    ipChain = request.Headers["X-CLIENT-IP"];
                }

                if (string.IsNullOrEmpty(ipChain))
                {
                    return ipAddress;
                }
                var ips = ipChain.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                for (var i = ips.Length - 1; i >= 0; i--)
                {
                    var visitorIp = ips[i].Trim();

                    // An entry that is not an address is passed over like a private one.
                    if (IPAddress.TryParse(visitorIp, out _) && !IsPrivateIpAddress(visitorIp))
                    {
                        ipAddress = visitorIp;
                        break;
                    }
                }

                return ipAddress;
            }
            catch
            {
                return null;
            }
        }

        private static bool IsPrivateIpAddress(string ipAddress)
        {
            var ipBytes = IPAddress.Parse(ipAddress).GetAddressBytes();

            // 10.0.0.0
            if (ipBytes[0] == 10)
            {
                return true;
            }

            // 172.16.0.0
            if (ipBytes[0] == 172 && (ipBytes[1] >= 16 && ipBytes[1] <= 31))
            {
                return true;
            }

            // 192.168.0.0
            if (ipBytes[0] == 192 && ipBytes[1] == 168)
            {
                return true;
            }

            // Link-local 169.254 also counts as private; only the first two bytes are checked, so
            // 172.20 is private while 172.32 is not.
            return (ipBytes[0] == 169 && ipBytes[1] == 254);
        }
    }
}
