using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LorreNix.Math;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.Analysis;
using UnityEngine;
using Xunit;

public class AnalysisTests
{
    static readonly DateTime t0 = new DateTime(2024, 1, 1);

    static RecordedData Sample(double seconds, Vector2 realCoP, float height = 1.7f) =>
        new RecordedData(t0.AddSeconds(seconds), true, realCoP / 250, realCoP, false, new LogicalModifiers(0, 0, 0), false, 0, new Vector3(0, height, 0), Quaternion.identity);

    // A record at 60 samples a second, its simple results updated as Record does.
    static AnalysisResult Analyse(int count, Func<double, Vector2> path)
    {
        var result = new AnalysisResult();
        var samples = Enumerable.Range(0, count).Select(i => Sample(i / 60.0, path(i / 60.0))).ToList();
        samples.ForEach(result.UpdateSimpleResults);
        result.ComputeAdvancedResults(samples);
        return result;
    }

    [Fact]
    public void ConfidenceEllipseOfKnownPoints()
    {
        // (±2, 0) and (0, ±1) turned by 30° about (5, -3): variances 2 and 0.5 along the axes.
        float a = 30 * Mathf.Deg2Rad;
        Vector2 Turn(float x, float y) => new Vector2(5 + x * Mathf.Cos(a) - y * Mathf.Sin(a), -3 + x * Mathf.Sin(a) + y * Mathf.Cos(a));
        var e = Ellipse.GetConfidenceEllipse(new List<Vector2> { Turn(2, 0), Turn(-2, 0), Turn(0, 1), Turn(0, -1) });

        Assert.Equal(new Vector2(5, -3), e.center);
        Assert.Equal(Mathf.Sqrt(5.991f * 2), e.semiMajorAxis, 3);
        Assert.Equal(Mathf.Sqrt(5.991f * 0.5f), e.semiMinorAxis, 3);
        Assert.Equal(a, e.angle, 3);
        Assert.Equal(Mathf.PI * 5.991f, e.GetEllipseArea(), 2);
        Assert.True(Vector2.Distance(Turn(e.semiMajorAxis, 0), e.GetCoordinatesFromAngle(0)) < 1e-3f);
        Assert.True(Vector2.Distance(Turn(0, e.semiMinorAxis), e.GetCoordinatesFromAngle(Mathf.PI / 2)) < 1e-3f);
    }

    [Theory]
    [InlineData(2.0, 0, 1200)]  // front-rear through the centre
    [InlineData(6.0, 1, 1200)]  // left-right
    [InlineData(2.0, 0, 20000)] // cropped to its first 16384 samples
    public void MainFrequencyOfAKnownSway(double hz, int leftRight, int count)
    {
        var result = Analyse(count, t =>
        {
            float s = 10 * (float)Math.Sin(2 * Math.PI * hz * t);
            return leftRight == 1 ? new Vector2(s, 0) : new Vector2(0, s);
        });
        Assert.Equal(hz, result.mainFrequency, 1);
    }

    [Fact]
    public void SimpleResultsOfAKnownPath()
    {
        var result = new AnalysisResult();
        result.UpdateSimpleResults(Sample(0, new Vector2(10, 10), 1.6f)); // away from the origin
        result.UpdateSimpleResults(Sample(1, new Vector2(13, 14), 1.8f));
        result.UpdateSimpleResults(Sample(3, new Vector2(7, 6), 2.5f)); // a lifted head is not a height

        Assert.Equal(new Vector2(10, 10), result.averageRealCog);
        Assert.Equal(new Vector2(7, 6), result.minBoundRealCoG);
        Assert.Equal(new Vector2(13, 14), result.maxBoundRealCoG);
        Assert.Equal(new Vector2(6, 8), result.amplitude);
        Assert.Equal(15, result.length, 4);
        Assert.Equal(3, result.duration, 4);
        Assert.Equal((0 + 5 + 5) / 3f, result.linearSpeed, 4);
        Assert.Equal(1.8f, result.detectedPatientHeight);
        Assert.True(result.angularSpeed > 0);
    }

