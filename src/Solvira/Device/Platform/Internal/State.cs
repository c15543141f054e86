namespace Solvira.Device.Platform.Internal
{
    /// <summary>
    /// A device's state, one value a meaning; the other names are the callers' synonyms. The order
    /// matters: Activate only acts at or before Disconnected/Connected. StaticVRState_Research
    /// stops with id 1, the value of Off.
    /// </summary>
    public enum State
    {
        Disabled = 1, Off = Disabled, NotInitialized = Disabled, Uninitialized = Disabled,
        Disconnected,
        Research, Searching = Research,
        Connected,
        Initialization, Initializing = Initialization,
        Running,
        CommunicationError,
        ConnectionLost, Lost = ConnectionLost,
        EmergencyStop,
        Blocked,
        Closure, Closing = Closure, Shutdown = Closure,
        Closed, Over = Closed
    }

    public enum Usage { Needed, Optionnal, Disabled, Simulator }

    public static class StateExtensions
    {
        /// <summary>The enum value as the int a state machine id carries.</summary>
        public static int GetValue(this System.Enum value)
        {
            return System.Convert.ToInt32(value);
        }
    }
}
