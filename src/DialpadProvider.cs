/*
 * Loads a Dialpad user's profile, device profiles and login credentials. Each of the three data
 * methods runs its work through OAuthFlow.ExecuteWithOAuthTokenFromPreferences with the same
 * arguments, including GetOAuthParams. Each one opens a DialpadClient with the token it receives,
 * calls the API, and maps the reply into the application's UserProfile, DeviceProfile or
 * LoginCredentials types. Password changes are not supported.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Device.Dialpad.Client;
using Strings;
using UC.Common;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Extensions;
using UC.Common.OAuth;

namespace Device.Dialpad
{
    public class DialpadProvider : ICredentialsProvider, IProvider, IProfileProvider
    {
        public const string Tag = "Dialpad";

        public string Id => StringTable.CachedText0();

        /// <summary>
        /// The OAuth settings come from branding and are rebuilt on every call, so all three OAuth
        /// flows share one configuration.
        /// </summary>
        public static OAuthParams GetOAuthParams()
        {
            return OAuthParams.FromBranding();
        }
        public Task<UserProfile> GetUserProfile(LoginCredentials credentials)
        {
            return OAuthFlow.ExecuteWithOAuthTokenFromPreferences(async token =>
            {
                using (var client = new DialpadClient(token, null, StringTable.CachedText34(), null))
                {
                    var user = await client.GetUser(StringTable.CachedText35());

                    // The first listed number fills both the external and internal telephone
                    // fields, so an empty PhoneNumbers list makes indexing throw before a profile
                    // is built.
                    string externalTel = user.PhoneNumbers[0];
                    return new UserProfile
                    {
                        UserId = user.Id,
                        ExternalTel = externalTel,
                        InternalTel = externalTel,
                        Name = string.Join(StringTable.CachedText13(), user.FirstName, user.LastName),
                        Email = user.Emails[0]
                    };
                }
            },
                                                                  GetOAuthParams(), StringTable.CachedText1(), true, null, true);
        }

        public Task<DeviceProfile[]> GetDeviceProfiles(LoginCredentials creds)
        {
            return OAuthFlow.ExecuteWithOAuthTokenFromPreferences(async token =>
            {
                using (var client = new DialpadClient(token, null, StringTable.CachedText34(), null))
                {
                    var devices = await client.GetUserDevices(StringTable.CachedText35());

                    // Returns exactly one DeviceProfile. Username, Server and AccessToken are
                    // copied from creds rather than from the token passed to this callback.
                    return new[] {new DeviceProfile(StringTable.CachedText1())
                    {
                        // Each device becomes a non-primary VoIP endpoint whose device Id fills
                        // both identifier arguments. Its label comes from GetEndpointName.
                        Username = creds.Username,
                        Server = creds.Server,
                        AccessToken = creds.AccessToken,
                        DeviceClass = DeviceClass.Voip,
                        DeviceType = DeviceType.DialpadVoip,
                        DialingEndpoints = devices.Items.ToEnumerableWithNullCheck().Select(device => new DialingEndpointInfo(device.Id, device.Id, GetEndpointName(device.Type, device.DisplayName), DeviceClass.Voip, false)).ToArray()
                    }
                    };
                }
            }, GetOAuthParams(), StringTable.CachedText1(), true, null, true);
        }

        /// <summary>
        /// Two device types get a fixed prefix and a shared suffix. The first type keeps only
        /// displayName.Left(3), while the second keeps the full name. Any other type returns
        /// displayName unchanged.
        /// </summary>
        private string GetEndpointName(string type, string displayName)
        {
            if (type == StringTable.CachedText2())
            {
                return StringTable.CachedText4() +displayName.Left(3) + StringTable.CachedText5();
            }
            if (type == StringTable.CachedText3())
            {
                return StringTable.CachedText6() + displayName + StringTable.CachedText5();
            }
            return displayName;
        }

        public Task ChangePassword(LoginCredentials creds, string oldPassword, string newPassword)
        {
            // The throw happens at the call itself rather than through a returned faulted Task, so
            // callers see the exception before any await.
            throw new NotSupportedException();
        }

        public Task<LoginCredentials> ProvideCredentials(LoginCredentials creds, string providerId, bool auto)
        {
            return OAuthFlow.ExecuteWithOAuthTokenFromPreferences(async token =>
                {
                    using (var client = new DialpadClient(token, null, StringTable.CachedText34(), null))
                    {
                        var user = await client.GetUser(StringTable.CachedText35());
                        // The changes below are made on the result of Clone instead of on creds
                        // itself.
                        var result = (LoginCredentials) creds.Clone();

                        result.Username = user.Emails[0];
                        // The token stored here is the one GetDeviceProfiles later copies from
                        // creds.AccessToken into the device profile.
                        result.AccessToken = token;

                        return result;
                    }
                }, GetOAuthParams(), StringTable.CachedText1(), true, null, true);
        }
    }
}
