// Stand-in for the host framework: the device base class with its load, keep-alive and unload
// cycle, the kinds of devices, and the profiles a provider answers.
using System;
using System.Threading;
using System.Threading.Tasks;
using UC.Common.Contacts;
using UC.Common.Core;
using UC.Common.Device.Features;
using UC.Common.Logging;

namespace UC.Common.Device
{
    public enum DeviceType
    {
        Dialpad,
        DialpadVoip
    }

    public enum DeviceClass
    {
        Voip
    }

    public enum FeatureType
    {
        Telephony,
        CallHistory,
        Peer
    }

    public enum HookState
    {
        None,
        Ready,
        ConnectFailed,
        Unloaded
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceDescriptionAttribute : Attribute
    {
        public DeviceDescriptionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public DeviceType DeviceType { get; set; }
    }

    public class DeviceLoadInfo
    {
        public AccessToken AccessToken { get; set; }

        public string InternalTel { get; set; }

        public string ExternalTel { get; set; }

        public string OwnerName { get; set; }

        public string Department { get; set; }

        public string Email { get; set; }
    }

    public class KeepAliveState
    {
    }

    public abstract class DeviceBase
    {
        private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(30);

        private readonly KeepAliveState keepAliveState = new KeepAliveState();

        private Timer keepAliveTimer;

        protected DeviceBase(DeviceType deviceType)
        {
            DeviceType = deviceType;
        }

        public event EventHandler StateChanged;

        public DeviceType DeviceType { get; }

        public DeviceLoadInfo LoadInfo { get; private set; }

        public Contact OwnerContactInt { get; protected set; }

        public Contact OwnerContactExt { get; protected set; }

        public bool IsReady { get; private set; }

        public HookState HookState { get; private set; }

        public abstract IFeature GetFeature(FeatureType type);

        protected abstract Task<object> InnerLoad(DeviceLoadInfo cfg);

        protected abstract Task KeepAliveProc(KeepAliveState arg);

        protected abstract Task InnerUnload(bool reset);

        /// <summary>Host call: loads the device, runs the keep-alive once, then on a timer until unload.</summary>
        public async Task Load(DeviceLoadInfo info)
        {
            LoadInfo = info;
            await InnerLoad(info);
            await KeepAlive();
            keepAliveTimer = new Timer(_ => _ = KeepAlive(), null, KeepAliveInterval, KeepAliveInterval);
        }

        public async Task Unload(bool reset)
        {
            keepAliveTimer?.Dispose();
            await InnerUnload(reset);
        }

        public Contact CreateContact(ContactInfo info)
        {
            return string.IsNullOrEmpty(info.Tel) ? new Contact(info) : new ExternalContact(info);
        }

        protected void ReadyState(bool isReady, HookState state = HookState.Ready)
        {
            bool changed = IsReady != isReady || HookState != state;
            IsReady = isReady;
            HookState = state;
            if (changed)
            {
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task KeepAlive()
        {
            try
            {
                await KeepAliveProc(keepAliveState);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "keep-alive failed", DeviceType.ToString());
            }
        }
    }

    public class DeviceProfile
    {
        public DeviceProfile(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Username { get; set; }

        public string Server { get; set; }

        public AccessToken AccessToken { get; set; }

        public DeviceClass DeviceClass { get; set; }

        public DeviceType DeviceType { get; set; }

        public DialingEndpointInfo[] DialingEndpoints { get; set; }
    }

    public class DialingEndpointInfo
    {
        public DialingEndpointInfo(string id, string address, string name, DeviceClass deviceClass, bool isDefault)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }
    }

    public class DialingEndpoint
    {
        public DialingEndpoint(DialingEndpointInfo info)
        {
            Id = info.Id;
        }

        public string Id { get; }
    }
}
