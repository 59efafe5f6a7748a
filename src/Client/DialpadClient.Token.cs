using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UC.Common.Core;
using UC.Common.Logging;

namespace Device.Dialpad.Client
{
    public partial class DialpadClient
    {
        /// <summary>
        /// Runs the request with the current token. A request refused for its token (HTTP 401) is
        /// run once more with the token that the refresher gives, when the client has one.
        /// </summary>
        private async Task<T> ExecuteWithAccessToken<T>(Func<string, Task<T>> request)
        {
            string token = await accessToken.ReaderLockForResult(current => Task.FromResult(current?.Token));
            try
            {
                return await request(token);
            }
            catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized && TokenRefresher != null)
            {
                Logger.Exception(ex, "Access token refused, refreshing it", DialpadProvider.Tag);
                token = await accessToken.UpdateObjectForResult(async current =>
                {
                    AccessToken refreshed = await TokenRefresher(current);
                    return Tuple.Create(refreshed?.Token, refreshed);
                });
            }
            return await request(token);
        }
    }
}
