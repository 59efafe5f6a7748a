using System;
using System.IO;
using System.Threading.Tasks;
using Device.Dialpad;
using DialpadServer;
using UC.Common.Branding;
using UC.Common.Core;
using UC.Common.Networking;
using UC.Common.OAuth;
using Xunit;

namespace Device.Dialpad.Tests
{
    /// <summary>
    /// Starts the stand-in server once, on loopback, and sets the stand-in host's settings as the
    /// example does: Dialpad's address sent to the server, the relay's websocket, Alice's token in
    /// the preferences.
    /// </summary>
    public class ServerFixture
    {
        public ServerFixture()
        {
            Server = new Server(Path.Combine(AppContext.BaseDirectory, "company.json"));
            Server.StartAsync("http://127.0.0.1:5180", "http://127.0.0.1:5181").GetAwaiter().GetResult();
            HttpClientFactory.Default.Redirects["https://dialpad.com"] = "http://127.0.0.1:5180";
            Branding.Login.WebsocketServer.Value = "ws://127.0.0.1:5181/";
            OAuthFlow.StoreTokenInPreferences(DialpadProvider.Tag, new AccessToken("alice-token"));
        }

        public Server Server { get; }

        public static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
