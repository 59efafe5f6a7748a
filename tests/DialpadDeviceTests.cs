/*
 * Runs a DialpadDevice end to end against the one server that the fixture shares across this
 * collection. Each test loads a device with a token and an owner number, works through its
 * telephony, peer or call-history feature, and checks both what the device reports and what the
 * server recorded: webhooks, subscriptions, legs and websocket clients. Server state carries over
 * from test to test, so assertions pick the last leg of a user or count clients relative to a
 * starting value. Changes that reach the device only after a server action are awaited with Until
 * rather than asserted at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DialpadServer;
using UC.Common;
using UC.Common.Contacts;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.OAuth;
using Xunit;
using static Device.Dialpad.Tests.ServerFixture;

namespace Device.Dialpad.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share its fixture instance and run one after another, so the
    /// shared server sees one test at a time.
    /// </summary>
    [Collection("server")]
    public class DialpadDeviceTests
    {
        private readonly Server server;

        public DialpadDeviceTests(ServerFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>
        /// Both internal and external numbers get the same tel. The token decides which server user
        /// the device acts as, as the alice, bob and unknown-token tests show.
        /// </summary>
        private static async Task<DialpadDevice> Load(string token, string tel = "+15555550101")
        {
            var device = new DialpadDevice();
            await device.Load(new DeviceLoadInfo { AccessToken = new AccessToken(token), InternalTel = tel, ExternalTel = tel, OwnerName = "Owner" });
            return device;
        }

        /// <summary>
        /// The device is unloaded in the finally block even when an assertion throws, so a failing
        /// test leaves no loaded device or open websocket behind for the next one.
        /// </summary>
        private static async Task WithDevice(Func<DialpadDevice, Task> test, string token = "alice-token")
        {
            DialpadDevice device = await Load(token);
            try
            {
                await test(device);
            }
            finally
            {
                await device.Unload(false);
            }
        }

        /// <summary>
        /// GetFeature is reached through the non-generic interfaces; asking for the wrong
        /// FeatureType would fail here with an InvalidCastException.
        /// </summary>
        private static ITelephonyFeature Telephony(DialpadDevice device) => (ITelephonyFeature)device.GetFeature(FeatureType.Telephony);

        private static IPeerFeature Peers(DialpadDevice device) => (IPeerFeature)device.GetFeature(FeatureType.Peer);

        /// <summary>
        /// Two loads in a row must end with a single webhook and a single subscription for user
        /// 5001 on the server. The request log goes to standard error, so it is captured to check
        /// that the device asked for its own user.
        /// </summary>
        [Fact]
        public async Task ConnectMakesReadyAndReusesWebhookAndSubscription()
        {
            TextWriter standardError = Console.Error;
            var log = new StringWriter();
            // Standard error is restored in the finally block, because later tests would otherwise
            // keep writing into this StringWriter.
            Console.SetError(log);
            try
            {
                await WithDevice(device => Task.CompletedTask);
                await WithDevice(device =>
                {
                    Assert.True(device.IsReady);
                    Assert.Equal(HookState.Ready, device.HookState);
                    Assert.Equal("+15555550101", ((ExternalContact)device.OwnerContactExt).Number.E164);
                    return Task.CompletedTask;
                });
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Single(server.Webhooks);
            Assert.Single(server.Subscriptions, s => s.TargetId == "5001");
            Assert.Contains("/api/v2/users/me", log.ToString());
        }

        /// <summary>
        /// The unknown token is stored in the preferences as well, so a refresh from the
        /// preferences cannot rescue the load and the device must end in ConnectFailed.
        /// </summary>
        [Fact]
        public async Task UnknownTokenEndsInConnectFailed()
        {
            OAuthFlow.StoreTokenInPreferences(DialpadProvider.Tag, new AccessToken("nobody-token"));
            try
            {
                await WithDevice(device =>
                {
                    Assert.False(device.IsReady);
                    Assert.Equal(HookState.ConnectFailed, device.HookState);
                    return Task.CompletedTask;
                }, "nobody-token");
            }
            finally
            {
                // The preferences are put back to alice's token, which the expired-token test
                // relies on for its refresh.
                OAuthFlow.StoreTokenInPreferences(DialpadProvider.Tag, new AccessToken("alice-token"));
            }
        }

        /// <summary>
        /// The expired token cannot reach Ready by itself. Ready here means the device took the
        /// token stored in the preferences for the Dialpad provider.
        /// </summary>
        [Fact]
        public async Task ExpiredTokenIsRefreshedFromPreferences()
        {
            await WithDevice(device =>
            {
                Assert.Equal(HookState.Ready, device.HookState);
                return Task.CompletedTask;
            }, "alice-expired");
        }

        [Fact]
        public async Task PeersAreTheCompanysUsers()
        {
            await WithDevice(async device =>
            {
                Peer[] peers = await Peers(device).FetchPeers();

                // Peers come back in id order, so peers[1] is Bob, user 5002.
                Assert.Equal(new[] { "5001", "5002", "5003" }, peers.Select(p => p.Id));
                Assert.Equal("Bob Baker", peers[1].Contact.Name);
                Assert.Equal("+15555550102", peers[1].Contact.Tel);
                Assert.Equal("bob@example.com", peers[1].Email);
            });
        }

        [Fact]
        public async Task PeerPhotoIsThatPeersAvatar()
        {
            await WithDevice(async device =>
            {
                Peer bob = (await Peers(device).FetchPeers()).Single(p => p.Id == "5002");
                RawPhoto photo = new RawPhoto(await Peers(device).FetchPeerProfile(bob));

                // The avatar is SVG text. The ">BB<" fragment tells Bob's image apart from the
                // owner's, which the next test checks with ">AA<".
                Assert.Equal("image/svg+xml", photo.MediaType);
                Assert.Contains(">BB<", photo.Text);
            });
        }

        [Fact]
        public async Task OwnPhotoIsTheOwnersAvatar()
        {
            await WithDevice(async device => Assert.Contains(">AA<", new RawPhoto(await Peers(device).FetchMyProfile()).Text));
        }

        [Fact]
        public async Task CallHistoryHoldsAnEndedCall()
        {
            await WithDevice(async device =>
            {
                await Telephony(device).MakeCallAsync(new PreparedNumber("5555550102"), new DialingEndpoint(new DialingEndpointInfo("5001-web", "5001-web", "web", DeviceClass.Voip, false)));
                Leg leg = server.Legs.Last(l => l.User.Id == "5001");
                // The 1100 ms wait makes the ended call last at least one second, which the
                // Duration range of 1 to 10 seconds below checks.
                await Task.Delay(1100);
                server.Hangup(leg.Id);

                CallHistoryItem[] history = await ((ICallHistoryFeature)device.GetFeature(FeatureType.CallHistory)).FetchCallHistory();

                // The history item id is the leg id as a string.
                CallHistoryItem item = Assert.Single(history, i => i.Id == leg.Id.ToString());
                Assert.Equal(CallDirection.Out, item.Direction);
                Assert.Equal("+15555550102", item.CalledContact.Tel);
                Assert.Equal("Bob Baker", item.CalledContact.Name);
                // Assert.Same needs the very same instance, so the history must reuse the device's
                // owner contact and not build an equal new one.
                Assert.Same(device.OwnerContactInt, item.CallerContact);
                Assert.InRange(item.Duration, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(10));
            });
        }

        /// <summary>
        /// A ten-digit number reaches the server in E164 with +1, while a short number such as 1234
        /// reaches it just as it was dialed.
        /// </summary>
        [Theory]
        [InlineData("5555550103", "+15555550103")]
        [InlineData("1234", "1234")]
        public async Task PlacedCallReachesDialpadOnTheChosenEndpoint(string dialed, string received)
        {
            await WithDevice(async device =>
            {
                await Telephony(device).MakeCallAsync(new PreparedNumber(dialed), new DialingEndpoint(new DialingEndpointInfo("5001-app", "5001-app", "app", DeviceClass.Voip, false)));

                Leg leg = server.Legs.Last(l => l.User.Id == "5001");
                Assert.Equal(received, leg.ContactPhone);
                // The id of the chosen dialing endpoint becomes the device id of the server leg.
                Assert.Equal("5001-app", leg.DeviceId);
                // The leg is hung up so that later tests that take the last leg of 5001 don't find
                // it still live.
                server.Hangup(leg.Id);
            });
        }

        [Fact]
        public async Task BlindTransferEndsOwnLegAndRingsTarget()
        {
            await WithDevice(async device =>
            {
                // Ring returns the id of the new incoming leg; the hub fills only once the device
                // has heard of it, hence the wait.
                long legId = server.Ring("5001", "+15550002222");
                await Until(() => Telephony(device).CallHub.Calls.Length == 1);

                // The dialing endpoint is null here, so a blind transfer is expected to work
                // without one.
                await Telephony(device).TransferBlind(Telephony(device).CallHub.Calls[0], new PreparedNumber("5555550103"), null);

                Assert.Equal("hangup", server.Legs.Single(l => l.Id == legId).State);
                Leg carol = server.Legs.Last(l => l.User.Id == "5003");
                // Carol, user 5003, must ring with the original caller's number, not the owner's.
                Assert.Equal(("ringing", "+15550002222"), (carol.State, carol.ContactPhone));
                await Until(() => Telephony(device).CallHub.Calls.Length == 0);
                server.Hangup(legId);
            });
        }

        [Fact]
        public async Task LiveCallsOfTheOwnerComeAndGoInTheHub()
        {
            // Bob's device runs alongside, so a call to Bob rings while Alice's hub is watched.
            // Alice's hub must end up holding only her own call.
            DialpadDevice bob = await Load("bob-token", "+15555550102");
            try
            {
                await WithDevice(async alice =>
                {
                    long bobCall = server.Ring("5002", "+15550001111");
                    await Until(() => Telephony(bob).CallHub.Calls.Length == 1);
                    long aliceCall = server.Ring("5001", "+15557654321");
                    await Until(() => Telephony(alice).CallHub.Calls.Length == 1);

                    Call call = Assert.Single(Telephony(alice).CallHub.Calls);
                    Assert.Equal(aliceCall.ToString(), call.HostId);
                    Assert.Equal(CallDirection.In, call.Direction);
                    Assert.Equal("+15557654321", call.Caller.Tel);
                    Assert.Equal("+15555550101", call.Called.Tel);
                    // The device's calls offer only BlindTransfer, narrower than the full set the
                    // base Call gives for any call that has not ended.
                    Assert.Equal(CallAction.BlindTransfer, call.Actions);
                    // The ringing state is captured first, so answering can be checked as any
                    // change of state without naming the state it moves to.
                    CallState ringing = call.State;
                    server.Answer(aliceCall);
                    await Until(() => call.State != ringing);
                    server.Hangup(aliceCall);
                    server.Hangup(bobCall);
                    await Until(() => Telephony(alice).CallHub.Calls.Length == 0);
                });
            }
            finally
            {
                await bob.Unload(false);
            }
        }

        [Fact]
        public async Task UnloadClosesTheWebsocket()
        {
            // The count is taken before loading because the server is shared and other devices may
            // still be connected.
            int clients = server.WebsocketClients;
            DialpadDevice device = await Load("alice-token");
            await Until(() => server.WebsocketClients == clients + 1);

            await device.Unload(false);

            Assert.Equal(HookState.Unloaded, device.HookState);
            Assert.False(device.IsReady);
            await Until(() => server.WebsocketClients == clients);
        }

        private class RawPhoto
        {
            public RawPhoto(PeerProfile profile)
            {
                MediaType = profile.Photo.MediaType;
                Text = Encoding.UTF8.GetString(profile.Photo.Data);
            }

            public string MediaType { get; }

            public string Text { get; }
        }
    }
}
