using System;
using System.Threading.Tasks;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    /// <summary>The link to the SCN6 actuator controller (members only; see the surge issue).</summary>
    public class SCN6_SocketCommunication
    {
        public enum MessageType { SetSpeedSCN6, MoveSCN6, StopMoveSCN6 }

        public State State { get; private set; } = State.Disabled;
        public bool FailureHappened { get; private set; }

        public Task<string> Initialize(UInt16 portIndex) { throw new NotImplementedException(); }
        public Task<bool> SendData(MessageType type, string data) { throw new NotImplementedException(); }
        public Task<string> Close(bool emergency) { throw new NotImplementedException(); }
    }
}