    [Theory]
    [InlineData(63, false)]
    [InlineData(64, true)]
    public void AdvancedResultsNeedSixtyFourSamples(int count, bool computed)
    {
        var result = Analyse(count, t => new Vector2(0, 10 * (float)Math.Sin(2 * Math.PI * 2 * t)));
        Assert.Equal(computed, result.statokinesigramGraphTexture != null);
        Assert.Equal(computed, result.mainFrequency > 0);
    }

    // The scene with no device activated, for the report alone.
    static Scene ReportScene()
    {
        EngineHost.Reset();
        var scene = Scene.Build(new string[0]);
        scene.devicesActivation.activateStaticVROnStart = scene.devicesActivation.activateMotionVROnStart = scene.devicesActivation.activateMotionVRPlusOnStart = false;
        Program.Execute("wait 0.05");
        return scene;
    }

    [Fact]
    public void ReportShowsARecordOfMoreThanThreeAndAHalfMinutes()
    {
        var scene = ReportScene();
        var result = Analyse(64, t => new Vector2(0, (float)t));
        result.duration = 220.2f; // a record lasts up to 300 s
        string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        SFB.StandaloneFileBrowser.Answer = (title, folder, name, filters) => pdf;
        try
        {
            scene.analysis.computedResultCallback(result);
            Assert.StartsWith("00:03:40\n", scene.report.DataText.text);
            Assert.True(DeviceScript.Frames(5, () => scene.analysis.QuitAllowed(true)));
        }
        finally { SFB.StandaloneFileBrowser.Answer = null; File.Delete(pdf); EngineHost.Reset(); }
    }

    [Fact]
    public void AReportThatCannotBeWrittenStillEndsTheExport()
    {
        var scene = ReportScene();
        SFB.StandaloneFileBrowser.Answer = (title, folder, name, filters) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), name); // no such folder
        try { scene.analysis.computedResultCallback(Analyse(64, t => new Vector2(0, (float)t))); }
        finally { SFB.StandaloneFileBrowser.Answer = null; }
        Assert.True(DeviceScript.Frames(5, () => scene.analysis.QuitAllowed(true)));
        Assert.All(scene.report.reportCameras, camera => Assert.False(camera.enabled));
        EngineHost.Reset();
    }

    [Fact]
    public void CancellingTheSaveDialogEndsTheExport()
    {
        var scene = ReportScene();
        string asked = null;
        SFB.StandaloneFileBrowser.Answer = (title, folder, name, filters) => { asked = name; return ""; };
        try { scene.analysis.computedResultCallback(Analyse(64, t => new Vector2(0, (float)t))); }
        finally { SFB.StandaloneFileBrowser.Answer = null; }
        Program.Execute("wait 0.1");
        Assert.Matches(@"^Report_\d{4}_\d\d_\d\d - \d\d_\d\d_\d\d\.pdf$", asked);
        Assert.Equal("", scene.report.DataText.text);
        Assert.True(scene.analysis.QuitAllowed(true));
        EngineHost.Reset();
    }
}

// The recording, analysis and report jobs through the example's scene, with the plate emulators on
// the virtual ports COM3 and COM4, the left one swaying its load front-rear at 2 Hz.
public class AnalysisJobTests : IClassFixture<AnalysisJobTests.Plates>, IDisposable
{
    public class Plates : IDisposable
    {
        public Plates()
        {
            DeviceScript.Run("start plates");
            foreach (var side in "LR")
            {
                var ctl = Path.Combine(DeviceScript.Dir, $"plate_{side}.ctl");
                while (!File.Exists(ctl)) Thread.Sleep(10); // written by the emulator as it starts
                File.WriteAllText(ctl, "load 500 500 500 500\n" + (side == 'L' ? "sway y 2 200\n" : ""));
            }
        }
        public void Dispose() => DeviceScript.Run("stop plates");
    }

