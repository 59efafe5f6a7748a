using System;
using System.Linq;
using System.Threading.Tasks;
using Device.Dialpad.Client;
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

        public string Id => ah.bb.A();

        public static OAuthParams GetOAuthParams()
        {
            return OAuthParams.FromBranding();
        }
        public Task<UserProfile> GetUserProfile(LoginCredentials credentials)
        {
            return OAuthFlow.ExecuteWithOAuthTokenFromPreferences(async token =>
            {
                using (var client = new DialpadClient(credentials.AccessToken, null, ah.bb.R(), null))
                {
                    var user = await client.GetUser(ah.bb.r());

                    string externalTel = user.PhoneNumbers[0];
                    return new UserProfile
                    {
                        UserId = user.Id,
                        ExternalTel = externalTel,
                        InternalTel = externalTel,
                        Name = string.Join(ah.bb.g(), user.FirstName, user.LastName),
                        Email = user.Emails[0]
                    };
                }
            },
                                                                  GetOAuthParams(), ah.bb.a(), true, null, true);
        }

        public Task<DeviceProfile[]> GetDeviceProfiles(LoginCredentials creds)
        {
            return OAuthFlow.ExecuteWithOAuthTokenFromPreferences(async token =>
            {
                using (var client = new DialpadClient(creds.AccessToken, null, ah.bb.R(), null))
                {
                    var devices = await client.GetUserDevices(ah.bb.r());

                    return new[] {new DeviceProfile(ah.bb.a())
                    {
                        Username = creds.Username,
                        Server = creds.Server,
                        AccessToken = creds.AccessToken,
                        DeviceClass = DeviceClass.Voip,
                        DeviceType = DeviceType.DialpadVoip,
                        DialingEndpoints = devices.Items.ToEnumerableWithNullCheck().Select(device => new DialingEndpointInfo(device.Id, device.Id, GetEndpointName(device.Type, device.DisplayName), DeviceClass.Voip, false)).ToArray()
                    }
                    };
                }
            }, GetOAuthParams(), ah.bb.a(), true, null, true);
        }

        private string GetEndpointName(string type, string displayName)
        {
            if (type == ah.bb.B())
            {
                return ah.bb.C() +displayName.Left(3) + ah.bb.c();
            }
            if (type == ah.bb.b())
            {
                return ah.bb.D() + displayName + ah.bb.c();
            }
            return displayName;
        }

        public Task ChangePassword(LoginCredentials creds, string oldPassword, string newPassword)
        {
            throw new NotSupportedException();
        }

        public Task<LoginCredentials> ProvideCredentials(LoginCredentials creds, string providerId, bool auto)
        {
            return OAuthFlow.ExecuteWithOAuthTokenFromPreferences(async token =>
                {
                    using (var client = new DialpadClient(token, null, ah.bb.R(), null))
                    {
                        var user = await client.GetUser(ah.bb.r());
                        var result = (LoginCredentials) creds.Clone();

                        result.Username = user.Emails[0];
                        result.AccessToken = token;

                        return result;
                    }
                }, GetOAuthParams(), ah.bb.a(), true, null, true);
        }
    }
}
