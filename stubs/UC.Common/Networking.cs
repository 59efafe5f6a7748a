// Stand-in for the host framework: the HttpClient factory with the host's address redirects, and the
// handler that hands HTTP traffic to the data log.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UC.Common.Networking
{
    public class HttpClientFactory
    {
        public static HttpClientFactory Default { get; } = new HttpClientFactory();

        /// <summary>
        /// Host setting, like a hosts entry: a request whose address starts with a key goes to the
        /// address that is its value instead.
        /// </summary>
        public Dictionary<string, string> Redirects { get; } = new Dictionary<string, string>();

        public HttpClient CreateHttpClient(Func<HttpClientHandler, HttpMessageHandler> wrap)
        {
            var handler = new HttpClientHandler();
            return new HttpClient(new RedirectHandler(Redirects, wrap?.Invoke(handler) ?? handler));
        }

        private class RedirectHandler : DelegatingHandler
        {
            private readonly Dictionary<string, string> redirects;

            public RedirectHandler(Dictionary<string, string> redirects, HttpMessageHandler inner)
                : base(inner)
            {
                this.redirects = redirects;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                string url = request.RequestUri.AbsoluteUri;
                foreach (KeyValuePair<string, string> redirect in redirects)
                {
                    if (url.StartsWith(redirect.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        request.RequestUri = new Uri(redirect.Value + url.Substring(redirect.Key.Length));
                    }
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }

    public class HttpClientLoggingHandler2 : DelegatingHandler
    {
        private readonly Action<string> sent;

        private readonly Action<string> received;

        public HttpClientLoggingHandler2(HttpMessageHandler inner, Action<string> sent, Action<string> received)
            : base(inner)
        {
            this.sent = sent;
            this.received = received;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            sent?.Invoke(request + (request.Content == null ? "" : "\n" + await request.Content.ReadAsStringAsync(cancellationToken)));
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            received?.Invoke(response + "\n" + await response.Content.ReadAsStringAsync(cancellationToken));
            return response;
        }
    }
}
