/*
 * Drives a four-cylinder platform over a serial port. Pitch, roll and heave become four cylinder
 * lengths, each length becomes a 16-bit value, and the values are packed into a framed byte
 * message sent with SerialPort.Write. Every frame begins with AA and a command byte, carries its
 * payload, then a CRC-16/XMODEM over the bytes so far, high byte first, and ends with 55 00. The
 * research and initialization states open COM8, send an init frame with a speed value, then
 * position frames follow. Send failures surface as CommunicationException; port-opening failures
 * are logged and leave no port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.MotionVR {
    public class DynamicPlatformDevice_MotionVR : DynamicPlatformDevice_Base {

        /// <summary>
        /// Null until OpenSerialPort succeeds and again after CloseSerialPort; SendHexToMotionVR
        /// will not write while it is null.
        /// </summary>
        protected SerialPort _serialPort;

        public static DynamicPlatformDevice_MotionVR Current {
            get {
                return MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR;
            }
        }

        public override void Initialize() {
            base.Initialize();
        }

        public override void Update() {

            if (MotionVR_Manager.Instance.usage == Usage.Disabled || _stateMachine == null) {
                return;
            }

            _stateMachine.Process();
        }

        public override void Activate() {
            LorreNix.GameConsole.Log("[MotionVR] Activate device", "MotionVR", MotionVR_Manager.Verbose);

            if (_stateMachine == null || _stateMachine.GetStateID() == (int)State.Off) {
                _stateMachine = new StateMachine(new MotionVRState_Research());
            }
        }

        public override State GetState() {
            return base.GetState();
        }

        internal void SendInitToMotionVR(float speedCoefficient) {
            // A speed of 0..1 is scaled to 0..65535 and written as four hex digits. For example,
            // 0.02 gives 1310.7, rounded to 1311, so "051F" is sent as 05 then 1F; a speed of 1
            // gives FFFF.
            var speedValue = Mathf.RoundToInt(Mathf.Clamp(speedCoefficient * 65535, 0, 65535)).ToString("X4");
            List<string> hexStrings = new List<string>() {
                "AA",
                "01",
                "04",
                speedValue.Substring(0, 2),
                speedValue.Substring(2, 2),
                "00",
                "00",
                "00",
                "00",
                "00"
            };

            // The CRC covers AA, the command and the payload. Adding it and then 55 00 makes a
            // 14-byte frame.
            var hexStringCrc = Get_CRC_16_CCITT_XMODEM(string.Join(" ", hexStrings));
            hexStrings.Add(hexStringCrc.Substring(0, 2));
            hexStrings.Add(hexStringCrc.Substring(2, 2));
            hexStrings.Add("55");
            hexStrings.Add("00");
            try {
                if (SendHexToMotionVR(hexStrings.ToArray()))
                    LorreNix.GameConsole.Log("[MotionVR] Initialized with speed : " + speedCoefficient, string.Empty, MotionVR_Manager.Verbose);
            } catch (Exception e) {
                LorreNix.GameConsole.LogException("[MotionVR] Initialization exception", e, true);
                // The write error is logged, then rethrown as a CommunicationException that wraps
                // the message SendHexToMotionVR already built.
                throw new CommunicationException("Can't send initialisation string (" + e.Message + ")");
            }
        }

        internal override void Send(LogicalModifiers logicalModifiers) {
            // No frames go out during an emergency stop or a shutdown.
            if (MotionVR_Manager.IsEmergencyStop() == false && MotionVR_Manager.IsShutdownInProgress() == false) {
                SendLogicialModifiersToMotionVR(logicalModifiers);
            }
        }

        internal void SendLogicialModifiersToMotionVR(LogicalModifiers modifiers) {

            // The clamp is written into the given modifiers, so the object later passed to
            // SetSentLogicalModifiers holds the clamped heave.
            modifiers.Heave = Mathf.Clamp(modifiers.Heave, -1f, MotionVR_Manager.GetMaximalHeaveFactor());

            /*
             * MotionVR have a particular geometry with different sections to reach the same objective.     |    1^                         ^2
                    This algorithm acts like an IK solver which will derivate the input values to signals.  |     |    Position;      |     |
                    The end effector is in the top center of MotionVR.                                      |    4v                         v3
             */

            float[] cylinderSizes = new float[4];
            // Row 0 holds each cylinder's pitch sign and row 1 its roll sign. Positive pitch
            // shortens cylinders 0 and 1 and lengthens 2 and 3, while roll sets 0 and 3 against 1
            // and 2.
            float[,] cylinderSigns = new float[,]
            {
                {-1, -1, +1, +1},// pitchSigns
                {-1, +1, +1, -1},// rollSigns
            };
            for (int i = 0; i < 4; i++) {
                cylinderSizes[i] = GetCylinderSize(modifiers, cylinderSigns[0, i], cylinderSigns[1, i]);
            }

            int[] cylinderLogicals = new int[4];
            for (int i = 0; i < 4; i++) {
                // The length is divided by 0.2 and scaled to 16 bits. The neutral 0.125 gives
                // 40959 (9FFF), the minimum 0.05 gives 16384 (4000), and the maximum 0.2 gives
                // 65535.
                cylinderLogicals[i] = Mathf.RoundToInt(cylinderSizes[i] / 0.2f * 65535);
            }

            string[] cylinderLogicalsHexa = new string[4];
            for (int i = 0; i < 4; i++) {
                // Values are clamped to 0x0200..0xFBFF before formatting, so 65535 goes out as
                // FBFF and every value fits in four hex digits.
                cylinderLogicalsHexa[i] = Mathf.Clamp(cylinderLogicals[i], 0x0200, 0xfbff).ToString("X4");
            }

            //Compute CRC
            List<string> hexStrings = new List<string>() {
                "AA",
                "02"
            };
            for (int i = 0; i < 4; i++) {
                hexStrings.Add(cylinderLogicalsHexa[i].Substring(0, 2));
                hexStrings.Add(cylinderLogicalsHexa[i].Substring(2, 2));
            }

            var hexStringCrc = Get_CRC_16_CCITT_XMODEM(string.Join(" ", hexStrings));
            hexStrings.Add(hexStringCrc.Substring(0, 2));
            hexStrings.Add(hexStringCrc.Substring(2, 2));
            hexStrings.Add("55");
            hexStrings.Add("00");

            try {
                // The modifiers are recorded only when the write went through; a null port returns
                // false and records nothing.
                if (SendHexToMotionVR(hexStrings.ToArray()))
                    MotionVR_Manager.SetSentLogicalModifiers(modifiers);
            } catch (Exception e) {
                throw new CommunicationException("Can't send data string (" + e.Message + ")");
            }
        }

        /// <summary>
        /// Builds the same frame as the modifier path, but from four ready-made cylinder values,
        /// and records nothing after sending. The array needs at least four entries.
        /// </summary>
        internal void SendLogicalValuesToMotionVR(int[] cylinderLogicialValues) {
            //Converting logical values to hexadeci strings
            string[] cylinderLogicalsHexa = new string[4];
            for (int i = 0; i < 4; i++) {
                cylinderLogicalsHexa[i] = Mathf.Clamp(cylinderLogicialValues[i], 0x0200, 0xfbff).ToString("X4");
            }

            //Compute CRC
            List<string> hexStrings = new List<string>() {
                "AA",
                "02"
            };
            for (int i = 0; i < 4; i++) {
                hexStrings.Add(cylinderLogicalsHexa[i].Substring(0, 2));
                hexStrings.Add(cylinderLogicalsHexa[i].Substring(2, 2));
            }

            var hexStringCrc = Get_CRC_16_CCITT_XMODEM(string.Join(" ", hexStrings));
            hexStrings.Add(hexStringCrc.Substring(0, 2));
            hexStrings.Add(hexStringCrc.Substring(2, 2));
            hexStrings.Add("55");
            hexStrings.Add("00");

            try {
                SendHexToMotionVR(hexStrings.ToArray());
            } catch (Exception e) {
                throw new CommunicationException("Can't send data string (" + e.Message + ")");
            }
        }

        internal bool SendHexToMotionVR(string[] hexCommandArray) {
            try {
                if (_serialPort == null) {
                    // A null port is reported and returns false rather than throwing.
                    LorreNix.GameConsole.LogError("Trying to send a message to a null serial port !", "Ready : " + IsSerialPortReady(), true);
                    return false;
                }

                byte[] bytes = GetBytesFromHex(hexCommandArray);
                _serialPort.Write(bytes, 0, bytes.Length);

                return true;
            } catch (Exception e) {
                LorreNix.GameConsole.LogException("[MotionVR] Can't send hex message to the serial port.", e, true);
                throw new CommunicationException("[MotionVR] Can't send message : " + e.Message);
            }
        }

        internal float GetCylinderSize(LogicalModifiers modifiers, float signPitch, float signRoll) {
            // Each radius is chosen so that at pitch or roll ±1 the tangents cancel and the axis
            // adds ±0.075 to the length. Heave ±1 adds ±MaxHeaveAmplitude/2, which is also 0.075
            // with the default 0.15. For example, pitch 1 with roll and heave at 0 gives 0.05 for
            // cylinders with pitch sign -1 and 0.2 for those with +1. Sums outside 0.05..0.2 are
            // clamped.
            float radiusPitch = 0.150f / Mathf.Tan((MaxPitchAmplitude / 2) * Mathf.Deg2Rad);
            float radiusRoll = 0.150f / Mathf.Tan((MaxRollAmplitude / 2) * Mathf.Deg2Rad);

            float cylinderSize = 0.125f /* Default position */;
            cylinderSize += signPitch * radiusPitch * Mathf.Tan((MaxPitchAmplitude / 2) * modifiers.Pitch * Mathf.Deg2Rad) / 2;
            cylinderSize += signRoll * radiusRoll * Mathf.Tan((MaxRollAmplitude / 2) * modifiers.Roll * Mathf.Deg2Rad) / 2;
            cylinderSize += modifiers.Heave * MaxHeaveAmplitude / 2;

            return Mathf.Clamp(cylinderSize, 0.050f, 0.200f);
        }

        internal static byte[] GetBytesFromHex(string[] Hex) {
            byte[] ret = new byte[Hex.Length];

            for (int i = 0; i < Hex.Length; i++) {
                // Each entry is parsed as one base-16 byte, so an entry above FF throws.
                ret[i] = Convert.ToByte(Hex[i], 16);
            }
            return ret;
        }

        internal static string Get_CRC_16_CCITT_XMODEM(string hexaString) {
            hexaString = hexaString.Replace(" ", string.Empty);

            // Spaces are removed and the string is read two characters at a time, so it must hold
            // an even number of hex digits.
            var bytes = Enumerable.Range(0, hexaString.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hexaString.Substring(x, 2), 16)).ToArray();

            ushort u_crc, c_crc;
            // The 256-entry table for polynomial 0x1021 is rebuilt on every call. Each entry holds
            // the shift-and-XOR result for one possible top byte.
            ushort[] u_crcTable = new ushort[0x100];

            for (int index = 0; index < u_crcTable.Length; index++) {
                u_crc = 0x0000;
                c_crc = (ushort)(index << 8);
                for (int i = 0; i < 8; i++) {
                    if (((u_crc ^ c_crc) & 0x8000) != 0) {
                        u_crc = (ushort)((u_crc << 1) ^ 0x1021);
                    } else {
                        u_crc = (ushort)(u_crc << 1);
                    }
                    c_crc = (ushort)(c_crc << 1);
                }
                u_crcTable[index] = u_crc;
            }

            // The CRC starts at zero and is fed bytes high bit first. The result is formatted as
            // four uppercase hex digits so that callers can split it into two bytes.
            u_crc = 0;
            for (int index = 0; index < bytes.Length; index++) {
                u_crc = (ushort)((u_crc << 8) ^ u_crcTable[(u_crc >> 8) ^ (0xff & bytes[index])]);
            }

            return u_crc.ToString("X4");
        }

        internal void OpenSerialPort(int index) {
            // Returns quietly when no listed port name contains the requested COM name, so the
            // research state can keep calling it.
            if (SerialPort.GetPortNames().ToList().Find(x => x.Contains("COM" + index)) == null) {
                return;
            }

            try {
                CloseSerialPort();
                LorreNix.GameConsole.Log("[MotionVR] Try to open serial port : " + index, string.Empty, MotionVR_Manager.Verbose);
                // The \\.\ device-path form lets Windows open ports numbered above 9 as well.
                string label = @"\\.\COM" + index;
                _serialPort = new SerialPort(label);
                _serialPort.BaudRate = 19200;
                _serialPort.DataBits = 8;
                _serialPort.Parity = Parity.None;
                _serialPort.StopBits = StopBits.Two;
                _serialPort.RtsEnable = true;
                _serialPort.Open();
                LorreNix.GameConsole.Log("[MotionVR] Serial port " + label + " opened !", string.Empty, MotionVR_Manager.Verbose);
            } catch (Exception e) {
                LorreNix.GameConsole.LogException("[MotionVR] Catched exception on port openning", e, true);
                // On failure the half-opened port is closed and set to null, so IsSerialPortReady
                // stays false and research tries again.
                CloseSerialPort();
            }
        }

        internal SerialPort GetSerialPort() {
            return _serialPort;
        }

        internal bool IsSerialPortReady() {
            return _serialPort != null && _serialPort.IsOpen;
        }

        internal void CloseSerialPort() {
            LorreNix.GameConsole.Log("[MotionVR] Want to close serial port", string.Empty, MotionVR_Manager.Verbose);

            // Pending bytes in both directions are dropped before closing. _serialPort is set to
            // null whether or not the port was open.
            if (IsSerialPortReady()) {
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Close();
            } else {
                LorreNix.GameConsole.Log("[MotionVR] Erreur SerialPort already closed", string.Empty, MotionVR_Manager.Verbose);
            }

            _serialPort = null;
            LorreNix.GameConsole.Log("[MotionVR] SerialPort closed", string.Empty, MotionVR_Manager.Verbose);
        }

        public override void ForcedClosure() {
            CloseSerialPort();
        }

        public override bool QuitAllowed(bool silentMode = false) {
            // Follows the same order as the ForceSeatMI device: an emergency stop allows the quit
            // and closes the port, a found device with a state machine blocks it, and anything
            // else allows it.
            if (MotionVR_Manager.IsEmergencyStop()) {
                if (silentMode == false) {
                    LorreNix.GameConsole.Log("[MotionVR] Authorized closure", "Emergency stop", MotionVR_Manager.Verbose);
                }
                ForcedClosure();
                return true;
            }

            if (MotionVR_Manager.IsFound() && _stateMachine != null) {
                if (silentMode == false) {
                    LorreNix.GameConsole.Log("[MotionVR] Blocked closure", "Homing needed", MotionVR_Manager.Verbose);
                }
                return false;
            }

            if (silentMode == false) {
                LorreNix.GameConsole.Log("[MotionVR] Authorized closure", "Homing ended", MotionVR_Manager.Verbose);
            }

            return true;
        }
    }
}
