/*
 * Base for StaticVR states that exposes each state's numeric ID as a State value.
 */
namespace Solvira.Device.Platform.Internal.StaticVR
{
    public abstract class StaticVRState : StateMachine.State
    {
        protected StaticVRState() : base() { }
        public virtual State GetState()
        {
            return (State)GetStateID();
        }
    }
}
