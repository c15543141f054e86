using LorreNix;

using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

using static LorreNix.GameConsole;

namespace Solvira.Device.Platform.Internal.Analysis
{
    public class Analysis_Manager : Singleton<Analysis_Manager>
    {
        public delegate void ComputedResultCallback(AnalysisResult computedResult);
        public enum State { Waiting, Recording, Computing, Error }

        public ComputedResultCallback computedResultCallback;
        private AnalysisRecord _analysisRecord;
        private StateMachine _stateMachine;
        private bool _shutdownInProgress;
        private bool _isExportationInProgress;

        [Header("Debug")]
        public bool verbose = true;
        
        internal void StartExportation() => _isExportationInProgress = true;
        internal void StopExportation() => _isExportationInProgress = false;

        public static bool Verbose => Instance == null?false: Instance.verbose;

        // AWAKE --------------------------
        protected override void Awake()
        {
            base.Awake();
            _stateMachine = new StateMachine(new AnalysisState_Waiting());
        }

        // UPDATE --------------------------
        void Update()
        {
            if (_stateMachine?.IsRunning() == true)
                _stateMachine.Process();
        }

        public static void StartRecording()
        {
            if (Instance != null)
            {
                Log("[Anaysis] Start recording", string.Empty, Verbose);
                Instance._analysisRecord = new AnalysisRecord();
                Instance._stateMachine.ForceState(new AnalysisState_Recording());
            }
            else
            {
                LogError("[Anaysis] Can't start recording", "Can't find an instance of Analysis_Manager", true);
            }
        }

        public static void StopRecording()
        {
            if (GetState() == State.Recording)
            {
                Log("[Anaysis] Stop recording", "Prepare for exportation", Verbose);
                Instance._stateMachine.ForceState(new AnalysisState_Computing());
            }
        }

        public static State GetState()
        {
            return Instance?._stateMachine == null || !Instance._stateMachine.IsRunning() ? State.Error : (State)Instance._stateMachine.GetStateID();
        }

        public static bool IsShutdownInProgress() => Instance._shutdownInProgress;

        public static AnalysisResult GetResult() => Instance?._analysisRecord?.GetResult();

        public static bool IsComputationComplete() => GetResult() != null;

        internal void NewRecord() => _analysisRecord = new AnalysisRecord();

        internal AnalysisRecord GetRecord() => _analysisRecord;

        /// <summary>
        /// Function called when an external initiate a closure
        /// </summary>
        /// <returns><c>True</c> if closure is authorized</returns>
        public bool WantsToQuit() => QuitAllowed();

        /// <summary>
        /// Function called when the user forced the closure
        /// </summary>
        public virtual void ForcedClosure()
        {
#if UNITY_EDITOR
            Debug.LogWarning("[Analysis] Forced Closure");
#endif
        }

        /// <summary>
        /// Indicates if the application can be closed.
        /// </summary>
        /// <param name="silentMode"><c>True</c> if no message is logged</param>
        /// <returns><c>True</c> if closure is authorized</returns>
        public virtual bool QuitAllowed(bool silentMode = false)
        {
            if (GetState() == State.Recording)
            {
                if (!silentMode)
                    Log("[Analysis] Blocked closure", "Recording in progress...", Verbose);
                return false;
            }
            if (GetState() == State.Computing)
            {
                if (!silentMode)
                    Log("[Analysis] Blocked closure", "Computing in progress...", Verbose);
                return false;
            }
            if (_isExportationInProgress)
            {
                if (!silentMode)
                    Log("[Analysis] Blocked closure", "Exportation in progress...", Verbose);
                return false;
            }
            if (!silentMode)
                Log("[Analysis] Authorized closure", "No action pending", Verbose);
            return true;
        }

        /// <summary>
        /// Automatically called when the application is about to quit.
        /// It cancels the closure while an action is pending
        /// </summary>
        public void OnApplicationQuit()
        {
            _shutdownInProgress = true;
            if (!QuitAllowed(!Verbose))
                Application.CancelQuit();
        }
    }
}
