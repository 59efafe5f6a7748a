// Stand-in for the host framework: the features a device offers (telephony with its call hub, peers,
// call history), each reachable by a host through a non-generic interface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UC.Common.Contacts;
using UC.Common.Graphics;

namespace UC.Common.Device.Features
{
    public enum CallState
    {
        None,
        Waiting,
        Offering,
        Dialing,
        Connecting,
        Connected,
        Hold,
        Ended
    }

    public enum CallDirection
    {
        In,
        Out
    }

    public enum MonitorResult
    {
        Monitored,
        Invalid
    }

    [Flags]
    public enum CallAction
    {
        AcceptCall = 1,
        RejectCall = 2,
        PickupCall = 4,
        JoinCall = 8,
        ParkCall = 16,
        ConferenceCalls = 32,
        UnAttendTransfer = 64,
        BlindTransfer = 128
    }

    public interface IFeature
    {
    }

    public abstract class FeatureBase<TDevice> : IFeature
        where TDevice : DeviceBase
    {
        protected FeatureBase(TDevice device)
        {
            Device = device;
        }

        public TDevice Device { get; }
    }

    public interface ITelephonyFeature : IFeature
    {
        CallHub CallHub { get; }

        Call CreateCall(CallUpdateInfo info);

        Task<Call> MakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint);

        Task TransferBlind(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint);
    }

    public abstract class TelephonyFeature<TDevice> : FeatureBase<TDevice>, ITelephonyFeature
        where TDevice : DeviceBase
    {
        protected TelephonyFeature(TDevice device)
            : base(device)
        {
            CallHub = new CallHub(this);
        }

        public CallHub CallHub { get; }

        public Task<Call> MakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint)
        {
            return InnerMakeCallAsync(destination, dialingEndpoint);
        }

        public abstract Call CreateCall(CallUpdateInfo info);

        protected abstract Task<Call> InnerMakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint, string origin = null);

        public abstract Task<Call> FeatureCall(PreparedNumber destination, DialingEndpoint dialingEndpoint);

        public abstract Task TransferBlind(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint);

        public abstract Task<Call> PickupCall(PreparedNumber destination, DialingEndpoint dialingEndpoint);

        protected abstract Task InnerAnswer(Call call, DialingEndpoint dialingEndpoint);

        public abstract Task Hangup(Call call);

        public abstract Task Hold(Call call);

        protected abstract Task InnerUnhold(Call call);

        public abstract Task Deflect(Call call, PreparedNumber destination);

        public abstract Task TransferComplete(Call heldcall, Call call);

        public abstract Task Conference(Call heldcall, Call call);
    }

    public class CallHub
    {
        private readonly ITelephonyFeature feature;

        private readonly List<Call> calls = new List<Call>();

        public CallHub(ITelephonyFeature feature)
        {
            this.feature = feature;
        }

        public event EventHandler<Call> CallChanged;

        public Call[] Calls
        {
            get
            {
                lock (calls)
                {
                    return calls.ToArray();
                }
            }
        }

        public void UpdateCall(CallUpdateInfo info)
        {
            Call call;
            lock (calls)
            {
                call = calls.FirstOrDefault(c => c.HostId == info.HostId);
                if (call == null)
                {
                    calls.Add(call = feature.CreateCall(info));
                }
                else
                {
                    call.Update(info);
                }
            }
            CallChanged?.Invoke(this, call);
        }

        public void RemoveCallByHostId(string hostId, bool notify)
        {
            Call call;
            lock (calls)
            {
                call = calls.FirstOrDefault(c => c.HostId == hostId);
                if (call == null)
                {
                    return;
                }
                calls.Remove(call);
                call.Update(new CallUpdateInfo(hostId, CallState.Ended) { Direction = call.Direction, Caller = call.Caller, Called = call.Called });
            }
            if (notify)
            {
                CallChanged?.Invoke(this, call);
            }
        }
    }

    public class CallUpdateInfo
    {
        public CallUpdateInfo(string hostId, CallState state)
        {
            HostId = hostId;
            State = state;
        }

        public string HostId { get; }

        public CallState State { get; }

        public CallDirection Direction { get; set; }

        public Contact Caller { get; set; }

        public Contact Called { get; set; }
    }

    public class Call
    {
        public Call(ITelephonyFeature parent, CallUpdateInfo info)
        {
            HostId = info.HostId;
            Update(info);
        }

        public string HostId { get; }

        public CallState State { get; private set; }

        public CallDirection Direction { get; private set; }

        public Contact Caller { get; private set; }

        public Contact Called { get; private set; }

        public virtual CallAction Actions => State == CallState.Ended ? 0 : CallAction.AcceptCall | CallAction.RejectCall | CallAction.PickupCall | CallAction.JoinCall | CallAction.ParkCall | CallAction.ConferenceCalls | CallAction.UnAttendTransfer | CallAction.BlindTransfer;

        internal void Update(CallUpdateInfo info)
        {
            State = info.State;
            Direction = info.Direction;
            Caller = info.Caller;
            Called = info.Called;
        }
    }

    public interface IPeerFeature : IFeature
    {
        Task<Peer[]> FetchPeers();

        Task<PeerProfile> FetchPeerProfile(Peer peer);

        Task<PeerProfile> FetchMyProfile();
    }

    public abstract class PeerFeature<TDevice> : FeatureBase<TDevice>, IPeerFeature
        where TDevice : DeviceBase
    {
        protected PeerFeature(TDevice device)
            : base(device)
        {
        }

        protected abstract Task<MonitorResult> InnerMonitorPeer(Peer peer);

        protected abstract Task InnerUnmonitorPeer(Peer peer);

        public abstract Task<Peer[]> FetchPeers();

        public abstract Task<Peer> FetchPeerById(string id);

        public abstract Task<PeerProfile> FetchMyProfile();

        public abstract Task<PeerProfile> FetchPeerProfile(Peer peer);
    }

    public class Peer
    {
        public Peer(IPeerFeature feature, string id, Contact contact, string email, string department, bool contactIsServer, Dictionary<string, string> extraFields)
        {
            Id = id;
            Contact = contact;
            Email = email;
            ExtraFields = extraFields;
        }

        public string Id { get; }

        public Contact Contact { get; }

        public string Email { get; }

        public Dictionary<string, string> ExtraFields { get; }
    }

    public class PeerProfile
    {
        public RawImage Photo { get; set; }
    }

    public interface ICallHistoryFeature : IFeature
    {
        Task<CallHistoryItem[]> FetchCallHistory();
    }

    public abstract class CallHistoryFeature<TDevice> : FeatureBase<TDevice>, ICallHistoryFeature
        where TDevice : DeviceBase
    {
        protected CallHistoryFeature(TDevice device)
            : base(device)
        {
        }

        public abstract Task<CallHistoryItem[]> FetchCallHistory();
    }

    public class CallHistoryItem
    {
        public CallHistoryItem(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public Contact CallerContact { get; set; }

        public Contact CalledContact { get; set; }

        public CallDirection Direction { get; set; }

        public DateTime StartTimeUtc { get; set; }

        public bool IsAnswered { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
