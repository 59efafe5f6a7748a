// Stand-in for the host framework's OAuth sign-in: there is no browser sign-in here. The host stores
// a token in the preferences for a provider, and the flows answer what the preferences hold.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using UC.Common.Core;

namespace UC.Common.OAuth
{
    public class OAuthParams
    {
        public static OAuthParams FromBranding()
        {
            return new OAuthParams();
        }
    }

    public static class OAuthFlow
    {
        private static readonly ConcurrentDictionary<string, AccessToken> preferences = new ConcurrentDictionary<string, AccessToken>();

        /// <summary>Host call: stores the token that a sign-in gave for the provider.</summary>
        public static void StoreTokenInPreferences(string provider, AccessToken token)
        {
            preferences[provider] = token;
        }

        public static async Task<T> ExecuteWithOAuthTokenFromPreferences<T>(Func<AccessToken, Task<T>> action, OAuthParams oauthParams, string provider, bool interactive, object owner, bool retry)
        {
            return await action(TokenFromPreferences(provider));
        }

        public static Task<AccessToken> RefreshTokenFromPreferences(OAuthParams oauthParams, string provider)
        {
            return Task.FromResult(TokenFromPreferences(provider));
        }

        private static AccessToken TokenFromPreferences(string provider)
        {
            return preferences.TryGetValue(provider, out AccessToken token) ? token : throw new InvalidOperationException("not signed in");
        }
    }
}
