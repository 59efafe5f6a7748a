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

        private readonly bool ownsHttpClient;

        private readonly AsyncLocked<AccessToken> accessToken;

        private readonly RefreshTokenDelegate tokenRefresher;

        private readonly string baseUrl;

        private static Dictionary<string, string> CreateAuthorizationHeaders(string token)
        {
            return DictionaryUtils.CreateStringDictionaryAndAdd("Authorization", "Bearer " + token);
        }

        public System.Threading.Tasks.Task<Device.DialPad.Client.DTO.MakeCallResponseDto> MakeCall(Device.Dialpad.Client.DTO.MakeCallDto initiateCallDto)
        {
            return this.ExecuteWithAccessToken<Device.DialPad.Client.DTO.MakeCallResponseDto>(token =>
                HttpClient.PostJsonForResultAs<Device.DialPad.Client.DTO.MakeCallResponseDto>(BaseUrl + "/call", (object)initiateCallDto, CreateAuthorizationHeaders(token)));
        }

        public System.Threading.Tasks.Task<Device.DialPad.Client.DTO.TransferResponseDto> Transfer(string id, Device.DialPad.Client.DTO.TransferDto transferDto)
        {
            return this.ExecuteWithAccessToken<Device.DialPad.Client.DTO.TransferResponseDto>(token =>
                HttpClient.PostJsonForResultAs<Device.DialPad.Client.DTO.TransferResponseDto>(BaseUrl + "/call/" + id + "/transfer", (object)transferDto, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Initiates a stats report to be generated with the given parameters.
        /// </summary>
        /// <param name="statsInitiateDto">Model with the parameters for the stats report.</param>
        /// <returns>A task that returns the response of the initiated stats request.</returns>
        public System.Threading.Tasks.Task<StatsInitiateResponseDto> StatsInitiate(StatsInitiateDto statsInitiateDto)
        {
            return this.ExecuteWithAccessToken<StatsInitiateResponseDto>(token =>
                HttpClient.PostJsonForResultAs<StatsInitiateResponseDto>(BaseUrl + "/stats", (object)statsInitiateDto, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Gets the result of a stats request based on the id provided.
        /// </summary>
        /// <param name="statsId">The id of the already initiated stats request.</param>
        /// <returns>A task containing the result model of the stats request.</returns>
        public System.Threading.Tasks.Task<StatsResultDto> GetStatsResult(string statsId)
        {
            return this.ExecuteWithAccessToken<StatsResultDto>(token =>
                HttpClient.GetForResultAs<StatsResultDto>(BaseUrl + "/stats/" + statsId, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Get devices for a given user.
        /// </summary>
        /// <param name="user">Dialpad user Id (default = 'me').</param>
        /// <returns>A task that contains a user device list.</returns>
        public System.Threading.Tasks.Task<Device.Dialpad.Client.DTO.UserDevicesDto> GetUserDevices(string user = "me")
        {
            return this.ExecuteWithAccessToken<Device.Dialpad.Client.DTO.UserDevicesDto>(token =>
                HttpClient.GetForResultAs<Device.Dialpad.Client.DTO.UserDevicesDto>(BaseUrl + "/users/" + user + "/devices", CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Get a given user
        /// </summary>
        /// <param name="user">Dialpad user Id (default = 'me').</param>
        /// <returns>A task that contains a User model.</returns>
        public System.Threading.Tasks.Task<Device.Dialpad.Client.DTO.UserDto> GetUser(string user = "me")
        {
            return this.ExecuteWithAccessToken<Device.Dialpad.Client.DTO.UserDto>(token =>
                HttpClient.GetForResultAs<Device.Dialpad.Client.DTO.UserDto>(BaseUrl + "/users/" + user, CreateAuthorizationHeaders(token)));
        }

        /// <summary>
        /// Gets list of users
        /// </summary>
        /// <returns>A task that contains a list of users.</returns>
        public System.Threading.Tasks.Task<Device.Dialpad.Client.DTO.UsersDto> GetUsers()
        {
            return this.ExecuteWithAccessToken<Device.Dialpad.Client.DTO.UsersDto>(token =>
                HttpClient.GetForResultAs<Device.Dialpad.Client.DTO.UsersDto>(BaseUrl + "/users", CreateAuthorizationHeaders(token)));
        }

        public System.Threading.Tasks.Task<Device.DialPad.Client.DTO.WebhookListResponseDto> GetWebhooks()
        {
            return this.ExecuteWithAccessToken<Device.DialPad.Client.DTO.WebhookListResponseDto>(token =>
                HttpClient.GetForResultAs<Device.DialPad.Client.DTO.WebhookListResponseDto>(BaseUrl + "/webhooks", CreateAuthorizationHeaders(token)));
        }

        public System.Threading.Tasks.Task<Device.DialPad.Client.DTO.WebhookDto> CreateWebhook(System.Uri url)
        {
            Device.DialPad.Client.DTO.CreateWebhookDto createWebhookDto = new Device.DialPad.Client.DTO.CreateWebhookDto
            {
                HookUrl = url.ToString()
            };
            return this.ExecuteWithAccessToken<Device.DialPad.Client.DTO.WebhookDto>(token =>
                HttpClient.PostJsonForResultAs<Device.DialPad.Client.DTO.WebhookDto>(BaseUrl + "/webhooks", (object)createWebhookDto, CreateAuthorizationHeaders(token)));
        }

        public System.Threading.Tasks.Task<Device.DialPad.Client.DTO.SubscriptionListResponseDto> GetSubscriptions(string userId)
        {
            return this.ExecuteWithAccessToken<Device.DialPad.Client.DTO.SubscriptionListResponseDto>(token =>
                HttpClient.GetForResultAs<Device.DialPad.Client.DTO.SubscriptionListResponseDto>(BaseUrl + "/subscriptions?user_id=" + userId, CreateAuthorizationHeaders(token)));
        }

        public System.Threading.Tasks.Task<Device.DialPad.Client.DTO.SubscriptionDto> CreateSubscription(Device.DialPad.Client.DTO.CreateSubscriptionDto createSubscriptionDto)
        {
            return this.ExecuteWithAccessToken<Device.DialPad.Client.DTO.SubscriptionDto>(token =>
                HttpClient.PostJsonForResultAs<Device.DialPad.Client.DTO.SubscriptionDto>(BaseUrl + "/subscriptions", (object)createSubscriptionDto, CreateAuthorizationHeaders(token)));
        }

        public async System.Threading.Tasks.Task<RawImage> FetchAvatar(System.Uri url)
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

        public System.Net.Http.HttpClient HttpClient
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

        public DialpadClient(UC.Common.Core.AccessToken accessToken, RefreshTokenDelegate tokenRefresher = null, string baseUrl = "https://dialpad.com/api/v2", HttpClient httpClient = null)
        {
            this.baseUrl = baseUrl;
            this.tokenRefresher = tokenRefresher;
            this.httpClient = httpClient ?? HttpClientFactory.Default.CreateHttpClient(null);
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
