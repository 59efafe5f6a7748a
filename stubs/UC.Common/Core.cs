// Stand-in for the host framework: sign-in tokens and credentials.
using System;

namespace UC.Common.Core
{
    public class AccessToken
    {
        public AccessToken(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class LoginCredentials : ICloneable
    {
        public string Username { get; set; }

        public string Server { get; set; }

        public AccessToken AccessToken { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
