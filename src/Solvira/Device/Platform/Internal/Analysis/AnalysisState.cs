/*
 * Base for the analysis states; GetState casts each state's numeric ID to an
 * Analysis_Manager.State value.
 */
namespace Solvira.Device.Platform.Internal.Analysis
{
    public abstract class AnalysisState : StateMachine.State
    {
        public AnalysisState() : base() { }

        public virtual Analysis_Manager.State GetState() { return (Analysis_Manager.State)GetStateID(); }
    }
}
