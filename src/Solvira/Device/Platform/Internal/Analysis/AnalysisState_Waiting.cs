/*
 * Idle analysis state: Process only defers to the base state, so the machine stays here until
 * another state is forced.
 */
namespace Solvira.Device.Platform.Internal.Analysis
{
    public class AnalysisState_Waiting : AnalysisState
    {
        public AnalysisState_Waiting() : base() { }

        public override StateMachine.State Process()
        {
            return base.Process();
        }

        public override int GetStateID() { return Analysis_Manager.State.Waiting.GetValue(); }
    }
}