    readonly string reports = Path.Combine(Path.GetTempPath(), "reports_" + Guid.NewGuid().ToString("N"));
    readonly Scene scene;

    // The scene with only the plates activated; the save dialog answers a file in a test folder.
    public AnalysisJobTests()
    {
        Directory.CreateDirectory(reports);
        SFB.StandaloneFileBrowser.Answer = (title, folder, name, filters) => Path.Combine(reports, name);
        EngineHost.Reset();
        scene = Scene.Build(new string[0]);
        scene.devicesActivation.activateMotionVROnStart = scene.devicesActivation.activateMotionVRPlusOnStart = false;
        Assert.True(Until(() => StaticVR.GetCoP().y > 0.05f, 10)); // swaying
    }

    // Quits as the program does, asking again until the plates let it.
    public void Dispose()
    {
        SFB.StandaloneFileBrowser.Answer = null;
        Until(() => { Application.Quit(); return EngineHost.HasQuit; }, 3);
        EngineHost.Reset();
        Directory.Delete(reports, true);
    }

    static bool Until(Func<bool> done, double seconds)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end) Program.Execute("wait 0.02");
        return done();
    }

    string Report() => Directory.GetFiles(reports).SingleOrDefault();

    [Fact]
    public void ASwayIsRecordedAnalysedAndReported()
    {
        Program.Execute("click Canvas/Atom_Analysis/StartButton");
        Assert.Equal(Analysis_Manager.State.Recording, Analysis_Manager.GetState());
        var feedback = new HashSet<bool>();
        Until(() => { feedback.Add(scene.analysisAtom.RecordingFeedback.activeSelf); return false; }, 4.6);
        Assert.Equal(2, feedback.Count); // it blinks
        Program.Execute("click Canvas/Atom_Analysis/StopButton");
        Assert.Equal(Analysis_Manager.State.Computing, Analysis_Manager.GetState());
        Assert.False(scene.analysis.QuitAllowed(true));

        Assert.True(Until(() => Report() != null && scene.analysis.QuitAllowed(true), 10));
        var result = Analysis_Manager.GetResult();
        // The FFT takes the frames' samples as evenly spaced, which a starved machine's frames are
        // not; MainFrequencyOfAKnownSway checks the frequency itself on evenly spaced samples.
        Assert.InRange(result.mainFrequency, AnalysisResult.minimalFrequency, AnalysisResult.maximalFrequency);
        // The left front gains up to 200 of the plate's weight W and its rear loses as much: the
        // CoP of both plates sways by ±200/W of half the depth.
        Assert.InRange(result.amplitude.y / (200 / StaticVR_Manager.GetLeftWeight().Value * scene.plates.GetSize().y), 0.97, 1.01);
        var report = scene.report;
        Assert.EndsWith(DateTime.Now.ToString("dd/MM/yyyy"), report.RecordData.text);
        Assert.StartsWith("00:00:04\n", report.DataText.text);
        Assert.Contains($"\n{result.amplitude.y:F2}\n\n\n", report.DataText.text);
        Assert.EndsWith($"\n{result.mainFrequency:F2}\n", report.DataText.text);
        Assert.Equal(result.maximalMagnitude.ToString("F2"), report.VerticalAxisLabels[8].text);
        Assert.Equal(1024, report.StatokinesigramGraphImage.texture.width);
        using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(Report(), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            Assert.Equal(2, pdf.PageCount);
    }

    [Fact]
    public void QuittingDuringARecordingComputesExportsThenQuits()
    {
        Program.Execute("click Canvas/Atom_Analysis/StartButton");
        Program.Execute("wait 5");
        Application.Quit();
        Assert.False(EngineHost.HasQuit);
        // Closing again while it computes and exports (as the example does at the end of its input).
        Assert.True(Until(() => { Application.Quit(); return EngineHost.HasQuit; }, 10));
        Assert.NotNull(Report());
    }
}
