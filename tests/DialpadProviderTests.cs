/*
 * Tests DialpadProvider against the loopback server that the shared "server" collection starts
 * once. Each test signs in afresh through SignIn, then checks the credentials, user profile or
 * device profiles that come back, with Alice's stored token in play.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Device.Dialpad.Client;
using UC.Common;
using UC.Common.Core;
using UC.Common.Device;
using Xunit;

namespace Device.Dialpad.Tests
{
    /// <summary>
    /// Joining the "server" collection makes xUnit build ServerFixture once for these tests, so the
    /// server, the dialpad.com redirect and the stored token exist before any test runs.
    /// </summary>
    [Collection("server")]
    public class DialpadProviderTests
    {
        private readonly DialpadProvider provider = new DialpadProvider();

        private Task<LoginCredentials> SignIn()
        {
            return provider.ProvideCredentials(new LoginCredentials { Server = "dialpad" }, provider.Id, false);
        }

        [Fact]
        public async Task SignInAnswersFirstEmailAndStoredToken()
        {
            LoginCredentials credentials = await SignIn();

            Assert.Equal("alice@example.com", credentials.Username);
            Assert.Equal("alice-token", credentials.AccessToken.Token);
            Assert.Equal("dialpad", credentials.Server);
        }

        [Fact]
        public async Task ProfileHoldsIdNumbersNameAndEmail()
        {
            UserProfile profile = await provider.GetUserProfile(await SignIn());

            Assert.Equal("5001", profile.UserId);
            Assert.Equal("+15555550101", profile.ExternalTel);
            Assert.Equal("+15555550101", profile.InternalTel);
            Assert.Equal("Alice Archer", profile.Name);
            Assert.Equal("alice@example.com", profile.Email);
        }

        [Fact]
        public async Task EndpointsAreTheUsersDevicesNamedByType()
        {
            // Assert.Single fails unless exactly one device profile comes back, and returns that
            // one.
            DeviceProfile profile = Assert.Single(await provider.GetDeviceProfiles(await SignIn()));
            DialingEndpointInfo[] endpoints = profile.DialingEndpoints;

            // Endpoint ids are the user id 5001 with a type suffix, in the order web, app, desk.
            Assert.Equal(new[] { "5001-web", "5001-app", "5001-desk" }, endpoints.Select(e => e.Id));
            Assert.Equal("alice-token", profile.AccessToken.Token);
            // web: the first three letters of the display name, wrapped; native: the whole name, wrapped.
            Assert.Contains("Chr", endpoints[0].Name);
            Assert.DoesNotContain("Chrome", endpoints[0].Name);
            Assert.Contains("Desktop app", endpoints[1].Name);
            Assert.NotEqual("Desktop app", endpoints[1].Name);
            Assert.Equal("Desk phone 1", endpoints[2].Name);
        }

        [Fact]
        public async Task ProfileAndEndpointsUseTheFlowsTokenOverAStaleOne()
        {
            // The passed token is expired, yet user 5001 and its three endpoints still resolve.
            var stale = new LoginCredentials { AccessToken = new AccessToken("alice-expired") };

            Assert.Equal("5001", (await provider.GetUserProfile(stale)).UserId);
            Assert.Equal(3, Assert.Single(await provider.GetDeviceProfiles(stale)).DialingEndpoints.Length);
        }

        [Fact]
        public async Task ExpiredTokenWithoutRefresherFails()
        {
            // The client is built with only the expired token and no refresher, so the 401 reaches
            // the caller as an HttpRequestException carrying that status.
            using (var client = new DialpadClient(new AccessToken("alice-expired")))
            {
                var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetUser("5001"));

                Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
            }
        }
    }
}
