/*
 * Drives the surge device end to end against a controller emulator and checks which commands reach
 * it by reading the emulator's log file. The nested fixture starts the emulator before the first
 * test in the class and stops it after the last. Each test keeps its own offset into the shared
 * log, so Received shows only that test's traffic. Start resets the engine host, builds the scene
 * and waits for the device to be ready. Dispose forces the link closed and waits until the device
 * is no longer ready, so the next test starts from a closed link.
 */
using System;
using System.IO;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.MotionVRPlus;
using UnityEngine;
using Xunit;

// The surge jobs through the example's scene, the manager, the device, its states and the SCN6
// controller emulator on the virtual port COM9.
public class SurgeTests : IClassFixture<SurgeTests.Controller>, IDisposable
{
    /// <summary>
    /// xUnit creates this fixture once for the class and disposes it after the last test, so every
    /// test talks to the same running emulator.
    /// </summary>
    public class Controller : IDisposable
    {
        public Controller() => DeviceScript.Run("start scn6");
        public void Dispose() => DeviceScript.Run("stop scn6");
    }

    Scene scene;
    /// <summary>
    /// xUnit builds a new SurgeTests instance for each test, so this is read at the start of each
    /// test; the log only grows, and this offset marks where the current test's lines begin.
    /// </summary>
    readonly int logStart = Log().Length;

    static string Log() => File.ReadAllText(Path.Combine(DeviceScript.Dir, "scn6.log"));
    // What the emulator reported since the test began.
    string Received() => Log().Substring(logStart);

    /// <summary>
    /// Runs frames until done returns true or the time runs out, and returns whether it succeeded;
    /// Until(() =&gt; false, t) is used as a plain wait of t seconds.
    /// </summary>
    static bool Until(Func<bool> done, double seconds = 3) => DeviceScript.Frames(seconds, done);

    // The scene with only the surge device activated, as DevicesActivation's flags allow.
    void Start()
    {
        EngineHost.Reset();
        scene = Scene.Build(new string[0]);
        scene.devicesActivation.activateStaticVROnStart = scene.devicesActivation.activateMotionVROnStart = false;
        // Allows five seconds rather than the default three for the device to become ready, and
        // fails the test if it does not.
        Assert.True(Until(MotionVRPlus.IsReady, 5));
    }

    public void Dispose()
    {
        // Tests that never call Start, such as the conversion and refused-reply tests, leave scene
        // null and need no teardown.
        if (scene == null) return;
        scene.surge.ForcedClosure();
        // The result of this wait is ignored, so a link that stays open does not fail the test
        // here.
        Until(() => !scene.surge.IsSCN6Ready());
    }

    [Fact]
    public void ActivationOpensCom9SendsInitialSpeedSurgeAndFinalSpeedAndRuns()
    {
        Start();
        // The pattern requires INIT, SPEED 750, MOVE 0 and then SPEED 7500, each on a later log
        // line than the one before it, with other text allowed around them.
        Assert.Matches("received INIT .*\n.*received SPEED 750 .*\n.*received MOVE 0 .*\n.*received SPEED 7500 ", Received());
        Assert.True(Until(() => scene.motionVRPlusState.Connected.activeSelf));
    }

    [Fact]
    public void RealSurgeAndSpeedReachTheActuatorAsLogicalValuesAndReadBack()
    {
        Start();
        // Real surge 0.035 and real speed 0.1 both map to ratio 0.5, which the controller receives
        // as MOVE -3500 and SPEED 3750. GetData must then read back (0.5, 0.5), and GetRealData
        // must read back the real values to four decimals.
        MotionVRPlus.SendRealSurgePositionAndSpeed(0.035f, 0.1f);
        Assert.True(Until(() => Received().Contains("received MOVE -3500 ")));
        Assert.Contains("received SPEED 3750 ", Received());
        Assert.True(Until(() => MotionVRPlus.GetData() == new SurgeData(0.5f, 0.5f)));
        Assert.Equal(0.035f, MotionVRPlus.GetRealData().Surge, 4);
        Assert.Equal(0.1f, MotionVRPlus.GetRealData().Speed, 4);
    }

    [Fact]
    public void StopMovingSendsStopAndHoldsUntilTheNextSurgeRequest()
    {
        Start();
        MotionVRPlus.SendSurge(0.1f);
        Assert.True(Until(() => Received().Contains("received MOVE -700 ")));
        MotionVRPlus.StopMoving();
        Assert.True(Until(() => Received().Contains("received STOP ")));
        // After STOP, a speed request on its own sends nothing: SPEED 3750 (ratio 0.5) must be
        // absent after half a second. It is sent only together with the next surge, 0.2, which
        // arrives as MOVE -1400.
        MotionVRPlus.SendSpeed(0.5f);
        Until(() => false, 0.5);
        Assert.DoesNotContain("SPEED 3750", Received());
        MotionVRPlus.SendSurge(0.2f);
        Assert.True(Until(() => Received().Contains("received MOVE -1400 ")));
        Assert.Contains("received SPEED 3750 ", Received());
    }

