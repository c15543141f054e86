using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// All tests share the static engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineLoopTests
{
    class Probe : MonoBehaviour
    {
        public readonly List<string> calls = new List<string>();
        public static bool cancelQuit;
        void Awake() => calls.Add("Awake");
        void OnEnable() => calls.Add("OnEnable");
        void Start() { calls.Add("Start"); StartCoroutine(Routine()); }
        void Update() => calls.Add("Update");
        void OnApplicationQuit() { calls.Add("Quit"); if (cancelQuit) Application.CancelQuit(); }
        IEnumerator Routine()
        {
            calls.Add("Routine");
            yield return null;
            calls.Add("Routine 2");
            yield return new WaitForSeconds(1);
            calls.Add("Routine 3");
        }
    }

    // Built as the example builds a scene: inactive object, fields set, then activated.
    static Probe Build()
    {
        EngineHost.Reset();
        var g = new GameObject("Probe");
        g.SetActive(false);
        var p = g.AddComponent<Probe>();
        Assert.Empty(p.calls);
        g.SetActive(true);
        return p;
    }

    [Fact]
    public void BehaviourGetsAwakeStartUpdateAndCoroutineStepsInUnityOrder()
    {
        var p = Build();
        EngineHost.Frame(0.1f);
        EngineHost.Frame(0.1f);
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Routine", "Update", "Update", "Routine 2" }, p.calls);
    }

    [Fact]
    public void WaitForSecondsPausesAtTimeScaleZero()
    {
        var p = Build();
        EngineHost.Frame(0.1f);
        EngineHost.Frame(0.1f);
        Time.timeScale = 0;
        for (int i = 0; i < 20; i++) EngineHost.Frame(0.1f);
        Assert.DoesNotContain("Routine 3", p.calls);
        Time.timeScale = 1;
        for (int i = 0; i < 11; i++) EngineHost.Frame(0.1f);
        Assert.Contains("Routine 3", p.calls);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void QuitCallsOnApplicationQuitAndCancelQuitKeepsRunning(bool cancel)
    {
        var p = Build();
        Probe.cancelQuit = cancel;
        Application.Quit();
        Probe.cancelQuit = false;
        Assert.Contains("Quit", p.calls);
        Assert.Equal(!cancel, EngineHost.HasQuit);
    }

    [Fact]
    public void SceneClickRunsItsHandlerAndShowListsTheAtoms()
    {
        EngineHost.Reset();
        Scene.Build(new string[0]);
        Program.Execute("wait 0.1");
        Program.Execute("click Canvas/Atom_MotionVRGlobalAmplitude/Preset50");
        Program.Execute("wait 0.05");
        // The preset's handler ramps the amplitude, which locks the slider meanwhile.
        var screen = Program.Show();
        Assert.Matches(@"Canvas/Atom_MotionVRGlobalAmplitude/Amplitude = [\d.]+ \(0\.\.1\) disabled", screen);
        Assert.Contains("Canvas/Atom_StaticVRState/", screen);
        // As the program ends: quit again until no script cancels, so the devices close.
        for (int i = 0; i < 20 && !EngineHost.HasQuit; i++) { Program.Execute("quit"); Program.Execute("wait 0.1"); }
        Assert.True(EngineHost.HasQuit);
    }
}
