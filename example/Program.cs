// The start: a short console host that plays the host program's part. It signs in through the
// plug-in's provider, loads its device and takes typed commands, against the stand-in server by default.
using System;
using System.Linq;
using System.Threading.Tasks;
using Device.Dialpad;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Contacts;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.Networking;
using UC.Common.OAuth;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Printed at start and for any line the switch does not match, including call or transfer
        /// with too few words, since their when-guards then fail and the line falls to default.
        /// </summary>
        private const string Help = "commands: peers, photo [peer-id], history, call <number> [endpoint-id], transfer <host-id> <number>, calls, quit";

        public static async Task Main(string[] args)
        {
            HttpClientFactory.Default.Redirects["https://dialpad.com"] = Option(args, "--api", "http://127.0.0.1:5080");
            Branding.Login.WebsocketServer.Value = Option(args, "--ws", "ws://127.0.0.1:5081/");
            OAuthFlow.StoreTokenInPreferences(DialpadProvider.Tag, new AccessToken(Option(args, "--token", "alice-token")));

            var provider = new DialpadProvider();
            LoginCredentials credentials = await provider.ProvideCredentials(new LoginCredentials(), provider.Id, false);
            UserProfile profile = await provider.GetUserProfile(credentials);
            Console.WriteLine($"signed in as {credentials.Username}: user {profile.UserId}, {profile.Name}, {profile.ExternalTel}, {profile.Email}");
            // Only the first device profile is read, and an empty profile array throws here; its
            // endpoints are the ones the call command picks from, by id or else the first.
            DialingEndpointInfo[] endpoints = (await provider.GetDeviceProfiles(credentials))[0].DialingEndpoints;
            foreach (DialingEndpointInfo endpoint in endpoints)
            {
                Console.WriteLine($"endpoint {endpoint.Id}: {endpoint.Name}");
            }

            var device = new DialpadDevice();
            // Each feature is cast directly, so a feature of another type throws
            // InvalidCastException here rather than giving null.
            var telephony = (ITelephonyFeature)device.GetFeature(FeatureType.Telephony);
            var peers = (IPeerFeature)device.GetFeature(FeatureType.Peer);
            var history = (ICallHistoryFeature)device.GetFeature(FeatureType.CallHistory);
            // Both handlers are attached before Load, so changes raised while the device loads are
            // printed too.
            device.StateChanged += (sender, e) => Console.WriteLine($"device: ready {device.IsReady}, {device.HookState}");
            telephony.CallHub.CallChanged += (sender, call) => Console.WriteLine("call " + Describe(call));
            await device.Load(new DeviceLoadInfo { AccessToken = credentials.AccessToken, InternalTel = profile.InternalTel, ExternalTel = profile.ExternalTel, OwnerName = profile.Name, Email = profile.Email });

            Console.WriteLine(Help);
            // Reads until input ends or a trimmed line is quit; either way the loop falls through
            // to unload the device.
            for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            {
                // Empty entries are dropped, so repeated spaces add no words; a blank line gives
                // no words, FirstOrDefault gives null and the help is printed.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words.FirstOrDefault())
                    {
                        case "peers":
                            foreach (Peer peer in await peers.FetchPeers())
                            {
                                Console.WriteLine($"{peer.Id}: {Name(peer.Contact)}, {peer.Email}");
                            }
                            break;
                        case "photo":
                            // With an id the peers are fetched again to find it, and an unknown id
                            // throws and is reported as failed; with none the user's own profile
                            // is fetched, and a null profile prints no photo.
                            PeerProfile photo = words.Length > 1
                                ? await peers.FetchPeerProfile((await peers.FetchPeers()).FirstOrDefault(p => p.Id == words[1]) ?? throw new ArgumentException("no peer " + words[1]))
                                : await peers.FetchMyProfile();
                            Console.WriteLine(photo == null ? "no photo" : $"{photo.Photo.MediaType}, {photo.Photo.Data.Length} bytes");
                            break;
                        case "history":
                            foreach (CallHistoryItem item in await history.FetchCallHistory())
                            {
                                Console.WriteLine($"{item.Id}: {item.Direction}, from {Name(item.CallerContact)} to {Name(item.CalledContact)}, {item.StartTimeUtc:u}, {item.Duration}");
                            }
                            break;
                        case "call" when words.Length > 1:
                            // words[2] is an optional endpoint id: call 200 dials 200 on the first
                            // endpoint, call 200 e2 on the endpoint whose id is e2, and an unknown
                            // id throws before any call is made.
                            DialingEndpointInfo chosen = words.Length > 2 ? endpoints.FirstOrDefault(e => e.Id == words[2]) ?? throw new ArgumentException("no endpoint " + words[2]) : endpoints[0];
                            await telephony.MakeCallAsync(new PreparedNumber(words[1]), new DialingEndpoint(chosen));
                            Console.WriteLine($"calling {words[1]} on {chosen.Name}");
                            break;
                        case "transfer" when words.Length > 2:
                            // The call is found by the host id that calls prints first on each
                            // line; with several matches the first is taken.
                            Call call = telephony.CallHub.Calls.FirstOrDefault(c => c.HostId == words[1]) ?? throw new ArgumentException("no call " + words[1]);
                            await telephony.TransferBlind(call, new PreparedNumber(words[2]), null);
                            Console.WriteLine($"transferred {words[1]} to {words[2]}");
                            break;
                        case "calls":
                            Array.ForEach(telephony.CallHub.Calls, c => Console.WriteLine(Describe(c)));
                            break;
                        default:
                            Console.WriteLine(Help);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failing command only prints its message, and the loop goes on to the next
                    // line.
                    Console.WriteLine("failed: " + ex.Message);
                }
            }
            await device.Unload(false);
        }

        private static string Option(string[] args, string name, string fallback)
        {
            return args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;
        }

        private static string Name(Contact contact)
        {
            // A null contact prints as an empty name and number, ' <>', rather than throwing.
            return $"{contact?.Name} <{contact?.Tel}>";
        }

        private static string Describe(Call call)
        {
            return $"{call.HostId}: {call.State}, {call.Direction}, from {Name(call.Caller)} to {Name(call.Called)}, actions {call.Actions}";
        }
    }
}
