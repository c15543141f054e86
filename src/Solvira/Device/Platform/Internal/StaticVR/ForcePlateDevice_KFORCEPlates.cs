/*
 * Drives a pair of KFORCE plates, left and right, each built on its own serial port, and fuses
 * their readings. Update ticks the state machine that Activate starts in StaticVRState_Research,
 * except in Simulator usage. GetCoPFromKFORCEPlates refreshes three cached values: a raw CoP from
 * raw readings, a smoothed CoP from the plates' time-based readings, and a flexible-mode CoP
 * averaged over time. The getters return those cached values. Quitting is refused while the
 * machine runs, and ForcedClosure stops it and releases both plates and KFORCEResearch.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_KFORCEPlates : ForcePlateDevice_Base
    {
        /// <summary>
        /// Null when the manager's current device is absent or of another type.
        /// </summary>
        public static ForcePlateDevice_KFORCEPlates Current
        {
            get
            {
                return StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;
            }
        }

        protected KFORCEPlate _leftPlatform;
        protected KFORCEPlate _rightPlatform;
        /// <summary>
        /// Both CoP fields change only in GetCoPFromKFORCEPlates and keep their last value between
        /// calls.
        /// </summary>
        protected Vector2 _rawCoP;
        protected Vector2 _smoothedCoP;

        /// <summary>
        /// The time-averaged raw CoP; GetFlexibleModeCoP scales it per axis before returning it.
        /// </summary>
        protected Vector2 _flexibleModeCoP;

        /// <summary>
        /// A per-axis multiplier used only by GetFlexibleModeCoP. For example, (2, 1) doubles x and
        /// leaves y unchanged.
        /// </summary>
        public Vector2 coefficient = Vector2.one;

        public const String KFORCEPlateL = "KFORCEPlateL";
        public const String KFORCEPlateR = "KFORCEPlateR";
        #region Initialization



        public ForcePlateDevice_KFORCEPlates() : base()
        {
        }

        /// <summary>
        /// Clears both plate references; plates are attached afterwards through
        /// InitializeLeftPlatform and InitializeRightPlatform.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _leftPlatform = null;
            _rightPlatform = null;
        }

        public override void Update()
        {
            // In Simulator usage nothing is processed here, so no state transitions or readings
            // happen.
            if ((StaticVR_Manager.Instance.usage == Usage.Simulator) || (_stateMachine == null))
                return;
            _stateMachine.Process();
        }

        public override void Activate()
        {
            GameConsole.Log("[StaticVR] Activate device", "KFORCE Plates", StaticVR_Manager.Verbose);
            // The machine is rebuilt only when it is absent or in the Off state, so repeated calls
            // don't restart a running search.
            if ((_stateMachine == null) || (_stateMachine.GetStateID() == (int)State.Off))
            {
                _stateMachine = new StateMachine(new StaticVRState_Research());
            }
        }

        /// <summary>
        /// Each attached plate is tared on its own, and a missing or inactive plate is skipped.
        /// </summary>
        public override void Tare()
        {
            KFORCEPlate left = GetLeftPlatform();
            if (left != null)
            {
                left.Tare();
            }

            KFORCEPlate right = GetRightPlatform();
            if (right != null)
            {
                right.Tare();
            }
        }

        #endregion Initialization

        #region Getters/Setters

        public override State GetState()
        {
            return base.GetState();
        }

        /// <summary>
        /// Return CoP between -1 and 1
        /// </summary>
        public override Vector2 GetCoP()
        {
            return _smoothedCoP;
        }

        /// <summary>
        /// Returns 0 unless Running; otherwise it is the sum of both plates' totals.
        /// </summary>
        public override float GetWeight()
        {
            if (GetState() != State.Running)
                return 0;

            return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
        }

        public override Vector2 RealCoP(Vector2 relativeCoP)
        {
            return _platformModelSettings.ConvertCoP(relativeCoP);
        }

        public override Vector2 RelativeCoP(Vector2 realCoP)
        {
            return _platformModelSettings.ConvertCoPInverted(realCoP);
        }

        /// <summary>
        /// Reads the plate with a DateTime.Now timestamp. It returns 0 when no plate is attached or
        /// when GetLeftPlatform has just dropped an inactive one.
        /// </summary>
        public float GetLeftPlatformWeight(PlatformWeightFlag flag)
        {
            KFORCEPlate left = GetLeftPlatform();
            if (left != null)
                return left.GetWeight(DateTime.Now, flag);
            return 0;
        }

        public Vector2 GetLeftPlatformCoP()
        {
            KFORCEPlate left = GetLeftPlatform();
            if (left != null)
                return left.GetCoP(DateTime.Now);
            return Vector2.zero;
        }

        public float GetRightPlatformWeight(PlatformWeightFlag flag)
        {
            KFORCEPlate right = GetRightPlatform();
            if (right != null)
            {
                return right.GetWeight(DateTime.Now, flag);
            }
            return 0;
        }

        public Vector2 GetRightPlatformCoP()
        {
            KFORCEPlate right = GetRightPlatform();
            if (right != null)
                return right.GetCoP(DateTime.Now);
            return Vector2.zero;
        }

        /// <summary>
        /// Front and Rear sum both plates, while Left and Right return one plate's total. Total and
        /// any other flag sum both totals. Example: left 30 and right 40 give Left 30 and Total 70.
        /// </summary>
        public float GetWeight(WeightFlag flag)
        {
            if (GetState() != State.Running)
                return 0;

            switch (flag)
            {
                case WeightFlag.Front:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Front) + GetRightPlatformWeight(PlatformWeightFlag.Front);

                case WeightFlag.Right:
                    return GetRightPlatformWeight(PlatformWeightFlag.Total);

                case WeightFlag.Rear:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Rear) + GetRightPlatformWeight(PlatformWeightFlag.Rear);

                case WeightFlag.Left:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Total);

                case WeightFlag.Total:
                default:
                    return GetLeftPlatformWeight(PlatformWeightFlag.Total) + GetRightPlatformWeight(PlatformWeightFlag.Total);
            }
        }

        public Vector2 GetRawCoP()
        {
            return _rawCoP;
        }

        public override Vector2 GetFlexibleModeCoP()
        {
            return new Vector2(_flexibleModeCoP.x*coefficient.x, _flexibleModeCoP.y*coefficient.y);
        }

        /// <summary>
        /// Created on the first GetCoPFromKFORCEPlates call, with the constructor argument 500.
        /// </summary>
        private TimeScaledAverage<Vector2> _flexibleModeCoPAverage = null;

        /// <summary>
        /// Has a side effect: an inactive plate is closed and dropped here, so the caller receives
        /// null.
        /// </summary>
        internal KFORCEPlate GetLeftPlatform()
        {
            if (_leftPlatform != null && !_leftPlatform.IsActive())
                CloseLeftPlatform();
            return _leftPlatform;
        }

        /// <summary>
        /// Same rule as GetLeftPlatform, applied to the right plate.
        /// </summary>
        internal KFORCEPlate GetRightPlatform()
        {
            if (_rightPlatform != null && !_rightPlatform.IsActive())
                CloseRightPlatform();
            return _rightPlatform;
        }

        #endregion Getters/Setters
        /// <summary>
        /// Any previous left plate is closed before it is replaced, so the replaced instance is not
        /// left open.
        /// </summary>
        internal void InitializeLeftPlatform(SerialPort serialPort)
        {
            if (_leftPlatform != null)
                _leftPlatform.Close();
            _leftPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Left);
        }

        internal void InitializeRightPlatform(SerialPort serialPort)
        {
            if (_rightPlatform != null)
                _rightPlatform.Close();
            _rightPlatform = new KFORCEPlate(serialPort, KFORCEPlate.Side.Right);
        }

        /// <summary>
        /// Does nothing when no plate is attached; otherwise it closes the plate and clears the
        /// reference.
        /// </summary>
        internal void CloseLeftPlatform()
        {
            if (_leftPlatform != null)
            {
                _leftPlatform.Close();
                _leftPlatform = null;
            }
        }

        internal void CloseRightPlatform()
        {
            if (_rightPlatform != null)
            {
                _rightPlatform.Close();
                _rightPlatform = null;
            }
        }

        internal static void SendMessageToPort(SerialPort serialPort, StaticVRByteCode message)
        {
            SendMessageToPort(serialPort, (byte)message);
        }

        /// <summary>
        /// Writes exactly one byte, and only when the port exists and is open; otherwise the
        /// message is dropped without an error.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, byte message)
        {
            byte[] data = new byte[] { message };
            if (serialPort != null && serialPort.IsOpen)
                serialPort.Write(data, 0, 1);
        }

        /// <summary>
        /// Makes two passes through ComputeCoP. The raw pass reads the fields directly with raw
        /// values. The balance pass reads CoP from the fields, but takes weights through the
        /// getters, which can close an inactive plate. A missing plate counts as zero CoP and zero
        /// weight, so the other plate sets the result, and with both missing the result is the
        /// centre.
        /// </summary>
        internal void GetCoPFromKFORCEPlates()
        {
            Vector2 leftPlatformCoP = _leftPlatform?.GetRawCoP() ?? Vector2.zero;
            float leftWeight = _leftPlatform?.GetRawWeight(PlatformWeightFlag.Total) ?? 0;
            Vector2 rightPlatformCoP = _rightPlatform?.GetRawCoP() ?? Vector2.zero;
            float rightWeight = _rightPlatform?.GetRawWeight(PlatformWeightFlag.Total) ?? 0;

            _rawCoP = _platformModelSettings.ComputeCoP(
				leftPlatformCoP, leftWeight,
				rightPlatformCoP, rightWeight
			);

            Vector2 leftBalanceCoP = _leftPlatform?.GetCoP(DateTime.Now) ?? Vector2.zero;
            float leftBalanceWeight = GetLeftPlatformWeight(PlatformWeightFlag.Total);
            Vector2 rightBalanceCoP = _rightPlatform?.GetCoP(DateTime.Now) ?? Vector2.zero;
            float rightBalanceWeight = GetRightPlatformWeight(PlatformWeightFlag.Total);

            _smoothedCoP = _platformModelSettings.ComputeCoP(
                leftBalanceCoP, leftBalanceWeight,
                rightBalanceCoP, rightBalanceWeight
            );

            if (this._flexibleModeCoPAverage == null)
                this._flexibleModeCoPAverage = new TimeScaledAverage<Vector2>(500);

            // The average is fed the raw CoP, not the smoothed one.
            _flexibleModeCoPAverage.AddValue(this._rawCoP);

            // The averaging window comes from the manager's flexibleModeSmoothnessDuration, read
            // on each call.
            _flexibleModeCoP = _flexibleModeCoPAverage.GetLinearSmoothAvg(StaticVR_Manager.Instance.flexibleModeSmoothnessDuration);
        }

        /// <summary>
        /// Logs each failing side separately, so both sides can be reported in one call. It returns
        /// true only when both plates exist and report data flow.
        /// </summary>
        internal bool IsDataFlow()
        {
            if(_leftPlatform == null)
                GameConsole.LogError("[StaticVR] Dataflow error", "Left platform NULL");
            if (_leftPlatform != null && !_leftPlatform.IsDataFlow())
                GameConsole.LogError("[StaticVR] Dataflow error", "Left platform is inactive");
            if(_rightPlatform == null)
                GameConsole.LogError("[StaticVR] Dataflow error", "Right platform NULL");
            if (_rightPlatform != null && !_rightPlatform.IsDataFlow())
                GameConsole.LogError("[StaticVR] Dataflow error", "Right platform is inactive");
            return (_leftPlatform?.IsDataFlow() ?? false) && (_rightPlatform?.IsDataFlow() ?? false);
        }

        /// <summary>
        /// Clears the state machine's state first, then closes both plates and everything
        /// KFORCEResearch holds.
        /// </summary>
        public override void ForcedClosure()
		{
            _stateMachine.ForceState(null);

            CloseLeftPlatform();
            CloseRightPlatform();

            KFORCEResearch.CloseAll();

        }

        /// <summary>
        /// Refuses while the machine runs, which makes the base CloseDevice cancel the quit.
        /// Otherwise it releases everything through KFORCEResearch.CloseAll before allowing the
        /// quit.
        /// </summary>
        public override bool QuitAllowed(bool silentMode=false)
        {
            if (_stateMachine.IsRunning())
            {
                GameConsole.Log("[StaticVR] Blocked closure", "Serial ports must be released", StaticVR_Manager.Verbose);
                return false;
            }
            KFORCEResearch.CloseAll();
            GameConsole.Log("[StaticVR] Authorized closure", "Serial ports released", StaticVR_Manager.Verbose);
            return true;
        }
    }
}
