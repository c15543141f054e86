/*
 * First MotionVR+ state: each tick it tries to open the SCN6 link on port 9, moving to
 * Initialization once the link is ready and no open attempt is pending. A shutdown leads to
 * Closure, and with optional usage the search stops after 15 s; any other usage keeps retrying.
 */
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using UnityEngine;
using LorreNix;
using LorreNix.GPv3Integration.Settings;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class MotionVRPlusState_Research : MotionVRPlusState
    {
        protected Stopwatch timer;
        protected Task<string> _result;

        /// <summary>
        /// Seconds before an optional device is given up, measured from Enter.
        /// </summary>
        protected float duration = 15f;

        public MotionVRPlusState_Research() { }

        public override void Enter()
        {
            GameConsole.Log("[MotionVR+] Enter State_Research", Verbose: MotionVRPlus_Manager.Verbose);

            timer = new Stopwatch();
            timer.Start();
            _result = null;

            var availablePorts = SerialPort.GetPortNames().ToList();
            // Only warns; Process keeps trying whether or not a matching port is found.
            if (availablePorts.Find(x => x.Contains("COM" + 9)) == null)
                GameConsole.LogWarning("[MotionVR+] Can't find any device connected to the serial port COM" + 9,
                    "Waiting for connection...", MotionVRPlus_Manager.Verbose);
        }

        public override StateMachine.State Process()
        {
            if (MotionVRPlus_Manager.IsShutdownInProgress())
                return new MotionVRPlusState_Closure();
            else if (MotionVRPlus_Manager.Instance.usage == Usage.Optionnal)
            {
                if (timer.Elapsed.TotalSeconds > duration)
                {
                    GameConsole.LogWarning("[MotionVR+] Timeout", "Can't open the serial port COM9.", MotionVRPlus_Manager.Verbose);
                    return new StateMachine.Stop();
                }
            }

            // A finished attempt that left no ready link has its string result logged as an error.
            if (_result != null && _result.IsCompleted && !MotionVRPlus_Manager.CurrentSurgeDevice.IsSCN6Ready())
                _result.ContinueWith(async res => UnityEngine.Debug.LogError(await res));

            if (MotionVRPlus_Manager.CurrentSurgeDevice.IsSCN6Ready() && (_result == null || _result.IsCompleted))
                return new MotionVRPlusState_Initialization();

            // OpenSCN6 returns null when the port is missing or the link failed to build, so the
            // next tick, about 100 ms later, tries again.
            if (_result == null || _result.IsCompleted)
                _result = MotionVRPlus_Manager.CurrentSurgeDevice.OpenSCN6(9);

            return base.Process();
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR+] Exit State_Research", Verbose: MotionVRPlus_Manager.Verbose);
        }

        public override int GetStateID()
        {
            return (int)State.Searching;
        }
    }
}