    [Fact]
    public void ManualControlMovesTheSurgeWithKeypadDivide()
    {
        Start();
        scene.motionVRSettings.ManualControlToggle.Press();
        EngineHost.HoldKey(KeyCode.KeypadDivide);
        // -7000 is the largest delta in the ratio table below; after the key is released, the last
        // MOVE 0 must come later in the log than the first MOVE -7000.
        Assert.True(Until(() => Received().Contains("received MOVE -7000 ")));
        EngineHost.ReleaseKey(KeyCode.KeypadDivide);
        Assert.True(Until(() => Received().LastIndexOf("received MOVE 0 ") > Received().IndexOf("received MOVE -7000 ")));
    }

    [Fact]
    public void LostControllerTakesTheDeviceToLostAndBackToRunning()
    {
        Start();
        // With the emulator killed, a surge request must take the manager to ConnectionLost and
        // show the Searching indicator. After the emulator is revived, the device must become
        // ready again, and surge 0.2 must still arrive as MOVE -1400.
        DeviceScript.Run("kill scn6");
        MotionVRPlus.SendSurge(0.2f);
        Assert.True(Until(() => MotionVRPlus_Manager.GetState() == State.ConnectionLost));
        Assert.True(Until(() => scene.motionVRPlusState.Searching.activeSelf));
        DeviceScript.Run("revive scn6");
        Assert.True(Until(MotionVRPlus.IsReady, 5));
        Assert.True(Until(() => Received().Contains("received MOVE -1400 ")));
    }

    [Fact]
    public void ReopeningTheLinkClosesTheOldOneFirstAndKeepsTheNew()
    {
        Start();
        // Opening port 9 while the link is already open must log CLOSE 1 for the old link before
        // the new INIT; the new link must then carry 0.3 as MOVE -2100.
        Assert.StartsWith("OK INIT", scene.surge.OpenSCN6(9).Result);
        Assert.Matches("received CLOSE 1 .*\n.*received INIT ", Received());
        MotionVRPlus.SendSurge(0.3f);
        Assert.True(Until(() => Received().Contains("received MOVE -2100 ")));
    }

    [Fact]
    public void QuitClosesTheLinkBeforeTheProgramEnds()
    {
        Start();
        // The first Quit is held back: the host has not quit yet, and the link must send CLOSE 0
        // and the device must stop being found. Only a second Quit ends the program.
        Application.Quit();
        Assert.False(EngineHost.HasQuit);
        Assert.True(Until(() => Received().Contains("received CLOSE 0 ") && !MotionVRPlus.IsFound()));
        Application.Quit();
        Assert.True(EngineHost.HasQuit);
    }

    [Theory]
    [InlineData(false, 0.035f, 0.5f)]
    [InlineData(false, 0.1f, 1f)]
    [InlineData(true, 0.1f, 0.5f)]
    [InlineData(true, -0.1f, 0f)]
    public void RealUnitsConvertToRatiosAndBackWithinTheDeviceRange(bool speed, float real, float ratio)
    {
        EngineHost.Reset();
        // The device is built on a bare GameObject, with no scene and no link, so only its unit
        // conversions are exercised.
        var d = new GameObject("Surge").AddComponent<DynamicSurgeDevice_MotionVRPlus>();
        float max = speed ? d.MaxSpeedValue : d.MaxSurgeAmplitude;
        Assert.Equal(ratio, speed ? d.ConvertFromRealSpeed(real) : d.ConvertFromRealPosition(real), 4);
        // Converting a ratio back gives the real value clamped to 0..max. For example, real speed
        // -0.1 gives ratio 0, and ratio 0 converts back to Clamp(-0.1, 0, max) = 0.
        Assert.Equal(Mathf.Clamp(real, 0, max), speed ? d.ConvertToRealSpeed(ratio) : d.ConvertToRealPosition(ratio), 4);
    }

    [Theory]
    [InlineData(0.5f, "-3500", "3750")]
    [InlineData(0f, "0", "100")]
    [InlineData(1.5f, "-7000", "7500")]
    public void RatiosBecomeActuatorCountsWithinTheControllerRange(float ratio, string delta, string speed)
    {
        // These strings are the arguments sent with MOVE and SPEED. Ratio 0.5 gives -3500 and
        // 3750, ratio 0 gives 0 and 100, and ratio 1.5 is held to -7000 and 7500.
        Assert.Equal(delta, DynamicSurgeDevice_MotionVRPlus.ActuatorDelta(ratio));
        Assert.Equal(speed, DynamicSurgeDevice_MotionVRPlus.ActuatorSpeed(ratio));
    }

    [Fact]
    public void RefusedReplyIsAFailure()
    {
        // Uses the socket link directly, without a scene. Writing refuse to the control file makes
        // the emulator reject commands, and the file is deleted in finally so later tests get
        // normal replies.
        var link = new SCN6_SocketCommunication();
        Assert.StartsWith("OK INIT", link.Initialize(9).Result);
        File.WriteAllText(Path.Combine(DeviceScript.Dir, "scn6.ctl"), "refuse");
        try
        {
            // A refused MOVE must return false, set FailureHappened and leave the link out of the
            // Running state.
            Assert.False(link.SendData(SCN6_SocketCommunication.MessageType.MoveSCN6, "-100").Result);
            Assert.True(link.FailureHappened);
            Assert.NotEqual(State.Running, link.State);
        }
        finally { File.Delete(Path.Combine(DeviceScript.Dir, "scn6.ctl")); }
    }
}
