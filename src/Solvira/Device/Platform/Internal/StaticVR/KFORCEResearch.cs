/*
 * Checks one serial port to learn whether a left or a right plate answers on it. Start opens the
 * port at 9600 baud, 8 data bits, no parity and one stop bit, with 2-second timeouts and DTR on;
 * an open failure goes to the invalid-port callback. Otherwise a thread stops any running flow,
 * asks for the device name and reads characters until NameMatch reaches a result. A match fires
 * the matching callback and removes the instance from the static list but leaves the port open for
 * the caller to take; a mismatch, timeout or error closes the port. The static list holds probes
 * from construction until they match or close, and CloseAll and OpenedOnPort act on all of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using LorreNix;

namespace Solvira.Device.Platform.Internal.StaticVR {
    public class KFORCEResearch {
        /// <summary>
        /// The read loop keeps going while the result is Searching; any other value ends it.
        /// </summary>
        enum MatchCode {
            Invalid = -1,
            Searching = 0,
            LeftPlatformFound = 1,
            RightPlatformFound = 2
        }

        /// <summary>
        /// Shared by every probe and guarded by its own lock.
        /// </summary>
        static List<KFORCEResearch> s_instances = new List<KFORCEResearch>();

        private String _portName;
        private SerialPort _serialPort;
        private Thread _thread;

        /// <summary>
        /// Characters read so far, one character per byte.
        /// </summary>
        private String _receivedName = string.Empty;
        private MatchCode _matchResult;

        private Action<KFORCEResearch, Exception> _invalidPortCallback;
        private Action<KFORCEResearch> _leftPlatformFoundCallback;
        private Action<KFORCEResearch> _rightPlatformFoundCallback;

        public KFORCEResearch(String portName, Action<KFORCEResearch, Exception> invalidPortCallback, Action<KFORCEResearch> leftPlatformFoundCallback, Action<KFORCEResearch> rightPlatformFoundCallback) {
            _portName = portName;
            _receivedName = string.Empty;

            _invalidPortCallback = invalidPortCallback;
            _leftPlatformFoundCallback = leftPlatformFoundCallback;
            _rightPlatformFoundCallback = rightPlatformFoundCallback;

            lock (s_instances) {
                s_instances.Add(this);
            }
        }

        /// <summary>
        /// On an open failure the callback fires and no thread is started.
        /// </summary>
        public void Start() {
            _serialPort = new SerialPort(_portName);
            _serialPort.BaudRate = 9600;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.ReadTimeout = 2000;
            _serialPort.WriteTimeout = 2000;
            _serialPort.DtrEnable = true;
            
            try {
                _serialPort.Open();
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
            }
            catch (Exception e) {
                _invalidPortCallback(this, e);
                return;
            }

            _thread = new Thread(Thread);
            _thread.Start();
        }

        public void Thread() {
            ClearBuffer();
            
            // The name request is sent only after ClearBuffer has stopped any flow and emptied the
            // input.
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.GET_NAME);
            _receivedName = string.Empty;

            Stopwatch watch = new Stopwatch();
            watch.Start();

            try {
                // NameMatch runs before each read. Because the 5-second limit is checked after
                // each byte, a silent port instead ends with the TimeoutException that ReadByte
                // throws after its 2-second read timeout.
                while ((_matchResult = NameMatch()) == MatchCode.Searching) {
                    if (_serialPort == null || !_serialPort.IsOpen) {
                        throw new Exception("Closed serial port");
                    }

                    _receivedName += (char) _serialPort.ReadByte();

                    // A Close from another thread clears _thread, which ends the loop here.
                    if (_thread == null || !_thread.IsAlive) {
                        throw new Exception("Thread closed");
                    }

                    if (watch.Elapsed.TotalSeconds > 5) {
                        throw new TimeoutException();
                    }
                }

                switch (_matchResult) {
                    case MatchCode.LeftPlatformFound:
                        // The callback runs while the port is still open; Pop then drops the probe
                        // from the list without closing the port.
                        _leftPlatformFoundCallback(this);
                        Pop();
                        return;
                    case MatchCode.RightPlatformFound:
                        _rightPlatformFoundCallback(this);
                        Pop();
                        return;
                    default:
                        // A mismatch is reported and the port is closed.
                        _invalidPortCallback(this, new Exception("Target names doesn't match with received : " + _receivedName));
                        Close();
                        return;
                }
            } catch (TimeoutException e) {
                GameConsole.LogException("[StaticVR-Research] Thread Timeout on port " + _portName, e, true);
            } catch (ThreadAbortException t) {
                // ThreadAbortException is raised again at the end of this catch block, so an
                // aborted thread skips the Close below; the Close that aborted it does the
                // cleanup.
                GameConsole.LogException("[StaticVR-Research] Thread aborted on port " + _portName, t, true);
            } catch (Exception e) {
                Debug.LogException(e);
                GameConsole.LogException("[StaticVR-Research] Unexpected exception on port " + _portName, e, true);
            }

            watch.Stop();

            Close();
        }

        /// <summary>
        /// More than 50 characters means Invalid. Containing the left name, checked first, or the
        /// right name means a plate was found.
        /// </summary>
        private MatchCode NameMatch() {
            if (_receivedName.Length > 50)
                return MatchCode.Invalid;

            if (_receivedName.Contains(ForcePlateDevice_KFORCEPlates.KFORCEPlateL)) {
                return MatchCode.LeftPlatformFound;
            } else if(_receivedName.Contains(ForcePlateDevice_KFORCEPlates.KFORCEPlateR)) {
                return MatchCode.RightPlatformFound;
            }

            // The text read so far is still part of one of the names, so more characters are
            // needed; any other text means Invalid.
            if (ForcePlateDevice_KFORCEPlates.KFORCEPlateL.Contains(_receivedName) || ForcePlateDevice_KFORCEPlates.KFORCEPlateR.Contains(_receivedName)) {
                return MatchCode.Searching;
            }

            return MatchCode.Invalid;
        }

        /// <summary>
        /// The input is discarded before the stop command is sent and again after the 100 ms pause.
        /// </summary>
        private void ClearBuffer() {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();

            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
            System.Threading.Thread.Sleep(100);

            // Discards whatever arrived during the pause after the stop command (Mono's
            // ReadExisting waits for a byte and throws when none comes).
            _serialPort.DiscardInBuffer();
        }

        public string GetPortName() {
            return _portName;
        }

        public SerialPort GetSerialPort() {
            return _serialPort;
        }

        /// <summary>
        /// Removes the probe from the list and leaves the port open, unlike Close.
        /// </summary>
        private void Pop() {
            lock (s_instances) {
                if(s_instances.Contains(this))
                    s_instances.Remove(this);
            }
        }

        /// <summary>
        /// Aborts the search thread unless Close is running on that thread, releases the port, and
        /// removes the probe from the list.
        /// </summary>
        public void Close() {
            if (_thread != null) {
                // Close can be called from the search thread itself, which is not aborted: it still
                // has to close the port and leave the search list, and returns on its own after.
                if (_thread != System.Threading.Thread.CurrentThread)
                    _thread.Abort();
                _thread = null;
            }

            if (_serialPort != null) {
                if (_serialPort.IsOpen) {
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                    _serialPort.Close();
                }

                _serialPort = null;
            }

            lock (s_instances) {
                if (s_instances.Contains(this)) {
                    s_instances.Remove(this);
                }
            }
        }

        /// <summary>
        /// The loop runs backwards because each Close removes its probe from the list; the lock is
        /// re-entrant, so Close can take it again inside this loop.
        /// </summary>
        public static void CloseAll() {
            lock (s_instances) {
                for (int i = s_instances.Count - 1; i >= 0; i--)
                    if (s_instances.Count > i && s_instances[i] != null) s_instances[i].Close();
            }
        }

        /// <summary>
        /// Looks for a probe on the given port among those not yet finished or closed.
        /// </summary>
        public static bool OpenedOnPort(String portName) {
            lock (s_instances) {
                for (int i = s_instances.Count - 1; i >= 0; i--) {
                    if (s_instances.Count > i && s_instances[i] != null && s_instances[i]._portName == portName) {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
