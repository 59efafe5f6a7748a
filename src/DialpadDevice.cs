/*
 * Connects a device to a Dialpad account and exposes telephony, call history and peer features on
 * top of one shared session. KeepAliveProc drives EnsureConnected, which under SessionLock builds
 * the session when none exists. Building it creates a REST client with token refresh, reads the
 * owner user, ensures a webhook and a subscription exist, then opens a websocket whose messages go
 * to DialpadTelephonyFeature.HandleCallEvent. Feature requests read the session through
 * SessionLock's reader lock with a short timeout. CloseSession swaps the session out for null
 * after disconnecting and disposing it, then marks the device not ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Device.Dialpad.Client;
using Device.Dialpad.Client.DTO;
using Device.Dialpad.Client.WsDTO;
using Device.DialPad.Client.DTO;
using Strings;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Contacts;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.Extensions;
using UC.Common.Graphics;
using UC.Common.Localization;
using UC.Common.Logging;
using UC.Common.Misc;
using UC.Common.Networking;
using UC.Common.OAuth;
using Contact = UC.Common.Contacts.Contact;

namespace Device.Dialpad;

[DeviceDescription("Dialpad", DeviceType = DeviceType.Dialpad)]
public class DialpadDevice : DeviceBase
{
	/// <summary>
	/// Bundles the REST client, the websocket client and the owner user fetched at connect time, so
	/// all three are replaced or released together.
	/// </summary>
	private class DialpadSession : IDisposable
	{
		private readonly DialpadClient client;

		private readonly DialpadWsClient wsClient;

		private readonly UserDto owner;

		public DialpadClient Client => client;

		public DialpadWsClient WsClient => wsClient;

		public UserDto Owner => owner;

		public DialpadSession(DialpadClient client, DialpadWsClient wsClient, UserDto owner)
		{
			this.client = client;
			this.wsClient = wsClient;
			this.owner = owner;
		}

		/// <summary>
		/// Only the websocket has a disconnect step; with no websocket this completes at once.
		/// </summary>
		public Task DisconnectAsync()
		{
			return WsClient?.Disconnect() ?? Task.CompletedTask;
		}

		/// <summary>
		/// Both clients are disposed, and each null client is skipped.
		/// </summary>
		public void Dispose()
		{
			Client?.Dispose();
			WsClient?.Dispose();
		}
	}

	private class DialpadPeerFeature : PeerFeature<DialpadDevice>
	{
		public DialpadPeerFeature(DialpadDevice device)
			: base(device)
		{
		}

		protected override Task<MonitorResult> InnerMonitorPeer(Peer peer)
		{
			return Task.FromResult(MonitorResult.Invalid);
		}

		protected override Task InnerUnmonitorPeer(Peer peer)
		{
			return Task.CompletedTask;
		}

		public override Task<Peer[]> FetchPeers()
		{
			// The session is read under SessionLock, so peers are listed from whatever session
			// KeepAliveProc has connected.
			return base.Device.SessionLock.ReaderLockForResult(LoadPeers, shortTimeout: true);
		}

		public override Task<Peer> FetchPeerById(string id)
		{
			throw new NotImplementedException();
		}

		public override Task<PeerProfile> FetchMyProfile()
		{
			return base.Device.SessionLock.ReaderLockForResult(LoadMyProfile, shortTimeout: true);
		}

		public override Task<PeerProfile> FetchPeerProfile(Peer peer)
		{
			// CreatePeer stores the user's image URL in ExtraFields under this key, and it is read
			// back here; a peer without that entry gets a null profile and no request is made.
			string imageUrl = peer.ExtraFields?.GetValueOrDefault(StringTable.CachedText12());
			if (imageUrl == null)
			{
				return Task.FromResult((PeerProfile)null);
			}
			return LoadProfile(new Uri(imageUrl));
		}

		/// <summary>
		/// A null URI or a null avatar both give a null profile, so callers see "no photo" the same
		/// way in either case.
		/// </summary>
		private async Task<PeerProfile> LoadProfile(Uri imageUri)
		{
			RawImage rawImage = ((imageUri == null) ? null : (await base.Device.SessionLock.ReaderLockForResult((DialpadSession session) => session.Client.FetchAvatar(imageUri), shortTimeout: true)));
			if (rawImage == null)
			{
				return null;
			}
			return new PeerProfile
			{
				Photo = rawImage
			};
		}

		/// <summary>
		/// A null Users list is turned into an empty sequence, which gives an empty array and not
		/// an exception.
		/// </summary>
		private async Task<Peer[]> LoadPeers(DialpadSession session)
		{
			return (await session.Client.GetUsers()).Users.ToEnumerableWithNullCheck().Select(CreatePeer)
				.ToArray();
		}

		/// <summary>
		/// Only the first email and first phone number are kept. The display name is first name,
		/// separator string, last name.
		/// </summary>
		private Peer CreatePeer(UserDto user)
		{
			string email = user.Emails?.FirstOrDefault();
			string phone = user.PhoneNumbers?.FirstOrDefault();
			return new Peer(this, user.Id, base.Device.CreateContact(new ContactInfo(phone, user.FirstName + StringTable.CachedText13() + user.LastName, null)), email, null, contactIsServer: false, UC.Common.Utils.DictionaryUtils.CreateDictionaryAndAdd(StringTable.CachedText12(), user.ImageUrl.ToString()));
		}

		private Task<PeerProfile> LoadMyProfile(DialpadSession session)
		{
			return LoadProfile(session.Owner.ImageUrl);
		}
	}

	private class DialpadCallHistoryFeature : CallHistoryFeature<DialpadDevice>
	{
		public DialpadCallHistoryFeature(DialpadDevice device)
			: base(device)
		{
		}

		/// <summary>
		/// The export is asynchronous on the server: LoadCallHistory starts a stats request and
		/// then polls for its download URL.
		/// </summary>
		public override Task<CallHistoryItem[]> FetchCallHistory()
		{
			return base.Device.SessionLock.ReaderLockForResult(LoadCallHistory, shortTimeout: true);
		}

		private async Task<CallHistoryItem[]> LoadCallHistory(DialpadSession session)
		{
			// Asks for the owner's records from 10 days back up to today.
			StatsInitiateDto dto = new StatsInitiateDto
			{
				DaysAgoStart = 10L,
				DaysAgoEnd = 0L,
				ExportType = StringTable.CachedText51(),
				IsToday = false,
				StatType = StringTable.CachedText52(),
				TargetType = StringTable.CachedText38(),
				TargetId = session.Owner.Id,
				Timezone = StringTable.CachedText53()
			};
			StatsInitiateResponseDto initiateResult = await session.Client.StatsInitiate(dto);
			List<CallHistoryItem> list = new List<CallHistoryItem>();
			// Polls at most five times. Each poll with no download URL waits 1000 ms, so an export
			// that never becomes ready costs about 5 s of delay and gives an empty array.
			for (int i = 0; i < 5; i++)
			{
				StatsResultDto statsResult = await session.Client.GetStatsResult(initiateResult.RequestId);
				if (statsResult.DownloadUrl.IsNullOrEmpty())
				{
					await Task.Delay(1000);
					continue;
				}
				string csv = await session.Client.HttpClient.GetStringAsync(statsResult.DownloadUrl);
				// The CSV is parsed with ',' as separator and a header row, and cells are then
				// read by column name.
				CsvFile file = CsvFile.ParseString(csv, ',', true);
				list.AddRange(file.Lines.Select(delegate(string[] line, int row)
				{
					string callId = file[row, StringTable.CachedText54()];
					DateTime startTime = DateTime.Parse(file[row, StringTable.CachedText55()]);
					DateTime endTime = DateTime.Parse(file[row, StringTable.CachedText56()]);
					// A direction matching this string, ignoring case, is inbound; any other value
					// counts as outbound.
					CallDirection direction = (file[row, StringTable.CachedText57()].Equals(StringTable.CachedText14(), StringComparison.OrdinalIgnoreCase) ? CallDirection.In : CallDirection.Out);
					string name = file[row, StringTable.CachedText58()];
					_ = file[row, StringTable.CachedText59()];
					// Duration comes from the timestamps. For example, a start of 10:00:00 and an
					// end of 10:03:30 give 3 minutes 30 seconds.
					TimeSpan duration = endTime - startTime;
					string phone = file[row, StringTable.CachedText60()];
					Contact contact = base.Device.CreateContact(new ContactInfo(phone, name, null));
					// The owner's internal contact takes the caller slot for outbound rows and the
					// called slot for inbound rows. The row's own party fills the other slot.
					Contact callerContact = ((direction == CallDirection.Out) ? base.Device.OwnerContactInt : contact);
					Contact calledContact = ((direction == CallDirection.Out) ? contact : base.Device.OwnerContactInt);
					return new CallHistoryItem(callId)
					{
						CalledContact = calledContact,
						CallerContact = callerContact,
						Direction = direction,
						StartTimeUtc = startTime,
						IsAnswered = true,
						Duration = duration
					};
				}));
				// After one URL is found and parsed, polling stops.
				break;
			}
			return list.ToArray();
		}
	}

	private class DialpadTelephonyFeature : TelephonyFeature<DialpadDevice>
	{
		/// <summary>
		/// Maps server call-state names to CallState, ignoring case. It is filled once by the
		/// static constructor.
		/// </summary>
		private static readonly Dictionary<string, CallState> callStates;

		public DialpadTelephonyFeature(DialpadDevice device)
			: base(device)
		{
		}

		public override Call CreateCall(CallUpdateInfo info)
		{
			return new DialpadCall(this, info);
		}

		/// <summary>
		/// Runs under the session read lock because the owner id comes from the current session.
		/// </summary>
		protected override Task<Call> InnerMakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint, string origin = null)
		{
			return base.Device.SessionLock.ReaderLockForResult(async (DialpadSession session) =>
			{
				await session.Client.MakeCall(new MakeCallDto
				{
					UserId = session.Owner.Id,
					PhoneNumber = ((destination.DialString.Length > 6) ? AreaProvider.Default.CreateNumber(destination.DialString, (base.Device.OwnerContactExt as ExternalContact)?.Number?.Area).E164 : destination.DialString),
					DeviceId = dialingEndpoint.Id
				});
				// No Call object is returned here; outbound call progress is reported through
				// HandleCallEvent when websocket events arrive.
				return (Call)null;
			}, shortTimeout: true);
		}

		public override Task<Call> FeatureCall(PreparedNumber destination, DialingEndpoint dialingEndpoint)
		{
			throw new NotImplementedException();
		}

		public override Task TransferBlind(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint)
		{
			return base.Device.SessionLock.ReaderLockForResult(async (DialpadSession session) =>
			{
				await session.Client.Transfer(call.HostId, new TransferDto
				{
					TransferState = StringTable.CachedText65(),
					TransferToNumber = ((destination.DialString.Length > 6) ? AreaProvider.Default.CreateNumber(destination.DialString, (base.Device.OwnerContactExt as ExternalContact)?.Number?.Area).E164 : destination.DialString)
				});
				return Task.CompletedTask;
			}, shortTimeout: true);
		}

		public override Task<Call> PickupCall(PreparedNumber destination, DialingEndpoint dialingEndpoint)
		{
			throw new NotImplementedException();
		}

		protected override Task InnerAnswer(Call call, DialingEndpoint dialingEndpoint)
		{
			throw new NotImplementedException();
		}

		public override Task Hangup(Call call)
		{
			throw new NotImplementedException();
		}

		public override Task Hold(Call call)
		{
			throw new NotImplementedException();
		}

		protected override Task InnerUnhold(Call call)
		{
			throw new NotImplementedException();
		}

		public override Task Deflect(Call call, PreparedNumber destination)
		{
			throw new NotImplementedException();
		}

		public override Task TransferComplete(Call heldcall, Call call)
		{
			throw new NotImplementedException();
		}

		public override Task Conference(Call heldcall, Call call)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Handles each websocket message from Connect. It drops events for other users and states
		/// mapped to None, removes ended calls, and otherwise creates or updates the call in
		/// CallHub under the event's call id.
		/// </summary>
		internal void HandleCallEvent(CallEventDto callEvent, UserDto owner)
		{
			string callId = callEvent.CallId.ToString();
			// A state name missing from the table yields the enum's default value and not an
			// exception.
			CallState state = callStates.GetValueOrDefault(callEvent.State);
			if (callEvent.Target.Id != owner.Id)
			{
				return;
			}
			if (state == CallState.None)
			{
				return;
			}
			if (state == CallState.Ended)
			{
				base.CallHub.RemoveCallByHostId(callId, true);
				return;
			}
			bool isInbound = callEvent.Direction == StringTable.CachedText14();
			// For inbound calls the remote contact is the caller and the target user is the called
			// party; outbound swaps them.
			string callerPhone = (isInbound ? callEvent.Contact?.Phone : callEvent.Target?.Phone);
			string callerName = (isInbound ? callEvent.Contact?.Name : callEvent.Target?.Name);
			string calledPhone = (isInbound ? callEvent.Target?.Phone : callEvent.Contact?.Phone);
			string calledName = (isInbound ? callEvent.Target?.Name : callEvent.Contact?.Name);
			// When an inbound call came through an entry point, that entry point replaces the
			// target user as the called party.
			if (isInbound && callEvent.EntryPointTarget != null)
			{
				calledPhone = callEvent.EntryPointTarget.Phone;
				calledName = callEvent.EntryPointTarget.Name;
			}
			Contact caller = base.Device.CreateContact(new ContactInfo(callerPhone, callerName, null));
			Contact called = base.Device.CreateContact(new ContactInfo(calledPhone, calledName, null));
			// An outbound call in a hold state is reported as Connecting.
			if (state == CallState.Hold && !isInbound)
			{
				state = CallState.Connecting;
			}
			base.CallHub.UpdateCall(new CallUpdateInfo(callId, state)
			{
				Direction = (isInbound ? CallDirection.In : CallDirection.Out),
				Called = called,
				Caller = caller
			});
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so two equal names (ignoring case) would make
		/// this type fail to initialize. Several names share Ended, Hold or None, and
		/// HandleCallEvent discards every name mapped to None.
		/// </summary>
		static DialpadTelephonyFeature()
		{
			Dictionary<string, CallState> dictionary = new Dictionary<string, CallState>(StringComparer.OrdinalIgnoreCase);
			dictionary.Add(StringTable.CachedText15(), CallState.Waiting);
			dictionary.Add(StringTable.CachedText16(), CallState.Ended);
			dictionary.Add(StringTable.CachedText17(), CallState.Connected);
			dictionary.Add(StringTable.CachedText18(), CallState.Hold);
			dictionary.Add(StringTable.CachedText19(), CallState.Dialing);
			dictionary.Add(StringTable.CachedText20(), CallState.Offering);
			dictionary.Add(StringTable.CachedText21(), CallState.Hold);
			dictionary.Add(StringTable.CachedText22(), CallState.Ended);
			dictionary.Add(StringTable.CachedText23(), CallState.None);
			dictionary.Add(StringTable.CachedText24(), CallState.None);
			dictionary.Add(StringTable.CachedText25(), CallState.None);
			dictionary.Add(StringTable.CachedText26(), CallState.None);
			dictionary.Add(StringTable.CachedText27(), CallState.None);
			dictionary.Add(StringTable.CachedText28(), CallState.Ended);
			dictionary.Add(StringTable.CachedText29(), CallState.Ended);
			dictionary.Add(StringTable.CachedText30(), CallState.None);
			dictionary.Add(StringTable.CachedText31(), CallState.None);
			dictionary.Add(StringTable.CachedText32(), CallState.None);
			dictionary.Add(StringTable.CachedText33(), CallState.None);
			callStates = dictionary;
		}
	}

	private readonly DialpadTelephonyFeature telephony;

	private readonly DialpadCallHistoryFeature callHistory;

	private readonly DialpadPeerFeature peers;

	/// <summary>
	/// Holds the one active session, or null when disconnected. Every feature reads it and Connect
	/// or DisposeSession replaces it.
	/// </summary>
	private readonly AsyncLocked<DialpadSession> sessionLock = new AsyncLocked<DialpadSession>();

	private AsyncLocked<DialpadSession> SessionLock => sessionLock;

	public DialpadDevice()
		: base(DeviceType.Dialpad)
	{
		telephony = new DialpadTelephonyFeature(this);
		peers = new DialpadPeerFeature(this);
		callHistory = new DialpadCallHistoryFeature(this);
	}

	/// <summary>
	/// Feature types other than these three get null.
	/// </summary>
	public override IFeature GetFeature(FeatureType type)
	{
		return type switch
		{
			FeatureType.Telephony => telephony, 
			FeatureType.CallHistory => callHistory, 
			FeatureType.Peer => peers, 
			_ => null, 
		};
	}

	/// <summary>
	/// Loading does not connect; the session is created later by KeepAliveProc through
	/// EnsureConnected.
	/// </summary>
	protected override Task<object> InnerLoad(DeviceLoadInfo cfg)
	{
		return Task.FromResult<object>(null);
	}

	protected override async Task KeepAliveProc(KeepAliveState arg)
	{
		try
		{
			// The device is marked ready only when EnsureConnected reports true, which Connect
			// returns just for a session it built now.
			if (await EnsureConnected())
			{
				ReadyState(isReady: true);
			}
		}
		catch (Exception)
		{
			// A failed connect clears any session and records ConnectFailed, and the exception is
			// rethrown to the keep-alive caller.
			await CloseSession(HookState.ConnectFailed);
			throw;
		}
	}

	protected override Task InnerUnload(bool reset)
	{
		return CloseSession(HookState.Unloaded);
	}

	private async Task CloseSession(HookState state)
	{
		await SessionLock.UpdateObject(DisposeSession);
		ReadyState(isReady: false, state);
	}

	/// <summary>
	/// Returns null, which is the value handed back to SessionLock.UpdateObject in place of the
	/// session. Disconnect errors are logged and not thrown.
	/// </summary>
	private static async Task<DialpadSession> DisposeSession(DialpadSession session)
	{
		using (session)
		{
			try
			{
				await (session?.DisconnectAsync() ?? Task.CompletedTask);
				session?.Dispose();
			}
			catch (Exception ex)
			{
				Logger.Exception(ex, StringTable.CachedText61(), StringTable.CachedText41());
			}
		}
		return null;
	}

	private Task<bool> EnsureConnected()
	{
		return SessionLock.UpdateObjectForResult(Connect, null);
	}

	/// <summary>
	/// With an existing session this returns (false, current) and leaves it unchanged. Otherwise it
	/// builds every part and returns (true, new session). Any failure disposes the parts built so
	/// far and rethrows.
	/// </summary>
	private async Task<Tuple<bool, DialpadSession>> Connect(DialpadSession current)
	{
		if (current != null)
		{
			return new Tuple<bool, DialpadSession>(item1: false, current);
		}
		DialpadClient client = null;
		DialpadWsClient ws = null;
		UserDto ownerDto = null;
		try
		{
			// The refresh callback gets new tokens through OAuthFlow from stored preferences when
			// the client needs them.
			client = new DialpadClient(LoadInfo.AccessToken, async (AccessToken _) => await OAuthFlow.RefreshTokenFromPreferences(DialpadProvider.GetOAuthParams(), StringTable.CachedText1()), StringTable.CachedText34(), HttpClientFactory.Default.CreateHttpClient(CreateLoggingHandler));
			ownerDto = await client.GetUser(StringTable.CachedText35());
			Uri uri = new Uri(Branding.Login.WebsocketServer.Value);
			// The webhook address is derived from the host of the branded websocket server, so
			// webhook and websocket point at the same host.
			Uri webhookUri = new Uri(StringTable.CachedText36() + uri.Host + StringTable.CachedText37());
			WebhookListResponseDto webhooksResult = await client.GetWebhooks();
			// An existing webhook is reused when its host matches, ignoring case; one is created
			// only when none matches.
			WebhookDto webhookDto = webhooksResult.Items.ToEnumerableWithNullCheck().FirstOrDefault((WebhookDto webhook) => webhook.HookUrl.Host.Equals(webhookUri.Host, StringComparison.OrdinalIgnoreCase));
			if (webhookDto == null)
			{
				webhookDto = await client.CreateWebhook(webhookUri);
			}
			SubscriptionListResponseDto subscriptionsResult = await client.GetSubscriptions(ownerDto.Id);
			// A subscription is created only if none of the owner's subscriptions refers to this
			// webhook. The new one covers the owner's calls and lists a single call-state entry.
			if (subscriptionsResult.Items.ToEnumerableWithNullCheck().FirstOrDefault((SubscriptionDto subscription) => subscription.Webhook?.Id == webhookDto?.Id) == null)
			{
				await client.CreateSubscription(new CreateSubscriptionDto
				{
					Enabled = true,
					GroupCallsOnly = false,
					WebhookId = webhookDto.Id,
					TargetId = ownerDto.Id,
					TargetType = StringTable.CachedText38(),
					CallStates = new string[1] { StringTable.CachedText39() }
				});
			}
			ws = new DialpadWsClient(Branding.Login.WebsocketServer.Value, LogReceived);
			// The handler is set before Connect so messages arriving right after connecting have
			// somewhere to go. Each message is cast to CallEventDto and checked against the owner
			// read above.
			ws.MessageHandler = delegate(object message)
			{
				telephony.HandleCallEvent((CallEventDto)message, ownerDto);
			};
			await ws.Connect();
		}
		catch (Exception ex)
		{
			Logger.Exception(ex, StringTable.CachedText40(), StringTable.CachedText41());
			client?.Dispose();
			ws?.Dispose();
			throw;
		}
		// Owner contacts are set only after every remote step has succeeded, from the device's
		// load settings and not from the Dialpad user.
		base.OwnerContactInt = CreateContact(new ContactInfo
		{
			Tel = LoadInfo.InternalTel,
			DisplayName = LoadInfo.OwnerName,
			InternalInfo = new ContactInfo.InternalContactInfo
			{
				Department = LoadInfo.Department,
				Email = LoadInfo.Email
			}
		});
		base.OwnerContactExt = CreateContact(new ContactInfo(LoadInfo.ExternalTel, LoadInfo.OwnerName, null));
		return new Tuple<bool, DialpadSession>(item1: true, new DialpadSession(client, ws, ownerDto));
	}

	/// <summary>
	/// Routes all HTTP traffic of the REST client through the data logger in both directions.
	/// </summary>
	private HttpMessageHandler CreateLoggingHandler(HttpClientHandler handler)
	{
		return new HttpClientLoggingHandler2(handler, LogSent, LogReceived);
	}

	private void LogSent(string data)
	{
		DataLogger.Log(base.DeviceType.ToString(), DataDirection.Send, data);
	}

	/// <summary>
	/// Also passed to the websocket client, so its received data is logged under the same device
	/// type.
	/// </summary>
	private void LogReceived(string data)
	{
		DataLogger.Log(base.DeviceType.ToString(), DataDirection.Receive, data);
	}
}
