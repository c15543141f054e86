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
        void Awake() => calls.Add("Awake");
        void OnEnable() => calls.Add("OnEnable");
        void Start() { calls.Add("Start"); StartCoroutine(Routine()); }
        void Update() => calls.Add("Update");
        IEnumerator Routine()
        {
            calls.Add("Routine");
            yield return null;
            calls.Add("Routine 2");
        }
    }

    // Built as the example builds a scene: inactive object, fields set, then activated.
    [Fact]
    public void BehaviourGetsAwakeStartUpdateAndCoroutineStepsInUnityOrder()
    {
        EngineHost.Reset();
        var g = new GameObject("Probe");
        g.SetActive(false);
        var p = g.AddComponent<Probe>();
        Assert.Empty(p.calls);
        g.SetActive(true);
        EngineHost.Frame(0.1f);
        EngineHost.Frame(0.1f);
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Routine", "Update", "Update", "Routine 2" }, p.calls);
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
        for (int i = 0; i < 50 && !EngineHost.HasQuit; i++) { Program.Execute("quit"); Program.Execute("wait 0.1"); }
        Assert.True(EngineHost.HasQuit);
    }
}
