using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene, then plays Unity's part, running the player loop at about 60
/// frames a second until the program quits. Commands typed on standard input act as a person
/// would (see help); they run on the loop's thread, one between two frames. End of input quits.
/// </summary>
public static partial class Program
{
    public static Scene Scene;

    public static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>
    {
        ["press"] = a => { var k = Key(a[1]); int n = a.Length > 2 ? int.Parse(a[2]) : 1; if (n == 1) { EngineHost.PressKey(k); Frame(); } else { EngineHost.HoldKey(k); for (int i = 0; i < n; i++) Frame(); EngineHost.ReleaseKey(k); } },
        ["hold"] = a => EngineHost.HoldKey(Key(a[1])),
        ["release"] = a => EngineHost.ReleaseKey(Key(a[1])),
        ["axis"] = a => EngineHost.SetAxis(a[1], Number(a[2])),
        ["mouse"] = a => EngineHost.SetMousePosition(new Vector3(Number(a[1]), Number(a[2]), 0)),
        ["click"] = a =>
        {
            var c = Control<Selectable>(a[1]);
            if (c is Button b) b.Press();
            else if (c is Toggle t) t.Press();
            else throw new ArgumentException(a[1] + " is neither a button nor a toggle");
        },
        ["slider"] = a => Control<Slider>(a[1]).value = Number(a[2]),
        ["toggle"] = a => Control<Toggle>(a[1]).isOn = a[2] == "on",
        ["wait"] = a => { var end = clock.Elapsed.TotalSeconds + Number(a[1]); while (clock.Elapsed.TotalSeconds < end && !EngineHost.HasQuit) Frame(); },
        ["show"] = a => Console.Write(Show()),
        ["quit"] = a => Application.Quit(),
        ["help"] = a => Console.WriteLine("commands: " + string.Join(", ", Commands.Keys)),
    };

    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double last;

    public static void Main(string[] args)
    {
        Scene = Scene.Build(args);
        AddPlateCommands(); AddPlatformCommands(); AddSurgeCommands();
        AddGPv3Commands(); AddTunnelCommands(); AddLibraryCommands();

        var lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        double nextQuit = 0;
        while (!EngineHost.HasQuit)
        {
            Frame();
            if (lines.TryTake(out var line)) Execute(line);
            // At end of input, asks to quit every second, as a user closing the window again
            // after a script cancelled the quit.
            else if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= nextQuit) { nextQuit = clock.Elapsed.TotalSeconds + 1; Application.Quit(); }
        }
        // Unity unloads the scene and ends the process, whatever threads the scripts left running.
        EngineHost.Reset();
        Environment.Exit(0);
    }

    /// <summary>Runs one command line, e.g. "click Canvas/Atom_Analysis/StartButton"; errors are printed.</summary>
    public static void Execute(string line)
    {
        var a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        try
        {
            if (Commands.TryGetValue(a[0], out var command)) command(a);
            else Console.WriteLine("unknown command: " + a[0] + " (help lists them)");
        }
        catch (Exception e) { Console.WriteLine("error: " + (e is IndexOutOfRangeException ? "missing argument" : e.Message)); }
    }

    /// <summary>The screen as text: every active, enabled UI object with its path and its text, value or state, one per line.</summary>
    public static string Show()
    {
        var text = new StringBuilder();
        void Walk(Transform t, string path)
        {
            if (!t.gameObject.activeSelf) return;
            path = path == null ? t.name : path + "/" + t.name;
            foreach (var c in t.GetComponents<Behaviour>())
            {
                if (!c.enabled) continue;
                switch (c)
                {
                    case Text x: text.AppendLine($"{path}: \"{x.text.Replace("\n", "\\n")}\""); break;
                    case Button x: text.AppendLine($"{path} [button{(x.interactable ? "" : ", disabled")}]"); break;
                    case Toggle x: text.AppendLine($"{path} [{(x.isOn ? "x" : " ")}]{(x.interactable ? "" : " disabled")}"); break;
                    case Slider x: text.AppendLine($"{path} = {x.value.ToString("0.###", CultureInfo.InvariantCulture)} ({x.minValue}..{x.maxValue}){(x.interactable ? "" : " disabled")}"); break;
                    case RawImage x: text.AppendLine($"{path} [image {(x.texture == null ? "none" : x.texture.width + "x" + x.texture.height)}]"); break;
                    case Image _: text.AppendLine($"{path} [image]"); break;
                }
            }
            foreach (Transform child in t) Walk(child, path);
        }
        foreach (var root in EngineHost.Roots) Walk(root.transform, null);
        return text.ToString();
    }

    // One frame of the loop, paced to about 60 frames a second of real time.
    static void Frame()
    {
        double now = clock.Elapsed.TotalSeconds, wait = last + 1 / 60.0 - now;
        if (wait > 0) { Thread.Sleep(TimeSpan.FromSeconds(wait)); now = clock.Elapsed.TotalSeconds; }
        EngineHost.Frame((float)Math.Min(now - last, 1 / 3.0));
        last = now;
    }

    // The control at an object path, if a user could reach it: active and interactable.
    static T Control<T>(string path) where T : Selectable
    {
        var parts = path.Split(new[] { '/' }, 2);
        var root = EngineHost.Roots.FirstOrDefault(r => r.name == parts[0]);
        var t = root == null ? null : parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
        var c = t == null ? null : t.GetComponent<T>();
        if (c == null) throw new ArgumentException($"no {typeof(T).Name} at {path}");
        return c.IsActive() && c.IsInteractable() ? c : throw new ArgumentException(path + " is inactive or not interactable");
    }
    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Each area adds its own commands to Commands in its own file.
    static partial void AddPlateCommands();
    static partial void AddPlatformCommands();
    static partial void AddSurgeCommands();
    static partial void AddGPv3Commands();
    static partial void AddTunnelCommands();
    static partial void AddLibraryCommands();
}
