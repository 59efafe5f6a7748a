using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Websocket.Client;

namespace Device.Dialpad.Client
{
    public class DialpadWsClient
    {
        public const int PendingWaitTimeout = 5000;
        private readonly Websocket.Client.WebsocketClient client;

        private OnMessageDelegate messageHandler;

        private void HandleMessage(string text)
        {
            try
            {
                object callEvent = JObject.Parse(text).ToObject(typeof(global::Device.Dialpad.Client.WsDTO.CallEventDto));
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

        public System.Uri Url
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

        public DialpadWsClient(string url, System.Action<string> received = null)
        {
            client = new Websocket.Client.WebsocketClient(new System.Uri(url), null)
            {
                IsReconnectionEnabled = false
            };
            this.client.MessageReceived.Subscribe(new System.Action<Websocket.Client.ResponseMessage>(message =>
            {
                received?.Invoke(message.Text);
                this.HandleMessage(message.Text);
            }));
        }

        public async System.Threading.Tasks.Task Connect()
        {
            await this.client.StartOrFail();
        }

        public void Dispose()
        {
            client?.Dispose();
        }

        public System.Threading.Tasks.Task Disconnect()
        {
            return client?.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "") ?? System.Threading.Tasks.Task.CompletedTask;
        }

        public delegate void OnMessageDelegate(object obj);
    }
}
