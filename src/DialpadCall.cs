/*
 * Call subclass that only narrows the actions its base class offers.
 */
using UC.Common;
using UC.Common.Device;
using UC.Common.Device.Features;

namespace Device.Dialpad
{
    public class DialpadCall : Call
    {
        protected internal DialpadCall(ITelephonyFeature parent, CallUpdateInfo info) : base(parent, info)
        {
        }

        public override CallAction Actions
        {
            // Clears seven flags from the base set, so accept, reject, pickup, join, park,
            // conference and unattended transfer never show, whatever the base allows.
            get => base.Actions & ~CallAction.UnAttendTransfer & ~CallAction.JoinCall & ~CallAction.ParkCall &
                   ~CallAction.RejectCall & ~CallAction.ConferenceCalls & ~ CallAction.AcceptCall &
                   ~CallAction.PickupCall;
        }
    }
}
