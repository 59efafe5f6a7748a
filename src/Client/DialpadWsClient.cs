/*
 * Listens on a websocket for call events. Each text message is first passed raw to the optional
 * received callback given to the constructor, then parsed from JSON into a CallEventDto and handed
 * to MessageHandler. Automatic reconnection is turned off, so a dropped connection stays down
 * until the caller acts.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Device.Dialpad.Client.WsDTO;
using Newtonsoft.Json.Linq;
using Websocket.Client;

namespace Device.Dialpad.Client
{
    public class DialpadWsClient
    {
        public const int PendingWaitTimeout = 5000;
        private readonly WebsocketClient client;

        private OnMessageDelegate messageHandler;

        /// <summary>
        /// Any parse or conversion error, and any exception thrown by the handler itself, is
        /// swallowed, so a malformed message or a faulty handler never reaches the subscription.
        /// </summary>
        private void HandleMessage(string text)
        {
            try
            {
                object callEvent = JObject.Parse(text).ToObject(typeof(CallEventDto));
                if (callEvent == null)
                {
                    return;
                }

                this.MessageHandler?.Invoke(callEvent);
            }
            catch (Exception)
            {
            }
        }

        public Uri Url
        {
            get
            {
                return client.Url;
            }
        }

        public OnMessageDelegate MessageHandler
        {
            get
            {
                return messageHandler;
            }
            set
            {
                messageHandler = value;
            }
        }

        public DialpadWsClient(string url, Action<string> received = null)
        {
            client = new WebsocketClient(new Uri(url), null)
            {
                IsReconnectionEnabled = false
            };
            this.client.MessageReceived.Subscribe(message =>
            {
                received?.Invoke(message.Text);
                this.HandleMessage(message.Text);
            });
        }

        public async Task Connect()
        {
            // StartOrFail throws if the connection cannot be opened.
            await this.client.StartOrFail();
        }

        public void Dispose()
        {
            client?.Dispose();
        }

        public Task Disconnect()
        {
            // Closes with NormalClosure and an empty reason; with no client it returns an already
            // completed task.
            return client?.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "") ?? Task.CompletedTask;
        }

        public delegate void OnMessageDelegate(object obj);
    }
}
