using System;
using System.Diagnostics;
using System.IO;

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

    public static void Run(string args) => Process.Start(new ProcessStartInfo("bash", "stubs/devices/devices.sh " + args) { WorkingDirectory = root, UseShellExecute = false }).WaitForExit();
}
