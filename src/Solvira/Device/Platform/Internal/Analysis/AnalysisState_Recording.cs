/*
 * Samples platform and headset data into the manager's record on each tick, then hands over to
 * Computing once five minutes have been recorded or shutdown starts. Enter gives the manager a
 * fresh record before the first sample. A missing manager or record sends the machine back to
 * Waiting instead.
 */
using static LorreNix.GameConsole;

using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.Analysis
{
    public class AnalysisState_Recording : AnalysisState
    {
        public AnalysisState_Recording() : base() { }

        public override void Enter()
        {
            Log("[Analysis] Enter State_Recording", string.Empty, Analysis_Manager.Verbose);
            if (Analysis_Manager.Instance)
            {
                Analysis_Manager.Instance.NewRecord();
            }
            base.Enter();
        }

        public override StateMachine.State Process()
        {
            // CloseALl has been invoked
            if (Analysis_Manager.IsShutdownInProgress())
                return new AnalysisState_Computing();

            if (Analysis_Manager.Instance?.GetRecord() != null)
            {
                // One sample combines the readiness and outputs of the static, motion and surge
                // managers with the main camera's local position and rotation.
                Analysis_Manager.Instance.GetRecord().Record(StaticVR_Manager.IsReady(), StaticVR_Manager.GetCoP(), StaticVR_Manager.GetRealCoP(), MotionVR_Manager.IsReady(), MotionVR_Manager.GetSentModifiers(), MotionVRPlus_Manager.IsReady(), MotionVRPlus_Manager.GetSentData().Surge, Camera.main.transform.localPosition, Camera.main.transform.localRotation);

                // TotalSeconds is read from the record. At 300 or more, for example 300.02 s,
                // recording ends and the collected data goes to Computing.
                if (Analysis_Manager.Instance.GetRecord().TotalSeconds >= 300)
                {
                    return new AnalysisState_Computing();
                }
            }
            else
            {
                LogError("[Analysis] Unexpected error detected", "Can't find an instance of analysis process or of the recording structure", true);
                return new AnalysisState_Waiting();
            }

            return base.Process();
        }

        public override void Exit()
        {
            Log("[Analysis] Exit State_Recording", string.Empty, Analysis_Manager.Verbose);
            base.Exit();
        }

        public override int GetStateID() { return Analysis_Manager.State.Recording.GetValue(); }
    }
}
