using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    /// <summary>
    /// The link to the SCN6 actuator controller on serial port COM&lt;n&gt; (115200 8N1). Each command is one
    /// ASCII line ending in '\n', answered by one reply line within half a second:
    ///   INIT           opens the session
    ///   SPEED &lt;n&gt;      sets the speed, n in [100, 7500] (counts per second)
    ///   MOVE &lt;n&gt;       moves to position n in [-7000, 0] (counts; 0 is home, -7000 full surge)
    ///   STOP           stops where the actuator is
    ///   CLOSE &lt;0|1&gt;    stops and ends the session (1: emergency)
    /// The reply "OK &lt;command&gt; POS &lt;position&gt;" acknowledges the command; any other reply ("ERR &lt;command&gt;"),
    /// no reply or a port error is a failure: FailureHappened turns true and the port is closed.
    /// Commands run one at a time on the thread pool.
    /// </summary>
    public class SCN6_SocketCommunication
    {
        public enum MessageType { SetSpeedSCN6, MoveSCN6, StopMoveSCN6 }

        public State State { get; private set; } = State.Disabled;
        public bool FailureHappened { get; private set; }

        private SerialPort _port;
        private readonly object _lock = new object();

        public Task<string> Initialize(UInt16 portIndex) => Task.Run(() =>
        {
            try
            {
                _port = new SerialPort(SerialPort.GetPortNames().First(x => x.Contains("COM" + portIndex)), 115200) { ReadTimeout = 500, WriteTimeout = 500, NewLine = "\n" };
                _port.Open();
                string reply = Exchange("INIT");
                if (reply != null)
                    State = State.Running;
                return reply ?? "SCN6 refused INIT";
            }
            catch (Exception e)
            {
                Fail();
                return "SCN6 on COM" + portIndex + ": " + e.Message;
            }
        });

        public Task<bool> SendData(MessageType type, string data) => Task.Run(() =>
        {
            string command = type == MessageType.SetSpeedSCN6 ? "SPEED " + data : type == MessageType.MoveSCN6 ? "MOVE " + data : "STOP";
            try
            {
                return Exchange(command) != null;
            }
            catch (Exception)
            {
                Fail();
                return false;
            }
        });

        public Task<string> Close(bool emergency) => Task.Run(() =>
        {
            try
            {
                return Exchange("CLOSE " + (emergency ? 1 : 0)) ?? "SCN6 refused CLOSE";
            }
            catch (Exception e)
            {
                Fail();
                return e.Message;
            }
            finally
            {
                _port?.Close();
                State = State.Closed;
            }
        });

        /// <summary>Sends one command and reads its reply: the reply when it acknowledges the command, else null (a failure).</summary>
        private string Exchange(string command)
        {
            lock (_lock)
            {
                _port.DiscardInBuffer();
                _port.WriteLine(command);
                string reply = _port.ReadLine().TrimEnd('\r');
                if (reply.StartsWith("OK " + command + " "))
                    return reply;
                Fail();
                return null;
            }
        }

        private void Fail()
        {
            FailureHappened = true;
            State = State.CommunicationError;
            try { _port?.Close(); } catch (Exception) { }
        }
    }
}
