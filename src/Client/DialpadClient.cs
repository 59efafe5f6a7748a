/*
 * Wraps a REST API over HTTP. Each public call builds a URL from BaseUrl, sends a JSON POST or a
 * GET through the shared HttpClient, and deserializes the reply into a DTO. Every authenticated
 * call passes ExecuteWithAccessToken a lambda that receives a token string and attaches it as a
 * Bearer Authorization header, so none of these methods handles the token itself. FetchAvatar is
 * the exception: it sends a plain GET with no header. Dispose releases the HttpClient only when
 * this instance created it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Device.Dialpad.Client.DTO;
using Device.DialPad.Client.DTO;
using UC.Common.Core;
using UC.Common.Extensions;
using UC.Common.Graphics;
using UC.Common.Misc;
using UC.Common.Networking;
using UC.Common.Utils;

namespace Device.Dialpad.Client
{
    public partial class DialpadClient : IDisposable
    {
        private readonly HttpClient httpClient;

        /// <summary>
        /// True only when the constructor created the HttpClient itself; Dispose checks it so that
        /// a caller-supplied client is left for its owner to dispose.
        /// </summary>
        private readonly bool ownsHttpClient;

        /// <summary>
        /// Wrapped in AsyncLocked rather than held directly, and no method in this class reads it
        /// outside ExecuteWithAccessToken.
        /// </summary>
        private readonly AsyncLocked<AccessToken> accessToken;

        private readonly RefreshTokenDelegate tokenRefresher;

        private readonly string baseUrl;

        /// <summary>
        /// Builds a new one-entry header map for each request, e.g. token "abc" gives
        /// Authorization: Bearer abc. It is called inside each lambda, so the header always carries
        /// the token passed to that call.
        /// </summary>
        private static Dictionary<string, string> CreateAuthorizationHeaders(string token)
        {
            return DictionaryUtils.CreateStringDictionaryAndAdd("Authorization", "Bearer " + token);
        }

        public Task<MakeCallResponseDto> MakeCall(MakeCallDto initiateCallDto)
        {
            return this.ExecuteWithAccessToken<MakeCallResponseDto>(token =>
                HttpClient.PostJsonForResultAs<MakeCallResponseDto>(BaseUrl + "/call", (object)initiateCallDto, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// The id is concatenated into the path as given, so an id of 42 posts to
        /// BaseUrl/call/42/transfer.
        /// </summary>
        public Task<TransferResponseDto> Transfer(string id, TransferDto transferDto)
        {
            return this.ExecuteWithAccessToken<TransferResponseDto>(token =>
                HttpClient.PostJsonForResultAs<TransferResponseDto>(BaseUrl + "/call/" + id + "/transfer", (object)transferDto, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Initiates a stats report to be generated with the given parameters.
        /// </summary>
        /// <param name="statsInitiateDto">Model with the parameters for the stats report.</param>
        /// <returns>A task that returns the response of the initiated stats request.</returns>
        public Task<StatsInitiateResponseDto> StatsInitiate(StatsInitiateDto statsInitiateDto)
        {
            // Only starts the report; the result is fetched separately through GetStatsResult with
            // the id of the started request.
            return this.ExecuteWithAccessToken<StatsInitiateResponseDto>(token =>
                HttpClient.PostJsonForResultAs<StatsInitiateResponseDto>(BaseUrl + "/stats", (object)statsInitiateDto, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Gets the result of a stats request based on the id provided.
        /// </summary>
        /// <param name="statsId">The id of the already initiated stats request.</param>
        /// <returns>A task containing the result model of the stats request.</returns>
        public Task<StatsResultDto> GetStatsResult(string statsId)
        {
            return this.ExecuteWithAccessToken<StatsResultDto>(token =>
                HttpClient.GetForResultAs<StatsResultDto>(BaseUrl + "/stats/" + statsId, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Get devices for a given user.
        /// </summary>
        /// <param name="user">Dialpad user Id (default = 'me').</param>
        /// <returns>A task that contains a user device list.</returns>
        public Task<UserDevicesDto> GetUserDevices(string user = "me")
        {
            return this.ExecuteWithAccessToken<UserDevicesDto>(token =>
                HttpClient.GetForResultAs<UserDevicesDto>(BaseUrl + "/users/" + user + "/devices", CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Get a given user
        /// </summary>
        /// <param name="user">Dialpad user Id (default = 'me').</param>
        /// <returns>A task that contains a User model.</returns>
        public Task<UserDto> GetUser(string user = "me")
        {
            return this.ExecuteWithAccessToken<UserDto>(token =>
                HttpClient.GetForResultAs<UserDto>(BaseUrl + "/users/" + user, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Gets list of users
        /// </summary>
        /// <returns>A task that contains a list of users.</returns>
        public Task<UsersDto> GetUsers()
        {
            return this.ExecuteWithAccessToken<UsersDto>(token =>
                HttpClient.GetForResultAs<UsersDto>(BaseUrl + "/users", CreateAuthorizationHeaders(token)));
        }

        public Task<WebhookListResponseDto> GetWebhooks()
        {
            return this.ExecuteWithAccessToken<WebhookListResponseDto>(token =>
                HttpClient.GetForResultAs<WebhookListResponseDto>(BaseUrl + "/webhooks", CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Only the string form of url is sent, as HookUrl in the request body.
        /// </summary>
        public Task<WebhookDto> CreateWebhook(Uri url)
        {
            CreateWebhookDto createWebhookDto = new CreateWebhookDto
            {
                HookUrl = url.ToString()
            };
            return this.ExecuteWithAccessToken<WebhookDto>(token =>
                HttpClient.PostJsonForResultAs<WebhookDto>(BaseUrl + "/webhooks", (object)createWebhookDto, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// userId is appended to the query string as is; a null userId yields a trailing user_id=
        /// with no value.
        /// </summary>
        public Task<SubscriptionListResponseDto> GetSubscriptions(string userId)
        {
            return this.ExecuteWithAccessToken<SubscriptionListResponseDto>(token =>
                HttpClient.GetForResultAs<SubscriptionListResponseDto>(BaseUrl + "/subscriptions?user_id=" + userId, CreateAuthorizationHeaders(token)));
        }

        public Task<SubscriptionDto> CreateSubscription(CreateSubscriptionDto createSubscriptionDto)
        {
            return this.ExecuteWithAccessToken<SubscriptionDto>(token =>
                HttpClient.PostJsonForResultAs<SubscriptionDto>(BaseUrl + "/subscriptions", (object)createSubscriptionDto, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Sent without the Bearer header and outside ExecuteWithAccessToken, so the URL must be
        /// reachable without the API token. A non-success status returns null instead of throwing,
        /// and a success pairs the raw bytes with the response's media type.
        /// </summary>
        public async Task<RawImage> FetchAvatar(Uri url)
        {
            using (HttpResponseMessage response = await this.HttpClient.GetAsync(url))
            {
                if (response.IsSuccessStatusCode)
                {
                    return new RawImage(await response.Content.ReadAsByteArrayAsync(), response.Content.Headers.ContentType.MediaType);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Exposed so callers can reuse the same client, including one this instance owns and will
        /// dispose.
        /// </summary>
        public HttpClient HttpClient
        {
            get
            {
                return httpClient;
            }
        }

        public RefreshTokenDelegate TokenRefresher
        {
            get
            {
                return tokenRefresher;
            }
        }

        public DialpadClient(AccessToken accessToken, RefreshTokenDelegate tokenRefresher = null, string baseUrl = "https://dialpad.com/api/v2", HttpClient httpClient = null)
        {
            this.baseUrl = baseUrl;
            this.tokenRefresher = tokenRefresher;
            // A null httpClient means this instance builds its own client from the default factory
            // and owns it.
            this.httpClient = httpClient ?? HttpClientFactory.Default.CreateHttpClient(null);
            // Compared against the parameter, not the field, because the field is never null after
            // the line above.
            ownsHttpClient = (httpClient == null);
            this.accessToken = new AsyncLocked<AccessToken>(accessToken);
        }

        public string BaseUrl
        {
            get
            {
                return baseUrl;
            }
        }

        public void Dispose()
        {
            if (ownsHttpClient)
            {
                HttpClient?.Dispose();
            }
        }
    }
}
