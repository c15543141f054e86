/*
 * Tests the dynamic platform through the example's scene, each time pointing XDG_DATA_HOME at a
 * hand-written devices.settings that names the platform and the ceiling. Each test builds the
 * scene with only the platform active, and may run the motionvr controller emulator or the
 * ForceSeatPM process through Devices for the span of a using block. Frames are stepped through
 * EngineHost and DeviceScript. Results come from the emulator's log, ForceSeatMI.LastPosition, the
 * modifiers MotionVR reports and the settings panels. The theories at the end check stroke
 * geometry, side factors, ceiling limits, preset ramps and quit refusal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LorreNix.GPv3Integration.Settings;
using MotionSystems;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.MotionVR;
using UnityEngine;
using Xunit;

public class PlatformTests : IDisposable
{
    // Other tests find the settings folder and settings as they were.
    readonly string settingsHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    public void Dispose() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", settingsHome); DeviceSettings.Singleton = null; }

    static readonly string devicesDir = DeviceScript.Dir;

    // A device stand-in (motionvr: the controller emulator on COM8; forceseat: the ForceSeatPM process) for the test's span.
    sealed class Devices : IDisposable
    {
        readonly string device;
        public Devices(string device)
        {
            this.device = device;
            Script("start");
            // Only the motionvr device has a log to wait on; the wait is capped at 3000 ms and
            // goes on even on timeout.
            if (device == "motionvr") SpinWait.SpinUntil(() => Log().Contains("listening"), 3000);
        }
        void Script(string verb) => DeviceScript.Run(verb + " " + device);
        /// <summary>
        /// Stopping at the end of the using block keeps one test's device from running into the
        /// next.
        /// </summary>
        public void Dispose() => Script("stop");
    }

    static string Log() => File.ReadAllText(devicesDir + "/motionvr.log");
    /// <summary>
    /// First lets 0.1 s of frames run so the latest command reaches the log, then returns the four
    /// numbers of the last cylinders line; Last throws when there is none.
    /// </summary>
    static string LastCylinders() { DeviceScript.Frames(0.1); return Regex.Matches(Log(), @"cylinders (\d+ \d+ \d+ \d+)").Cast<Match>().Last().Groups[1].Value; }

    // devices.settings written by hand in a fresh settings folder: the platform and the room's ceiling.
    static void Settings(string platform = "motionvr", float ceiling = -1)
    {
        // The folder is fixed rather than per process, and its settings file is overwritten each
        // time rather than deleted.
        string home = Path.Combine(Path.GetTempPath(), "platformtests");
        Directory.CreateDirectory(home + "/Solvira/SolviraGPv3");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        const string baseline = "{\"frontLeft\": 0, \"frontRight\": 0, \"rearLeft\": 0, \"rearRight\": 0}";
        // Both baselines are zero, and the ceiling goes in unquoted; InvariantCulture keeps a
        // point as decimal separator, so 2.2 stays valid JSON under any locale.
        File.WriteAllText(home + "/Solvira/SolviraGPv3/devices.settings", $"{{\"devices\": {{\"steeringWheel\": \"thrustmaster_t150\", \"forcePlate\": \"kforce_plates\", \"dynamicPlatform\": \"{platform}\"}}, " +
            $"\"KFORCE\": {{\"leftBaseline\": {baseline}, \"rightBaseline\": {baseline}}}, \"room\": {{\"ceilingHeight\": {ceiling.ToString(System.Globalization.CultureInfo.InvariantCulture)}}}, \"research\": {{\"researchImpulsionDevice\": \"\"}}}}");
        DeviceSettings.Singleton = null;
    }

    // The example's scene with only the platform activated.
    static Scene Start(string platform = "motionvr", float ceiling = -1, string usage = "Needed")
    {
        EngineHost.Reset();
        Settings(platform, ceiling);
        var s = Scene.Build(new[] { "--usage", usage });
        // StaticVR and MotionVRPlus stay off, so only the platform is detected on start.
        s.devicesActivation.activateStaticVROnStart = s.devicesActivation.activateMotionVRPlusOnStart = false;
        return s;
    }

    [Fact]
    public void DetectionSearchesThenInitialisesSlowlyAndRunsAtFullSpeed()
    {
        var s = Start();
        // After 0.2 s with no controller running, the platform is still searching.
        DeviceScript.Frames(0.2);
        Assert.True(s.motionVRState.Searching.activeSelf);
        // The emulator starts only now, so the switch from searching to initialisation is
        // observed.
        using (new Devices("motionvr"))
        {
            Assert.True(DeviceScript.Frames(2, () => s.motionVRState.Initialization.activeSelf));
            Assert.True(DeviceScript.Frames(6, () => s.motionVRState.Connected.activeSelf));
            Assert.True(MotionVR.IsReady());
            // The log must show the slow speed, then a cylinders line, then full speed, on
            // consecutive lines in that order.
            Assert.True(DeviceScript.Frames(2, () => Regex.IsMatch(Log(), @"speed 1311 = 0\.0200\n#\d+ cylinders 40959 40959 40959 40959 .*\n#\d+ speed 65535")));
            Assert.DoesNotContain("bad", Log());
        }
    }

    [Fact]
    public void DrivingSendsTheFactoredGeometryUnderTheCeiling()
    {
        using (new Devices("motionvr"))
        {
            // A 2.2 m ceiling gives a maximal heave factor of 1/3, as the HeaveIsLimited row
            // shows.
            Start(ceiling: 2.2f);
            Assert.True(DeviceScript.Frames(7, MotionVR.IsReady));
            MotionVR.SendModifiers(new LogicalModifiers(1, 0, 0));
            // Pitch 1 through the default front factor comes out as 0.25.
            Assert.Equal(0.25f, MotionVR.GetModifiers().Pitch);
            Assert.Equal("34900 34900 47019 47019", LastCylinders()); // pitch forward lowers the front pair
            // With FactorTop at 1, the heave of 1 is limited only by the ceiling: 1 × 1 × 1/3.
            MotionVR_Manager.FactorTop = 1;
            MotionVR.SendModifiers(new LogicalModifiers(0, 0, 1));
            Assert.Equal(1 / 3f, MotionVR.GetModifiers().Heave, 3);
            Assert.Equal("49151 49151 49151 49151", LastCylinders()); // 0.15 m, not the full 0.2 m
            // The raw path skips the factors, so the pitch stays 1.
            MotionVR.SendRawModifiers(new LogicalModifiers(1, 0, 0));
            Assert.Equal(1, MotionVR.GetModifiers().Pitch);
            Assert.Equal("16384 16384 64511 64511", LastCylinders()); // 0.05 m and 0.2 m, clamped to 0xFBFF
            Assert.DoesNotContain("bad", Log());
        }
    }

    [Fact]
    public void FactorsFollowTheSlidersAndPresetsRampWithTheControlsLocked()
    {
        var s = Start();
        // Turned off as well, so only the settings panel and the static factors are exercised.
        s.devicesActivation.activateMotionVROnStart = false;
        EngineHost.Frame(0.1f);
        s.motionVRSettings.FrontSlider.value = 0.8f;
        EngineHost.Frame(0.1f);
        Assert.Equal(0.8f, MotionVR_Manager.FactorFront);
        Assert.Equal("Front 80%", s.motionVRSettings.FrontText.text);
        Assert.Equal(0.9f, s.motionVRSettings.AllFactorsFeedback.Points.Max(p => p.y), 2); // the outline reaches the front factor
        Assert.Equal(0.375f, s.motionVRSettings.AllFactorsFeedback.Points.Min(p => p.y), 2); // and the rear one

        var amplitude = s.motionVRGlobalAmplitude;
        // Setting the global amplitude to 0.5 also brings the front label to 50%.
        amplitude.Amplitude.value = 0.5f;
        EngineHost.Frame(0.1f);
        Assert.Equal("Front 50%", s.motionVRSettings.FrontText.text);
        Assert.Equal("Global: 50%", amplitude.AmplitudeText.text);
        amplitude.Presets[4].Press(); // 100 %: 1.5 s
        // After 0.7 s of a ramp from 0.5 at three seconds per unit, FactorLeft is about 0.5 + 0.7
        // / 3 ≈ 0.73, inside 0.7..0.8.
        for (int i = 0; i < 7; i++) EngineHost.Frame(0.1f);
        Assert.InRange(MotionVR_Manager.FactorLeft, 0.7f, 0.8f);
        // While the ramp runs, the amplitude slider and every preset are locked.
        Assert.False(amplitude.Amplitude.interactable);
        Assert.All(amplitude.Presets, p => Assert.False(p.interactable));
        // Ten more frames reach 1.7 s, past the 1.5 s ramp, so the factor lands on 1 and the
        // slider unlocks.
        for (int i = 0; i < 10; i++) EngineHost.Frame(0.1f);
        Assert.Equal(1, MotionVR_Manager.FactorLeft);
        Assert.Equal("Global: 100%", amplitude.AmplitudeText.text);
        Assert.True(amplitude.Amplitude.interactable);
    }

    [Fact]
    public void ManualControlDrivesThePlatformFromKeysAndStick()
    {
        using (new Devices("forceseat"))
        {
            var s = Start("motionsystem");
            Assert.True(DeviceScript.Frames(2, MotionVR.IsReady));
            // Manual control is switched on before any input is held.
            s.motionVRSettings.ManualControlToggle.Press();
            EngineHost.HoldKey(KeyCode.UpArrow);
            EngineHost.HoldKey(KeyCode.KeypadMinus);
            EngineHost.SetAxis("Horizontal", -0.5f);
            EngineHost.Frame(0.1f);
            MotionVR.SendModifiers(new LogicalModifiers(0, 0, 1)); // ignored: the inputs own the platform
            var sent = MotionVR.GetModifiers();
            // Each value is a quarter of its input, as with the default factors: a full key gives
            // ±0.25, and the -0.5 stick gives -0.125.
            Assert.Equal((0.25f, -0.125f, -0.25f), (sent.Pitch, sent.Roll, sent.Heave));
            // The ForceSeat heave is -0.25 × 32767 ≈ -8192.
            Assert.Equal(-8192, ForceSeatMI.LastPosition.Value.heave);
            // Toggling off hands the platform back, so a heave of 1 is sent again as 0.25.
            s.motionVRSettings.ManualControlToggle.Press();
            MotionVR.SendModifiers(new LogicalModifiers(0, 0, 1));
            Assert.Equal(0.25f, MotionVR.GetModifiers().Heave);
        }
    }

    [Fact]
    public void FlexibleModeTiltsThePlatformTowardsTheSmoothedCentreOfPressure()
    {
        using (new Devices("plates"))
        using (new Devices("forceseat"))
        {
            var s = Start("motionsystem");
            // StaticVR is turned back on here, since Start switched it off.
            s.devicesActivation.activateStaticVROnStart = true;
            Assert.True(DeviceScript.Frames(10, () => StaticVR.IsReady() && MotionVR.IsReady()));
            File.WriteAllText(devicesDir + "/plate_L.ctl", "load 600 600 600 600"); // the left foot bears more
            File.WriteAllText(devicesDir + "/plate_R.ctl", "load 300 300 300 300");
            s.motionVRSettings.FlexibleModeToggle.Press();
            // Twice the load on the left plate pulls the smoothed centre's x below -0.1.
            Assert.True(DeviceScript.Frames(5, () => StaticVR_Manager.GetFlexibleModeCoP().x < -0.1f));
            DeviceScript.Frames(1); // a steady load, past the 0.25 s smoothing
            var cop = StaticVR_Manager.GetFlexibleModeCoP();
            Assert.True(cop.x < -0.1f);
            Assert.Equal(0.25f * cop.x, MotionVR.GetModifiers().Roll, 3); // y drives pitch, x roll, at the 25 % factors
            Assert.Equal(0.25f * cop.y, MotionVR.GetModifiers().Pitch, 3);

            s.motionVRSettings.FlexibleModeSmoothnessSlider.value = 1; // 1.5 s
            Assert.Equal(1.5f, StaticVR_Manager.GetFlexibleModeSmoothness());
            File.WriteAllText(devicesDir + "/plate_L.ctl", "load 450 450 350 350"); // both feet lean forward
            File.WriteAllText(devicesDir + "/plate_R.ctl", "load 450 450 350 350");
            // The lean shifts the centre forward, which shows as a positive pitch.
            Assert.True(DeviceScript.Frames(5, () => MotionVR.GetModifiers().Pitch > 0));
            float halfway = MotionVR.GetModifiers().Pitch;
            // Pitch is sampled while still rising and must climb at least 0.01 further, so the 1.5
            // s smoothing spreads the change over frames.
            Assert.True(DeviceScript.Frames(2, () => MotionVR.GetModifiers().Pitch > halfway + 0.01f));
            DeviceScript.Frames(3, () => { Application.Quit(); return EngineHost.HasQuit; }); // the plates' threads end with the program
        }
    }

    [Fact]
    public void AnObjectTiltedAndRaisedFromItsOriginSendsItsModifiersAndSurge()
    {
        using (new Devices("forceseat"))
        {
            Start("motionsystem");
            Assert.True(DeviceScript.Frames(2, MotionVR.IsReady));
            var rig = new GameObject("Rig").transform;
            rig.position = new Vector3(0, 1, 2); // the origin made for the follower stands at its parent's
            var follower = new GameObject("Follower").AddComponent<TransformToMotionMovements>();
            follower.transform.SetParent(rig, false);
            follower.followSurge = true;
            follower.transform.localPosition = new Vector3(0, 0.0375f, 0.035f); // half the heave and surge amplitudes
            follower.transform.rotation = Quaternion.Euler(6, 0, -3);    // half the pitch, a quarter of the roll
            EngineHost.Frame(0.1f);
            EngineHost.Frame(0.1f);
            var sent = MotionVR.GetModifiers();
            Assert.Equal(0.125f, sent.Pitch, 3);
            Assert.Equal(0.0625f, sent.Roll, 3);
            Assert.Equal(0.125f, sent.Heave, 3);
            // Half the surge amplitude gives 0.5 in the data MotionVRPlus sends.
            Assert.Equal(0.5f, MotionVRPlus_Manager.GetDataToSend().Surge, 3);
        }
    }

    [Fact]
    public void WithoutAnOptionalPlatformTheFlexibleModeDrivesNothing()
    {
        Start("none", usage: "Optionnal");
        // Flexible mode is forced on directly, with no platform to drive.
        MotionVR_Manager.FlexibleModeEnabled = true;
        var errors = new StringWriter();
        TextWriter console = Console.Error;
        Console.SetError(errors);
        // The frame's error output is captured and restored in finally; the test fails on any text
        // containing Exception.
        try { EngineHost.Frame(0.1f); }
        finally { Console.SetError(console); }
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    [Fact]
    public void QuittingWhileFoundHomesThePlatformFirst()
    {
        using (new Devices("motionvr"))
        {
            Start();
            // Quit is attempted while initialisation is still running.
            Assert.True(DeviceScript.Frames(2, () => MotionVR_Manager.IsInitializationInProgress()));
            Application.Quit();
            // The first Quit is refused while the platform is found.
            Assert.False(EngineHost.HasQuit);
            // The platform is homed and released before it stops being found.
            Assert.True(DeviceScript.Frames(9, () => !MotionVR.IsFound()));
            // After the slow speed and a cylinders line, the last line sends all four cylinders to
            // 512.
            Assert.True(DeviceScript.Frames(2, () => Regex.IsMatch(Log(), @"speed 1311 = 0\.0200\n#\d+ cylinders 40958 40958 40958 40958 .*\n#\d+ cylinders 512 512 512 512")));
            // Once the platform is released, a second Quit goes through.
            Application.Quit();
            Assert.True(EngineHost.HasQuit);
        }
    }

    [Fact]
    public void MotionSystemRunsWithForceSeatPMAndGetsLogicalPositions()
    {
        Start("motionsystem");
        // After 0.3 s without ForceSeatPM, the platform is not ready.
        DeviceScript.Frames(0.3);
        Assert.False(MotionVR.IsReady());
        using (new Devices("forceseat"))
        {
            Assert.True(DeviceScript.Frames(2, MotionVR.IsReady));
            MotionVR.SendModifiers(new LogicalModifiers(1, -1, 0.5f));
            var p = ForceSeatMI.LastPosition.Value;
            // With a factor of 0.25, 1 gives 0.25 × 32767 = 8191.75, which the expected 8192
            // rounds, and 0.5 gives 4096.
            Assert.Equal((8192, -8192, 4096), (p.pitch, p.roll, p.heave));
            MotionVR.SendRawModifiers(new LogicalModifiers(-1, 1, 0));
            p = ForceSeatMI.LastPosition.Value;
            // The raw path uses the full ±32767 scale.
            Assert.Equal((-32767, 32767, 0), (p.pitch, p.roll, p.heave));
        }
    }

    [Fact]
    public void FrameCrcIsXmodem()
    {
        // The expected checksum is four uppercase hex digits computed over the space-separated hex
        // bytes.
        Assert.Equal("0B96", DynamicPlatformDevice_MotionVR.Get_CRC_16_CCITT_XMODEM("AA 01 04 05 1F 00 00 00 00 00")); // the slow speed frame
    }

    [Theory]
    [InlineData(1, 0, 0, -1, -1, 0.05)]     // full pitch: a half stroke of 0.075 m
    [InlineData(0.5, 0, 0, -1, -1, 0.0879)] // half the angle, through the tangent
    [InlineData(0, -0.25, 0, -1, -1, 0.1435)]
    [InlineData(0, 0, 1, 1, 1, 0.2)]
    [InlineData(1, 0, 1, 1, 1, 0.2)]        // 0.275 m clamped
    [InlineData(-1, -1, -1, 1, 1, 0.05)]    // -0.1 m clamped
    public void CylinderStrokeFollowsTheGeometryWithinItsTravel(float pitch, float roll, float heave, float signPitch, float signRoll, float metres)
    {
        var s = Start();
        // The clamped rows show the stroke held within 0.05..0.2 m.
        Assert.Equal(metres, s.platform.GetCylinderSize(new LogicalModifiers(pitch, roll, heave), signPitch, signRoll), 4);
    }

    [Theory]
    [InlineData(0.5f, 0, 0, 0.2f, 0, 0)]   // front
    [InlineData(-0.5f, 0, 0, -0.1f, 0, 0)] // rear
    [InlineData(0, 0.5f, 0, 0, 0.4f, 0)]   // right
    [InlineData(0, -0.5f, 0, 0, -0.3f, 0)] // left
    [InlineData(0, 0, 1, 0, 0, 1)]         // top
    [InlineData(0, 0, -1, 0, 0, -0.5f)]    // bottom
    public void EachSideHasItsFactor(float pitch, float roll, float heave, float p, float r, float h)
    {
        var s = Start();
        s.platform.FactorFront = 0.4f; s.platform.FactorRear = 0.2f; s.platform.FactorRight = 0.8f;
        s.platform.FactorLeft = 0.6f; s.platform.FactorTop = 1; s.platform.FactorBottom = 0.5f;
        // The sign picks each side's factor: 0.5 × 0.4 = 0.2 front, -0.5 × 0.2 = -0.1 rear, 0.5 ×
        // 0.8 = 0.4 right, -0.5 × 0.6 = -0.3 left, -1 × 0.5 = -0.5 bottom.
        var m = s.platform.ApplyFactors(new LogicalModifiers(pitch, roll, heave));
        Assert.Equal((p, r, h), (m.Pitch, m.Roll, m.Heave));
    }

    [Theory]
    [InlineData("motionvr", -1, 1)]      // no ceiling set
    [InlineData("motionvr", 3, 1)]
    [InlineData("motionvr", 2.2f, 0.3333f)]
    [InlineData("motionvr", 2, 0)]
    [InlineData("motionsystem", 2, 1)]
    public void HeaveIsLimitedUnderALowCeiling(string platform, float ceiling, float factor)
    {
        Start(platform, ceiling);
        // A 3 m ceiling leaves the full factor, 2.2 m allows a third and 2 m none, while
        // motionsystem is not limited.
        Assert.Equal(factor, MotionVR_Manager.GetMaximalHeaveFactor(), 3);
    }

    [Theory]
    [InlineData(0.25f, 1, 2.25f)]
    [InlineData(0.25f, 0, 0.75f)]
    [InlineData(0.5f, 0.5f, 0)]
    public void PresetRampsThreeSecondsPerUnit(float from, float to, float seconds)
    {
        Start();
        EngineHost.Frame(0.05f);
        MotionVR_Manager.FactorGlobal = from;
        // At three seconds per unit, a ramp from 0.25 to 1 takes 0.75 × 3 = 2.25 s, to 0 takes
        // 0.75 s, and to 0.5 from 0.5 takes none.
        MotionVR_Manager.SetFactorPreset(to);
        // Frames stop about 0.1 s short of the ramp's end, so the coroutine should still be
        // running; with 0 seconds no frame runs and the check is skipped.
        for (float t = 0.05f; t < seconds - 0.1f; t += 0.05f) EngineHost.Frame(0.05f);
        Assert.True(seconds == 0 || MotionVR_Manager.IsPresetCoroutineRunning());
        // Five more frames of 0.05 s give the ramp 0.25 s to finish and set every factor to the
        // target.
        for (int i = 0; i < 5; i++) EngineHost.Frame(0.05f);
        Assert.False(MotionVR_Manager.IsPresetCoroutineRunning());
        Assert.Equal(to, MotionVR_Manager.FactorRear);
        Assert.Equal(to, MotionVR_Manager.FactorGlobal);
    }

    [Theory]
    [InlineData("motionsystem", true)] // found: refused until the closure has run
    [InlineData("motionvr", false)]    // no controller on COM8: nothing to home
    public void QuitIsRefusedOnlyWhileThePlatformIsFound(string platform, bool found)
    {
        using (new Devices("forceseat"))
        {
            Start(platform);
            DeviceScript.Frames(0.3);
            // motionsystem finds the running ForceSeatPM, while motionvr has no controller and is
            // never found.
            Assert.True(DeviceScript.Frames(3, () => MotionVR.IsFound() == found));
            Application.Quit();
            // The first Quit goes through only when nothing was found.
            Assert.Equal(!found, EngineHost.HasQuit);
            DeviceScript.Frames(0.1);
            // After 0.1 s of frames, a second Quit always goes through.
            Application.Quit();
            Assert.True(EngineHost.HasQuit);
        }
    }
}
