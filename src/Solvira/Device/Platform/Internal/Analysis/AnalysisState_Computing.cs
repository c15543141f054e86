/*
 * Runs the record's Compute on a background thread, then hands the result on. Enter clears the
 * done flag and starts the thread. Process polls the flag on each tick and moves to Waiting once
 * it is set. Exit stops the thread if it is still running, logs the result, and passes the result
 * to the manager's callback.
 */
using static LorreNix.GameConsole;

using LorreNix;

namespace Solvira.Device.Platform.Internal.Analysis
{
    public class AnalysisState_Computing : AnalysisState
    {
        private ThreadController _threadController;
        /// <summary>
        /// Written by the worker thread and read by Process on the main thread; volatile so that
        /// the main thread sees the write.
        /// </summary>
        private volatile bool _computationEnded = false;

        public AnalysisState_Computing() : base() { }

        public override void Enter()
        {
            base.Enter();

            Log("[Analysis] Enter State_Computing", (Analysis_Manager.Instance?.GetRecord()?.Count ?? 0) + " elements", Analysis_Manager.Verbose);

            _computationEnded = false;

            _threadController = ThreadController.Instantiate(Analysis_Manager.Instance?.transform, "Analysis_ThreadController");
            // Not aborted on quit: the manager holds the quit until the result is exported.
            _threadController.StartThread(Thread, null, false);
        }

        public override StateMachine.State Process()
        {
            // Result ready
            if (_computationEnded)
            {
                return new AnalysisState_Waiting();
            }
            return base.Process();
        }

        public override void Exit()
        {
            Log("[Analysis] Exit State_Computing", string.Empty, Analysis_Manager.Verbose);
            
            if (_threadController != null && _threadController.IsRunning())
                _threadController.StopThread();

            Log("[Analysis] Computation done", Analysis_Manager.Instance?.GetRecord()?.GetResult()?.ToString() ?? "Error : result is null", true);

            if (Analysis_Manager.Instance?.GetRecord()?.GetResult() != null)
            {
                if (Analysis_Manager.Instance?.computedResultCallback != null)
                {
                    // A result built from fewer than 64 recorded elements is not exported. For
                    // example, 40 elements logs a warning and the callback is not called.
                    if ((Analysis_Manager.Instance?.GetRecord()?.Count ?? 0) < 64)
                    {
                        LogWarning("[Analysis] Exportation skipped", "Invalid Data", true);

                    }
                    else
                        Analysis_Manager.Instance.computedResultCallback.Invoke(Analysis_Manager.Instance?.GetRecord()?.GetResult());
                }
            }
            base.Exit();
        }

        public override int GetStateID() { return Analysis_Manager.State.Computing.GetValue(); }

        /// <summary>
        /// Worker body: the flag is set only after Compute returns, so Process stays in this state
        /// for the whole computation.
        /// </summary>
        private void Thread()
        {
            _computationEnded = false;
            Analysis_Manager.Instance?.GetRecord()?.Compute();
            _computationEnded = true;
        }
    }
}
