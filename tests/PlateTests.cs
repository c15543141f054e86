/*
 * Tests the force plates end to end by building the example's scene, optionally with two plate
 * emulators that DeviceScript starts, and stepping the engine frame by frame. They feed corner
 * loads through the emulators' control files, then check the state panels, weights, centres of
 * pressure, the tare file and what the emulators logged. Tests that build a scene or manager go
 * through Fresh, which makes one temporary folder both the working directory and the XDG_DATA_HOME
 * root. Dispose then quits the engine before stopping any emulators and restoring the folder,
 * directory and variable. The later tests call frame decoding, baseline subtraction, blending,
 * centre combining and the weight range check directly, with no emulators.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LorreNix.GPv3Integration.Settings;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.StaticVR;
using UnityEngine;
using Xunit;

// The force plates (StaticVR) through the example's scene and the two plate emulators.
public class PlateTests : IDisposable
{
    static readonly string devicesDir = DeviceScript.Dir;
    /// <summary>
    /// The folder name carries the process id, so test runs in separate processes neither share nor
    /// delete each other's folder.
    /// </summary>
    static readonly string work = Path.Combine(Path.GetTempPath(), "platetests" + Process.GetCurrentProcess().Id);
    /// <summary>
    /// Captured when each test instance is made, so Dispose can put back the working directory and
    /// XDG_DATA_HOME that Fresh changes.
    /// </summary>
    readonly string cwd = Directory.GetCurrentDirectory(), xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    /// <summary>
    /// Set by Start and read by Dispose, so emulators are stopped only when a test started them.
    /// </summary>
    bool plates;

    static void Devices(string verb, string what) => DeviceScript.Run(verb + " " + what);
    /// <summary>
    /// Each call overwrites the side's control file with a single load command of four corner
    /// loads, so only the latest command is there.
    /// </summary>
    static void Load(string side, string loads) => File.WriteAllText($"{devicesDir}/plate_{side}.ctl", "load " + loads + "\n");
    /// <summary>
    /// Reads the side's whole emulator log each time; tests search it for what the plate received.
    /// </summary>
    static string Log(string side) => File.ReadAllText($"{devicesDir}/plate_{side}.log");

    // A fresh engine, and a fresh folder for the settings and the tare file (whose path is
    // relative to the working directory here).
    static void Fresh()
    {
        EngineHost.Reset();
        // A leftover folder from an earlier test is deleted with its contents, so no tare or
        // settings file carries over.
        if (Directory.Exists(work)) Directory.Delete(work, true);
        Directory.CreateDirectory(work);
        Directory.SetCurrentDirectory(work);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", work + "/share");
        // Dropped so a settings object from the previous test's folder is not reused.
        DeviceSettings.Singleton = null;
    }

    // The example's scene with only the plates activated.
    Scene Start(bool withPlates = true, string usage = "Needed")
    {
        Fresh();
        // The assignment records for Dispose whether emulators were started.
        if (plates = withPlates)
        {
            Devices("start", "plates");
            // Waits up to 3000 ms for both logs to mention loads, so the emulators are running
            // before the scene searches; a timeout is not reported here.
            SpinWait.SpinUntil(() => Log("L").Contains("loads") && Log("R").Contains("loads"), 3000);
        }
        var s = Scene.Build(new[] { "--usage", usage });
        s.devicesActivation.activateMotionVROnStart = s.devicesActivation.activateMotionVRPlusOnStart = false;
        return s;
    }

    // Quits as the program does, asking again until the plates let it, then stops the emulators.
    public void Dispose()
    {
        // Application.Quit can be refused while the plates close, so the condition calls it again
        // on each check until EngineHost.HasQuit; only then are the emulators stopped.
        DeviceScript.Frames(3, () => { Application.Quit(); return EngineHost.HasQuit; });
        if (plates) Devices("stop", "plates");
        EngineHost.Reset();
        Directory.SetCurrentDirectory(cwd);
        if (Directory.Exists(work)) Directory.Delete(work, true);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
        DeviceSettings.Singleton = null;
    }

    /// <summary>
    /// Passes when the difference vector is shorter than 0.001, and reports both vectors on
    /// failure.
    /// </summary>
    static void Near(Vector2 expected, Vector2 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    [Fact]
    public void DetectionFindsBothPlatesAndStartsTheirFlow()
    {
        var s = Start();
        EngineHost.Frame(1 / 60f);
        // One frame after start the search panel is already showing.
        Assert.True(s.staticVRState.Searching.activeSelf);
        Assert.True(DeviceScript.Frames(3, StaticVR.IsReady));
        EngineHost.Frame(1 / 60f);
        Assert.True(s.staticVRState.Connected.activeSelf);
        Assert.True(StaticVR.IsFound());
        Assert.False(s.staticVRState.RetryButton.gameObject.activeSelf);
        // The (.|\n)* lets the match span lines, since . alone stops at a newline; the first
        // command must come before the second in the left log.
        Assert.True(DeviceScript.Frames(2, () => System.Text.RegularExpressions.Regex.IsMatch(Log("L"), "received 0x4e N(.|\n)*received 0x53 S")));
        Assert.True(DeviceScript.Frames(2, () => StaticVR_Manager.GetRightWeight() == 1200)); // four unloaded corners at 300, no tare yet
    }

    [Fact]
    public void WithoutPlatesAnOptionalSearchTimesOutAndRetryRestartsIt()
    {
        var s = Start(false, "Optionnal");
        DeviceScript.Frames(0.1);
        Assert.True(s.staticVRState.Searching.activeSelf);
        // The search gives up after 15 s; shortened here to keep the test quick.
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        // GetField returns null when a private field is renamed, so this chain would then fail
        // with a NullReferenceException rather than a clear message.
        var machine = typeof(ForcePlateDevice_Base).GetField("_stateMachine", hidden).GetValue(s.plates);
        // The current state is taken to be the search, as the Searching panel just checked
        // implies.
        var research = typeof(StateMachine).GetField("_current", hidden).GetValue(machine);
        // 0.5 s in place of the search's own duration lets the two-second wait below see it give
        // up.
        typeof(StaticVRState_Research).GetField("duration", hidden).SetValue(research, 0.5f);
        Assert.True(DeviceScript.Frames(2, () => s.staticVRState.Disconnected.activeSelf));
        Assert.False(StaticVR.IsFound());
        // Pressing Retry must bring the Searching panel back within 0.1 s.
        s.staticVRState.RetryButton.Press();
        DeviceScript.Frames(0.1);
        Assert.True(s.staticVRState.Searching.activeSelf);
    }

    [Fact]
    public void LoadsGiveTheCentreOfPressureAndWeight()
    {
        var s = Start();
        Load("L", "0 0 0 0");
        Load("R", "0 80 0 0"); // all at the front right corner of the right plate
        // The weight sums every corner of both plates: 0 from the left, 80 from the right.
        Assert.True(DeviceScript.Frames(3, () => StaticVR.GetWeight() == 80));
        DeviceScript.Frames(0.6);
        // With the left plate empty and the whole load on one corner, the combined centre sits at
        // the extreme (1, 1).
        Near(new Vector2(1, 1), StaticVR.GetCoP());
        Near(new Vector2(0.25f, 0.2f), StaticVR.GetRealCoP()); // half the 0.5 x 0.4 m area
        Assert.Equal(Mathf.Sqrt(0.9949f * 0.9949f - 0.1025f), StaticVR.GetRealCoG(1.8f).y, 3);
        Assert.Equal((0f, 80f), (StaticVR_Manager.GetLeftWeight().Value, StaticVR_Manager.GetRightWeight().Value));
        Assert.Equal("Weight: 80.00 kg", s.staticVRFeedback.WeightText.text);
        // The right cursor's anchor follows that plate's own centre, here the corner (1, 1).
        Near(Vector2.one, s.staticVRFeedback.cursorRight.anchorMin);
        Assert.True(StaticVR.HasConsistentWeight());

        Load("L", "30 30 10 10");
        Load("R", "30 30 10 10");
        // Each plate now carries 30 + 30 + 10 + 10 = 80, so the total is 160.
        Assert.True(DeviceScript.Frames(2, () => StaticVR.GetWeight() == 160));
        DeviceScript.Frames(0.1);
        // The plates balance left to right, so x is 0; y is (120 − 40) / 160 = 0.5.
        Near(new Vector2(0, 0.5f), StaticVR.GetCoP()); // 120 of 160 at the front
    }

    [Fact]
    public void TareStoresTheRawSamplesAsBaselines()
    {
        var s = Start();
        // Untared, every corner reads its raw 300, so eight corners give 2400, outside the
        // -10..500 range that HasConsistentWeight accepts.
        Assert.True(DeviceScript.Frames(3, () => StaticVR.GetWeight() == 2400));
        Assert.False(StaticVR.HasConsistentWeight());
        s.staticVRFeedback.TareButton.Press();
        DeviceScript.Frames(0.1);
        Assert.Equal(0, StaticVR.GetWeight());
        // The right baseline keeps the untared 300 of each corner, written to the tare file as
        // JSON.
        Assert.Contains("\"rightBaseline\":{\"frontLeft\":300.0,\"frontRight\":300.0,\"rearLeft\":300.0,\"rearRight\":300.0}", File.ReadAllText("C:/Solvira/Settings/tare.config"));
        Assert.True(File.Exists(work + "/share/Solvira/SolviraGPv3/devices.settings"));
        // Only the last corner rises, by 50 over its 300 baseline, so after the tare the weight is
        // 50.
        Load("R", "300 300 300 350");
        Assert.True(DeviceScript.Frames(2, () => StaticVR.GetWeight() == 50));
    }

    [Fact]
    public void SensitivityScalesTheCentreOfPressure()
    {
        var s = Start();
        Load("L", "0 0 0 0");
        Load("R", "0 0 0 80");
        Assert.True(DeviceScript.Frames(3, () => StaticVR.GetWeight() == 80));
        DeviceScript.Frames(0.1);
        // All 80 on one rear corner of the right plate gives (1, -1).
        Near(new Vector2(1, -1), StaticVR.GetCoP());
        // A sensitivity of 50 halves both axes: (1, -1) becomes (0.5, -0.5), and the label shows
        // two decimals.
        s.staticVRSettings.Sensitivity.value = 50;
        DeviceScript.Frames(0.1);
        Near(new Vector2(0.5f, -0.5f), StaticVR.GetCoP());
        Assert.Equal("Sensitivity: 50.00%", s.staticVRSettings.SensitivityText.text);
    }

    [Fact]
    public void ALostPlateIsFoundAgainWhenItReturns()
    {
        var s = Start();
        Assert.True(DeviceScript.Frames(3, StaticVR.IsReady));
        // Killing the left emulator leaves its port silent, so the next read fails.
        Devices("kill", "plate_L");
        Assert.True(DeviceScript.Frames(6, () => StaticVR_Manager.GetState() == State.ConnectionLost)); // the read times out after 2 s
        // One more frame lets the state panel switch back to Searching.
        EngineHost.Frame(1 / 60f);
        Assert.True(s.staticVRState.Searching.activeSelf);
        // IsFound stays true while the lost plate is being searched for again.
        Assert.True(StaticVR.IsFound());
        DeviceScript.Frames(3); // the search on the silent port times out after 2 s and frees it
        Devices("revive", "plate_L");
        // LastIndexOf > 0 only accepts an occurrence past the log's first character, so a line at
        // the very start of the log does not count.
        SpinWait.SpinUntil(() => Log("L").LastIndexOf("plate L on") > 0, 3000);
        Assert.True(DeviceScript.Frames(3, StaticVR.IsReady));
    }

    [Fact]
    public void QuittingStopsTheFlowAndClosesBothPortsFirst()
    {
        var s = Start();
        Assert.True(DeviceScript.Frames(3, StaticVR.IsReady));
        Assert.True(DeviceScript.Frames(3, () => Log("L").Contains("P\nreceived 0x53 S") && Log("R").Contains("P\nreceived 0x53 S"))); // the plates' own threads start their flow
        var errors = new StringWriter();
        TextWriter console = Console.Error;
        // Console.Error is redirected so any error written during shutdown is caught, and it is
        // restored in finally even when an assertion throws.
        Console.SetError(errors);
        try
        {
            Application.Quit();
            // The first Quit is refused while the plates are still open.
            Assert.False(EngineHost.HasQuit);
            Assert.True(DeviceScript.Frames(3, () => { Application.Quit(); return EngineHost.HasQuit; }));
            Thread.Sleep(2500); // the plates' last read times out after 2 s
        }
        finally { Console.SetError(console); }
        // Shutdown must write nothing to the error stream.
        Assert.Equal("", errors.ToString());
        // After quitting, both platform objects are released.
        Assert.Null(s.plates.GetLeftPlatform());
        Assert.Null(s.plates.GetRightPlatform());
        Assert.EndsWith("received 0x54 T\n", Log("L"));
        Assert.EndsWith("received 0x54 T\n", Log("R"));
        using (var port = new System.IO.Ports.SerialPort("/dev/ttyUSB_COM3")) port.Open(); // released: it opens again
    }

    [Theory]
    [InlineData(18700, 40, 101)] // the counter wraps at 18761: 1.08 ms
    [InlineData(1000, 2251, 1251)] // one frame at 75 Hz: 13.3 ms
    public void FramesDecodeTheirTicksAndCornerLoads(int previous, int ticks, int elapsed)
    {
        var date = new DateTime(2024, 1, 1);
        var start = date;
        // A frame as the plate sends it, in the hex tokens KFORCEPlate.ReadDataFlow collects.
        var frame = $"FF FF FE {ticks >> 8:X2} {ticks & 0xFF:X2} 2D C6 C0 00 00 01 00 27 10 0F 42 40".Split(' ').ToList();
        // The constructor moves previous and date on by ref; previous 18700 and ticks 40 give
        // 18761 − 18700 + 40 = 101 elapsed, and 1000 and 2251 give 1251.
        var t = new TickInformation(frame, ref previous, ref date);
        Assert.Equal((300f, 0.0001f, 1f, 100f), (t.rearLeft, t.rearRight, t.frontRight, t.frontLeft));
        // After decoding, previous holds this frame's ticks, ready for the next frame.
        Assert.Equal((ticks, ticks), (t.ticks, previous));
        // The date moves on by the ticks' time from the previous frame's, to the millisecond (AddMilliseconds rounds).
        Assert.Equal(Math.Round(elapsed * TickInformation.TickToMillisecond), (t.GetDate() - start).TotalMilliseconds);
    }

    [Theory]
    [InlineData(PlatformWeightFlag.Total, 60)]
    [InlineData(PlatformWeightFlag.Front, 30)]
    [InlineData(PlatformWeightFlag.Right, 20)]
    [InlineData(PlatformWeightFlag.RearLeft, 30)]
    public void TheBaselineIsSubtractedCornerByCorner(PlatformWeightFlag flag, float weight)
    {
        // Against a 300 baseline the corners give 10, 20, 30 and 0, which sum to 60; each flag
        // picks its corners from these differences.
        var sample = new TickInformation(310, 320, 330, 300);
        Assert.Equal(weight, (sample - new TickInformation(300, 300, 300, 300)).GetWeight(flag), 3);
    }

    [Theory]
    [InlineData(0, 0, 60, 0, 0, 20, 0, -0.3f, 0)] // the left plate spans -1..-0.2, the right 0.2..1
    [InlineData(0, 1, 40, 0, -1, 40, 0.1f, 0, 0)] // right plate 0.1 m ahead: left front and right rear balance
    [InlineData(0, 0, 0, 0, 0, 0, 0, 0, 0)] // no weight: the centre
    public void PlateCentresCombineByWeightOverTheirPlaces(float lx, float ly, float lw, float rx, float ry, float rw, float spaceY, float x, float y)
    {
        var settings = new ForcePlateDevice_Base.PlatformSetting { platformSize = new Vector2(0.2f, 0.4f), platformSpace = new Vector2(0.3f, spaceY) };
        // In the first row the plate centres are -0.6 and 0.6, so (60 × -0.6 + 20 × 0.6) / 80 =
        // -0.3; both methods must agree, including the zero-weight case.
        Near(new Vector2(x, y), settings.ComputeCoP(new Vector2(lx, ly), lw, new Vector2(rx, ry), rw));
        Near(new Vector2(x, y), settings.GetCoP(new Vector2(lx, ly), lw, new Vector2(rx, ry), rw));
    }

    [Fact]
    public void SamplesBlendByTheirDatesToTheMillisecond()
    {
        var date = new DateTime(2026, 12, 14, 9, 30, 0);
        var first = new TickInformation(date, 0, 100, 0, 0, 0);
        var second = new TickInformation(date.AddMilliseconds(4), 0, 200, 0, 0, 0);
        // 2 ms is halfway between 0 and 4 ms, so frontLeft goes halfway from 100 to 200, giving
        // 150.
        Assert.Equal(150, TickInformation.DateLerp(first, second, date.AddMilliseconds(2)).frontLeft, 3);
    }

    [Fact]
    public void SamplesAreReadWhileThePlateThreadAddsAndDropsThem()
    {
        var samples = new KFORCEPlate.SimpleSmoothing();
        var old = new TickInformation(DateTime.Now.AddSeconds(-30), 0, 1, 1, 1, 1); // dropped as soon as it is added
        var clock = Stopwatch.StartNew();
        // The adding thread stops after 500 ms by the stopwatch.
        var plate = new Thread(() => { while (clock.ElapsedMilliseconds < 500) samples.AddTickInformation(old); });
        // The test passes if nothing throws while the main thread keeps reading until the adding
        // thread ends.
        plate.Start();
        while (plate.IsAlive) samples.GetRawTickInformation();
    }

    // A device that reads a set weight, in place of the plates.
    class Scale : ForcePlateDevice_Base { public float weight; public override float GetWeight() => weight; }

    [Theory]
    [InlineData(-10.5f, false)]
    [InlineData(-10f, true)] // a little below zero after a tare is tolerated
    [InlineData(500f, true)]
    [InlineData(500.5f, false)]
    public void WeightIsConsistentFromMinus10To500(float weight, bool consistent)
    {
        Fresh();
        var g = new GameObject("StaticVR_Manager");
        // While the object is inactive, Unity delays the new components' Awake and OnEnable, so
        // the manager starts with its device list already filled.
        g.SetActive(false);
        var scale = g.AddComponent<Scale>();
        // The same Scale fills all three entries, so every device reports this one weight.
        g.AddComponent<StaticVR_Manager>().forcePlateDevices.AddRange(new ForcePlateDevice_Base[] { scale, scale, scale });
        g.SetActive(true);
        // The weight is set after activation, and HasConsistentWeight reads it on demand.
        scale.weight = weight;
        Assert.Equal(consistent, StaticVR.HasConsistentWeight());
    }
}
