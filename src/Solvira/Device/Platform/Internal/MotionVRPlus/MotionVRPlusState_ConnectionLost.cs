/*
 * Handles a lost SCN6 link. On entry it restarts the inherited timer and closes the connection,
 * and a continuation raises a flag when that close has finished. Until the flag is set, Process
 * keeps this state. After that it moves to Running once the device reports SCN6 ready, and
 * otherwise falls back to the inherited search behaviour.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class MotionVRPlusState_ConnectionLost : MotionVRPlusState_Research
    {
        private Boolean closed;

        public MotionVRPlusState_ConnectionLost() : base()
        {
        }

        public override void Enter()
        {
            GameConsole.Log("[MotionVR+] Enter State_ConnectionLost", "", MotionVRPlus_Manager.Verbose);
            timer = new Stopwatch();
            timer.Start();
            closed = false;
            Task result = MotionVRPlus_Manager.CurrentSurgeDevice.CloseSCN6(true);
            // The flag is set from the task continuation, so Process sees the result on a later
            // tick instead of blocking on the task.
            result.ContinueWith(async res => {
                await res;
                closed = true;
            });
        }

        public override StateMachine.State Process()
        {
            if (!closed)
                return this;
            if (MotionVRPlus_Manager.CurrentSurgeDevice.IsSCN6Ready())
                return new MotionVRPlusState_Running();
            return base.Process();
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR+] Exit State_ConnectionLost", "", MotionVRPlus_Manager.Verbose);
        }

        public override int GetStateID()
        {
            return (int)State.Lost;
        }
    }
}
