/*
 * Tests ConsentRequestInfo.FromRequest on requests that Platform.BeginRequest also makes current:
 * the URL as text, the user agent cut to 250 characters, and the client address. The theory
 * expects the last forwarded address outside the private and link-local ranges, else X-Client-IP,
 * else the host address, and null when the host value is no address, forwarded ones
 * notwithstanding.
 */
using System;
using Xunit;

namespace Norrovia.DataProcessing.Tests
{
    public class RequestInfoTests
    {
        [Fact]
        public void RequestInfoTakesTheUrlTheCutUserAgentAndTheForwardedClient()
        {
            var request = Platform.BeginRequest();
            request.UserAgent = new string('a', 300);
            request.Headers["X-Forwarded-For"] = "203.0.113.5, 10.0.0.1";

            var info = ConsentRequestInfo.FromRequest(request);

            Assert.Equal("https://shop.example/privacy", info.Url);
            Assert.Equal(new string('a', 250), info.UserAgent);
            Assert.Equal("203.0.113.5", info.UserHostAddress);
        }

        [Theory]
        [InlineData("10.0.0.2", "203.0.113.9,192.0.2.4,172.16.0.3", null, "192.0.2.4")]
        [InlineData("10.0.0.2", null, "203.0.113.9", "203.0.113.9")]
        [InlineData("10.0.0.2", "192.168.1.5, 169.254.0.1", null, "10.0.0.2")]
        [InlineData("unknown", "203.0.113.9", null, null)]
        public void ClientAddressIsTheLastPublicForwardedOneElseTheHost(string host, string forwardedFor, string clientIp, string expected)
        {
            var request = Platform.BeginRequest();
            request.UserHostAddress = host;
            // Headers ignore case, so this lower-case name sets the same X-Forwarded-For header.
            request.Headers["x-forwarded-for"] = forwardedFor;
            request.Headers["X-Client-IP"] = clientIp;

            Assert.Equal(expected, ConsentRequestInfo.FromRequest(request).UserHostAddress);
        }
    }
}
