/*
 * Runs one force plate on its own background thread over a serial port that the caller has already
 * opened. The constructor seeds the sample buffer with this side's baseline and starts the thread.
 * The thread sends a stop command, then the frequency and protocol commands, starts the data flow,
 * and reads bytes while the flow flag stays set. Bytes are kept as two-digit hex strings and cut
 * into frames at each FF FF FE marker; valid frames become tick samples in a SimpleSmoothing
 * buffer. Getters called from other threads subtract the baseline from the latest sample and
 * return weights or a centre of pressure; after the loop ends, the thread closes and releases the
 * port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using UnityEngine;
using LorreNix;
using LorreNix.GPv3Integration.Settings;

namespace Solvira.Device.Platform.Internal.StaticVR {
    [Serializable]
    public class KFORCEPlate {
        /// <summary>
        /// Chooses which baseline GetBaseline returns and which setting Tare writes, and labels
        /// every log line.
        /// </summary>
        public enum Side {
            Left,
            Right
        }

        private SerialPort _serialPort;
        private Side _side;

        /// <summary>
        /// The reading loop runs while this is true; StartDataFlow sets it and StopDataFlow clears
        /// it, and the centre-of-pressure getters return zero while it is false.
        /// </summary>
        private Boolean _dataFlow;
        /// <summary>
        /// Stays false until the first StartDataFlow, so IsActive and IsDataFlow report true during
        /// setup, before the flow flag has ever been set.
        /// </summary>
        private Boolean _isInitialized;

        /// <summary>
        /// Time of the last start command sent; the loop sends it again once more than 30 seconds
        /// have passed.
        /// </summary>
        private DateTime _lastWakeUpSent;

        private Thread _thread;
        /// <summary>
        /// -1 and null until the first frame; both go by reference to each new TickInformation,
        /// which reads and updates them from one frame to the next.
        /// </summary>
        private int _previousTick = -1;
        private DateTime? _previousDateTime;

        private SimpleSmoothing smoothingClass = new SimpleSmoothing();

        /// <summary>
        /// Received bytes waiting to be cut into frames; only the plate's thread reads or changes
        /// this list.
        /// </summary>
        private List<String> _receivedHexStrings = new List<String>();

        /// <summary>
        /// Becomes false once the thread ends (it clears _thread) or Close clears the port; until
        /// the flow has first started, it does not depend on the flow flag.
        /// </summary>
        internal Boolean IsActive() {
            return _thread != null && _serialPort != null && (_dataFlow || !_isInitialized);
        }

        public KFORCEPlate(SerialPort serialPort, Side side) {
            _isInitialized = false;

            _serialPort = serialPort;
            _side = side;
            _dataFlow = false;
            _lastWakeUpSent = DateTime.Now;

            // With the baseline as the only sample, the raw getters return the baseline rather
            // than an empty sample until the first frame arrives.
            smoothingClass.AddTickInformation(GetBaseline());

            // The thread starts inside the constructor, so the setup commands are sent to the port
            // as soon as the object exists.
            _thread = new Thread(Thread);
            _thread.Start();
        }

        private void Thread() {
            try {
                GameConsole.Log($"[StaticVR - {_side}] Thread opened", $"Port : {(_serialPort != null ? (_serialPort.IsOpen ? _serialPort.PortName : "closed") : "null")}", StaticVR_Manager.Verbose);

                // Each command is separated from the next by a 100 ms pause.
                System.Threading.Thread.Sleep(100);

                // Stops any flow left running so the following configuration commands are not
                // mixed with data; only the command is sent, so the flag the Running state may
                // already have set stays.
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);

                System.Threading.Thread.Sleep(100);

                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.SET_FREQUENCY_75HZ);
                Debug.Log($"[StaticVR - {_side}] Send frequency");
                System.Threading.Thread.Sleep(100);

                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_SOLVIRA_PROTOCOL);
                Debug.Log($"[StaticVR - {_side}] Send solvira protocol");
                System.Threading.Thread.Sleep(100);

                StartDataFlow();
                _receivedHexStrings.Clear();
                // Each pass reads exactly one byte, and ReadByte blocks for up to the port's read
                // timeout; a sample is added only when a byte completes a frame.
                while (_dataFlow) {
                    var tickInformation = ReadDataFlow();

                    if (tickInformation != null) {
                        smoothingClass.AddTickInformation(tickInformation);
                    }

                    // The flag is checked again because another thread may have stopped the flow
                    // during the read; sending a start command after the stop would restart the
                    // plate.
                    if (_dataFlow) {
                        if ((DateTime.Now - _lastWakeUpSent).TotalSeconds > 30.0f) {
                            WakeUp();
                        }
                    }
                }
            } catch (ThreadAbortException e) {
                // An abort during shutdown is expected and is not logged.
                if (!StaticVR_Manager.IsShutdownInProgress()) {
                    GameConsole.LogException($"[StaticVR - {_side}] Unexpected {e.GetType()} catched on thread", e, true);
                }
            } catch (System.IO.IOException e) {
                // An I/O error always goes to the Unity log, and also to the game console when no
                // shutdown is in progress.
                Debug.LogException(e);
                if (!StaticVR_Manager.IsShutdownInProgress()) {
                    GameConsole.LogException($"[StaticVR - {_side}] Unexpected {e.GetType()} catched on thread", e, true);
                }
            } catch (TimeoutException) when (StaticVR_Manager.IsShutdownInProgress()) {
                // The last read after the stop command finds no data when the plates close.
            } catch (Exception e) {
                GameConsole.LogException($"[StaticVR - {_side}] Unexpected {e.GetType()} catched on thread", e, true);
            }

            // Only reached after the loop ends or an exception; the port is closed and released
            // here so it can be reopened. Close may clear the field meanwhile: its port is read once.
            SerialPort serialPort = _serialPort;
            // If Close has already released the port, this thread only logs and clears _thread.
            if (serialPort != null && serialPort.IsOpen) {
                StopDataFlow();

                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                serialPort.Close();
                _serialPort = null;
            }

            GameConsole.Log($"[StaticVR - {_side}] Thread closed", string.Empty, StaticVR_Manager.Verbose);
            // From this point IsActive returns false.
            _thread = null;
        }

        internal SerialPort GetSerialPort() {
            return _serialPort;
        }

        /// <summary>
        /// Example: a baseline-subtracted sample with right weight 30 out of a total of 40 gives x
        /// = 0.75, which maps to 0.75 * 2 - 1 = 0.5. Totals whose absolute value is below the
        /// manager's minimalWeight give zero, so a near-empty plate does not divide by a tiny
        /// total.
        /// </summary>
        internal Vector2 GetRawCoP() {

            if (!_dataFlow)
                return Vector2.zero;

            TickInformation tickInformation = smoothingClass.GetRawTickInformation() - GetBaseline();
            if(Mathf.Abs(tickInformation.GetTotalWeight()) < StaticVR_Manager.Instance.minimalWeight)
                return Vector2.zero;

            float x = tickInformation.GetWeight(PlatformWeightFlag.Right) / tickInformation.GetTotalWeight();
            float y = tickInformation.GetWeight(PlatformWeightFlag.Front) / tickInformation.GetTotalWeight();

            return new Vector2(x, y) * 2.0f - Vector2.one;
        }

        /// <summary>
        /// The same computation as GetRawCoP, but on the smoothed sample; SimpleSmoothing ignores
        /// the date and returns the latest sample, so both give the same result.
        /// </summary>
        internal Vector2 GetCoP(DateTime date) {
            if (!_dataFlow)
                return Vector2.zero;

            TickInformation tickInformation = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();
            if (Mathf.Abs(tickInformation.GetTotalWeight()) < StaticVR_Manager.Instance.minimalWeight)
                return Vector2.zero;

            float x = tickInformation.GetWeight(PlatformWeightFlag.Right) / tickInformation.GetTotalWeight();
            float y = tickInformation.GetWeight(PlatformWeightFlag.Front) / tickInformation.GetTotalWeight();

            return new Vector2(x, y) * 2.0f - Vector2.one;
        }

        /// <summary>
        /// Unlike the centre-of-pressure getters, this does not check the flow flag, so it still
        /// returns values from the last sample after the flow has stopped.
        /// </summary>
        internal float GetWeight(DateTime date, PlatformWeightFlag flag) {
            TickInformation tickInformation = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();
            if (Mathf.Abs(tickInformation.GetTotalWeight()) < StaticVR_Manager.Instance.minimalWeight)
                return 0.0f;
            return tickInformation.GetWeight(flag);
        }

        /// <summary>
        /// Returns the sample without baseline subtraction; this is the value Tare stores.
        /// </summary>
        internal TickInformation GetRawTickInformation() {
            return smoothingClass.GetRawTickInformation();
        }

        internal float GetRawWeight(PlatformWeightFlag flag) {
            TickInformation tickInformation = smoothingClass.GetRawTickInformation() - GetBaseline();
            if (Mathf.Abs(tickInformation.GetTotalWeight()) < StaticVR_Manager.Instance.minimalWeight)
                return 0.0f;
            return tickInformation.GetWeight(flag);
        }

        /// <summary>
        /// Gives the same answer as IsActive, but without checking the thread and the port.
        /// </summary>
        internal Boolean IsDataFlow() {
            return _dataFlow || !_isInitialized;
        }

        /// <summary>
        /// Setting _isInitialized here is what makes IsActive and IsDataFlow follow the flow flag
        /// from now on; it also restarts the 30-second wake-up timer.
        /// </summary>
        internal void StartDataFlow() {
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _dataFlow = true;
            _lastWakeUpSent = DateTime.Now;
            _isInitialized = true;
            GameConsole.Log($"[StaticVR - {_side}] Data flow started", string.Empty, StaticVR_Manager.Verbose);
        }

        /// <summary>
        /// Sends the same start command as StartDataFlow but leaves every flag unchanged.
        /// </summary>
        internal void WakeUp() {
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _lastWakeUpSent = DateTime.Now;
        }

        /// <summary>
        /// A failed send is ignored so that the flag below is still cleared; clearing it ends the
        /// reading loop after its current read.
        /// </summary>
        internal void StopDataFlow() {
            try {
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
            } catch (Exception) {
                // Nothing to do
            }
            _dataFlow = false;
            GameConsole.Log($"[StaticVR - {_side}] Data flow stopped", string.Empty, StaticVR_Manager.Verbose);
        }

        /// <summary>
        /// A frame runs from one FF FF FE marker up to the next marker. With 14 bytes between two
        /// markers, the list holds 17 entries when the second marker's last byte arrives.
        /// </summary>
        private TickInformation ReadDataFlow() {
            string receivedHex = _serialPort.ReadByte().ToString("X2");
            _receivedHexStrings.Add(receivedHex);

            if (_receivedHexStrings.Count > 4) {
                if (_receivedHexStrings[_receivedHexStrings.Count - 3] == "FF" &&
                    _receivedHexStrings[_receivedHexStrings.Count - 2] == "FF" &&
                    _receivedHexStrings[_receivedHexStrings.Count - 1] == "FE") {

                    // Everything before the new marker is taken out as the frame; the marker stays
                    // at the head of the list and starts the next frame.
                    var receivedTickInformation = _receivedHexStrings.GetRange(0, _receivedHexStrings.Count - 3);
                    _receivedHexStrings.RemoveRange(0, _receivedHexStrings.Count - 3);

                    try {
                        // The first cut has no leading marker because it holds the bytes read
                        // before any marker, and any cut that is not exactly 17 entries is dropped
                        // as well.
                        if (receivedTickInformation.Count == 17 && receivedTickInformation[0] == "FF" && receivedTickInformation[1] == "FF" && receivedTickInformation[2] == "FE") {
                            // The nullable field cannot be passed by reference directly, so a
                            // non-null local copy goes to the constructor and is stored back
                            // afterwards.
                            DateTime previousDate = _previousDateTime ?? DateTime.Now;
                            TickInformation newTickInformation = new TickInformation(receivedTickInformation, ref _previousTick, ref previousDate);
                            _previousDateTime = previousDate;
                            return newTickInformation;
                        }
                    } catch (Exception e) {
                        // A frame that fails to parse is logged and dropped; the loop then goes on
                        // reading.
                        GameConsole.LogException($"[StaticVR - {_side}] Exception catched on data extraction", e, true);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stops the flow only if it is running, then releases the port. The field is cleared even
        /// if the port was already closed, so the thread's own cleanup finds no port left to close.
        /// </summary>
        internal void Close() {
            if (_serialPort != null && _serialPort.IsOpen) {
                if (_dataFlow)
                    StopDataFlow();

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();

                _serialPort.Close();
            }

            _serialPort = null;
        }

        /// <summary>
        /// Uses the baseline stored in DeviceSettings.Singleton.KFORCE for this side, or 300 for
        /// each of the four values when either of those is null.
        /// </summary>
        private TickInformation GetBaseline() {
            switch (_side) {
                case Side.Left:
                    return DeviceSettings.Singleton?.KFORCE?.leftBaseline ?? new TickInformation(300, 300, 300, 300);
                case Side.Right:
                default:
                    return DeviceSettings.Singleton?.KFORCE?.rightBaseline ?? new TickInformation(300, 300, 300, 300);
            }
        }

        /// <summary>
        /// Stores the latest raw sample as this side's baseline through DeviceSettings; GetBaseline
        /// reads baselines from DeviceSettings.Singleton.KFORCE.
        /// </summary>
        public void Tare() {
            switch (_side) {
                case Side.Left:
                    DeviceSettings.SetLeftBaseLine(smoothingClass.GetRawTickInformation());
                    break;
                case Side.Right:
                    DeviceSettings.SetRightBaseLine(smoothingClass.GetRawTickInformation());
                    break;
            }
        }

        /// <summary>
        /// The base behaviour stores nothing and returns empty samples; SimpleSmoothing overrides
        /// all three methods.
        /// </summary>
        public class Smoothing {
            public Smoothing() {}

            public virtual void AddTickInformation(TickInformation tickInformation) { }
            public virtual TickInformation GetRawTickInformation() { return new TickInformation(); }
            public virtual TickInformation GetSmoothedTickInformation(DateTime date) { return new TickInformation(); }
        }

        [Serializable]
        public class SimpleSmoothing : Smoothing {
            /// <summary>
            /// Samples in arrival order, oldest first.
            /// </summary>
            private List<TickInformation> _tickInformations = new List<TickInformation>();

            public SimpleSmoothing() : base() { }

            // The plate's thread adds samples while the main thread reads them: both hold the list's lock.
            public override void AddTickInformation(TickInformation tickInformation) {
                lock (_tickInformations) {
                    _tickInformations.Add(tickInformation);

                    // Removal stops at the first sample that is 20 seconds old or younger, so this
                    // relies on the list staying in arrival order.
                    while (_tickInformations.Count > 0 && _tickInformations[0].GetAge().TotalSeconds > 20.0f)
                        _tickInformations.RemoveAt(0);
                }
            }

            public override TickInformation GetRawTickInformation() {
                lock (_tickInformations) {
                    if (_tickInformations.Count == 0)
                        return new TickInformation();

                    // A null entry is returned as an empty TickInformation.
                    return _tickInformations[_tickInformations.Count - 1] ?? new TickInformation();
                }
            }

            /// <summary>
            /// The date is ignored; this returns the latest sample, exactly as the raw getter does.
            /// </summary>
            public override TickInformation GetSmoothedTickInformation(DateTime date) {
                return GetRawTickInformation();
            }
        }
    }
}
