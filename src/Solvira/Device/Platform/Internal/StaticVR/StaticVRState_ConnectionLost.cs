/*
 * Platform search after a lost connection: the timeout is raised to 60 seconds, set after
 * base.Enter because Enter resets it to 15.
 */
namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_ConnectionLost : StaticVRState_Research
    {
        public StaticVRState_ConnectionLost() { }

        public override void Enter()
        {
            base.Enter();
            duration = 60;
        }

        public override int GetStateID() { return State.ConnectionLost.GetValue(); }
    }
}
