/*
 * An enum of seven debug categories, from AWAKE to DEBUG.
 */
namespace LorreNix.Debugger
{
    public enum DebugType { AWAKE, START, EVENT, ACTION, IA, PLATFORM, DEBUG }
}
