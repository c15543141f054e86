using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

// The device stand-ins for the tests: stubs/devices/devices.sh, run from the project's root, and
// the folder of the emulators' ports, logs and control files.
static class DeviceScript
{
    public static readonly string Dir = Environment.GetEnvironmentVariable("DEVICES_DIR") ?? "/tmp/vdevices";
    static readonly string root = FindRoot();

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "Scripts.slnx"))) d = d.Parent;
        return d.FullName;
    }

    // Frames at about 60 a second of real time (the devices and their states time themselves),
    // until the condition holds or the time is up; answers whether it holds.
    public static bool Frames(double seconds, Func<bool> until = null)
    {
        var clock = Stopwatch.StartNew();
        do { EngineHost.Frame(1 / 60f); Thread.Sleep(15); } while (clock.Elapsed.TotalSeconds < seconds && until?.Invoke() != true);
        return until?.Invoke() ?? true;
    }

    public static void Run(string args) => Process.Start(new ProcessStartInfo("bash", "stubs/devices/devices.sh " + args) { WorkingDirectory = root, UseShellExecute = false }).WaitForExit();
}
