/*
 * Searches the serial ports for the left and right force plates. Enter closes all probes and
 * starts the timeout timer. Each Process then leaves for Closure on shutdown, or stops as Disabled
 * after the timeout when the device is optional. Otherwise it moves to Running once both platforms
 * have open serial ports, or else starts a KFORCEResearch probe on every candidate port not
 * already probed. Probes report back through the three callbacks, which hand the found ports to
 * the current force-plate device.
 */
using System.Linq;

using static LorreNix.GameConsole;

using Stopwatch = System.Diagnostics.Stopwatch;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_Research : StaticVRState
    {
        protected Stopwatch timer;
        /// <summary>
        /// Seconds before an optional device gives up; Enter resets this to 15, and subclasses may
        /// raise it afterwards.
        /// </summary>
        protected float duration = 15;

        /// <summary>
        /// Ports whose names end with one of these entries are never probed.
        /// </summary>
        private string[] blackList = new string[] { "COM8", "COM9" };

        public StaticVRState_Research() { }

        public override void Enter()
        {
            Log("[StaticVR] Enter State_Research", string.Empty, StaticVR_Manager.Verbose);
            KFORCEResearch.CloseAll();
            duration = 15;
            timer = new Stopwatch();
            timer.Start();
            base.Enter();

            string[] possiblePortsNames = GetPossiblePortNames(blackList);
            // Two ports are needed, one per platform. Fewer only logs a warning, and Process keeps
            // waiting for more.
            if (possiblePortsNames.Length < 2)
                LogWarning("[StaticVR] Can't find enought device connected to the computer (" + possiblePortsNames.Length + "/2)", "Waiting for connection...", StaticVR_Manager.Verbose);
        }

        public override StateMachine.State Process()
        {
            // Close if closure in progress
            if (StaticVR_Manager.IsShutdownInProgress())
                return new StaticVRState_Closure();

            // Only optional devices time out; any other usage keeps searching with no limit.
            if (StaticVR_Manager.Instance.usage == Usage.Optionnal && timer.Elapsed.TotalSeconds > duration)
            {
                LogWarning("[StaticVR] Timeout", "Can't find the platforms.", StaticVR_Manager.Verbose);
                return new StateMachine.Stop((int)State.Disabled);
            }

            // Validate connection
            ForcePlateDevice_KFORCEPlates fp_INTRICATOM = StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;
            // Both sides must have an open serial port; a single found platform keeps the search
            // going.
            if (fp_INTRICATOM?.GetLeftPlatform()?.GetSerialPort()?.IsOpen == true && fp_INTRICATOM?.GetRightPlatform()?.GetSerialPort()?.IsOpen == true)
            {
                return new StaticVRState_Running();
            }

            // Search candidates for connection and select only the one that not already tryToOpen
            string[] possiblePortsNames = GetPossiblePortNames(blackList);

            if (possiblePortsNames.Length < 2)
            {
                return base.Process();
            }

            // Ports that already have a probe are skipped, so each tick starts probes only on new
            // candidates.
            string[] unprobedPortNames = possiblePortsNames.ToList().FindAll(x => !KFORCEResearch.OpenedOnPort(x)).ToArray();
            Log("[StaticVR] Searching for platforms on COM ports", "Start thread on ports : " + string.Join(", ", unprobedPortNames) + "\nSkip searching on already opened ports : " + string.Join(", ", possiblePortsNames.ToList().FindAll((x => KFORCEResearch.OpenedOnPort(x))).ToList()), true);

            // Start Port Tester and Research for KFORCE platforms
            foreach (string portName in unprobedPortNames)
            {
                if (KFORCEResearch.OpenedOnPort(portName))
                    continue;

                KFORCEResearch research = new KFORCEResearch(portName, invalidPortCallback: InvalidPortCallback, leftPlatformFoundCallback: LeftPlatformFoundCallback, rightPlatformFoundCallback: RightPlatformFoundCallback);
                research.Start();
            }

            return base.Process();
        }

        /// <summary>
        /// Lists the system's serial port names, drops those ending with a blacklisted entry, and
        /// removes duplicates. Iterating backwards keeps RemoveAt from shifting entries not yet
        /// visited. For example, COM3, COM8, COM3 gives COM3.
        /// </summary>
        private string[] GetPossiblePortNames(string[] blackList)
        {
            // The portnames are derived from the COM port devices on your computer. If you use native Windows or Linux APIs, you may return any string, provided that the SerialPort class can open the port using the name.
            var portNames = System.IO.Ports.SerialPort.GetPortNames().ToList();

            // Remove blacklisted
            for (int i = portNames.Count - 1; i >= 0; i--)
                if (blackList.ToList().Find(blackListedPortName => portNames[i].EndsWith(blackListedPortName)) != null)
                    portNames.RemoveAt(i);

            // Remove duplicates
            return portNames.Distinct().ToArray();
        }

        public override void Exit()
        {
            Log("[StaticVR] Exit State_Research", string.Empty, StaticVR_Manager.Verbose);

            // Stops any probes still running when the search state is left.
            KFORCEResearch.CloseAll();
            base.Exit();
        }

        public override int GetStateID()  { return State.Research.GetValue(); }

        /// <summary>
        /// A port that fails probing has its probe closed, and the exception is discarded.
        /// </summary>
        private void InvalidPortCallback(KFORCEResearch research, System.Exception e)
        {
            research.Close();
        }

        /// <summary>
        /// Passes the probe's serial port to the current force-plate device as the left platform,
        /// where Process later sees it through GetLeftPlatform.
        /// </summary>
        private void LeftPlatformFoundCallback(KFORCEResearch research)
        {
            Log("[StaticVR] Left platform detected", "Found on port " + research.GetPortName(), true);
            var serialPortReference = research.GetSerialPort();
            ForcePlateDevice_KFORCEPlates.Current.InitializeLeftPlatform(serialPortReference);
        }

        private void RightPlatformFoundCallback(KFORCEResearch research)
        {
            Log("[StaticVR] Right platform detected", "Found on port " + research.GetPortName(), true);
            var serialPortReference = research.GetSerialPort();
            ForcePlateDevice_KFORCEPlates.Current.InitializeRightPlatform(serialPortReference);
        }
    }
}
