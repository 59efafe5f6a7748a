// Stand-in for the host framework: extension methods on strings, sequences and HttpClient.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UC.Common.Extensions
{
    public static class CommonExtensions
    {
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static string Left(this string text, int length)
        {
            return text.Length <= length ? text : text.Substring(0, length);
        }

        public static IEnumerable<T> ToEnumerableWithNullCheck<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        public static Task<T> GetForResultAs<T>(this HttpClient client, string url, IDictionary<string, string> headers)
        {
            return SendForResultAs<T>(client, new HttpRequestMessage(HttpMethod.Get, url), headers);
        }

        public static Task<T> PostJsonForResultAs<T>(this HttpClient client, string url, object body, IDictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            return SendForResultAs<T>(client, request, headers);
        }

        private static async Task<T> SendForResultAs<T>(HttpClient client, HttpRequestMessage request, IDictionary<string, string> headers)
        {
            using (request)
            {
                foreach (KeyValuePair<string, string> header in headers.ToEnumerableWithNullCheck())
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    string text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {text}", null, response.StatusCode);
                    }
                    return JsonConvert.DeserializeObject<T>(text);
                }
            }
        }
    }
}
