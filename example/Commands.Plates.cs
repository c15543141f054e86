// The force plate jobs (StaticVR), one typed command each (see the README's command list).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;

static partial class Program
{
    static partial void AddPlateCommands()
    {
        // The plate emulators' control files (stubs/devices/kforce_plate.py): "load L|R FL FR RL RR"
        // sets a plate's corner loads, "sway L|R y|x HZ AMPLITUDE" or "sway L|R off" its sway.
        Commands["load"] = a => SetPlate(a[1], "load " + Numbers(a, 2, 4));
        Commands["sway"] = a => SetPlate(a[1], a[2] == "off" ? "sway off" : $"sway {a[2]} " + Numbers(a, 3, 2));
        Commands["staticvr"] = a => Console.WriteLine($"plates {StaticVR_Manager.GetState()} found {StaticVR.IsFound()} ready {StaticVR.IsReady()} size {StaticVR.GetSize()}"
            + $"\ncop {StaticVR.GetCoP()} real {StaticVR.GetRealCoP()} cog {StaticVR.GetRealCoG(a.Length > 1 ? Number(a[1]) : 1.75f)} raw {StaticVR_Manager.GetRawCoP()}"
            + $"\nweight {StaticVR.GetWeight()} consistent {StaticVR.HasConsistentWeight()} left {StaticVR_Manager.GetLeftWeight()} right {StaticVR_Manager.GetRightWeight()}"
            + $"\nleft cop {StaticVR_Manager.GetLeftCoP()} raw {StaticVR_Manager.GetRawLeftCoP()} right cop {StaticVR_Manager.GetRightCoP()} raw {StaticVR_Manager.GetRawRightCoP()}");
    }

    static string Numbers(string[] a, int start, int count) => string.Join(" ", Enumerable.Range(start, count).Select(i => Number(a[i]).ToString(CultureInfo.InvariantCulture)));

    // Replaces the line of the same kind in the plate's control file, keeping the others.
    static void SetPlate(string side, string line)
    {
        var file = Path.Combine(Environment.GetEnvironmentVariable("DEVICES_DIR") ?? "/tmp/vdevices", "plate_" + side.ToUpperInvariant() + ".ctl");
        var kind = line.Split(' ')[0];
        var lines = File.Exists(file) ? File.ReadAllLines(file).Where(l => !l.StartsWith(kind)) : Enumerable.Empty<string>();
        File.WriteAllLines(file, lines.Concat(new[] { line }));
    }
}
