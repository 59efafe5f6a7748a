// Stand-in for the host framework: the provider interfaces that the host's sign-in and profile
// screens call, and the number the host hands to a dialing call.
using System.Threading.Tasks;
using UC.Common.Core;
using UC.Common.Device;

namespace UC.Common
{
    public interface IProvider
    {
        string Id { get; }
    }

    public interface ICredentialsProvider : IProvider
    {
        Task<LoginCredentials> ProvideCredentials(LoginCredentials creds, string providerId, bool auto);

        Task ChangePassword(LoginCredentials creds, string oldPassword, string newPassword);
    }

    public interface IProfileProvider : IProvider
    {
        Task<UserProfile> GetUserProfile(LoginCredentials credentials);

        Task<DeviceProfile[]> GetDeviceProfiles(LoginCredentials creds);
    }

    public class UserProfile
    {
        public string UserId { get; set; }

        public string ExternalTel { get; set; }

        public string InternalTel { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }

    public class PreparedNumber
    {
        public PreparedNumber(string dialString)
        {
            DialString = dialString;
        }

        public string DialString { get; }
    }
}
