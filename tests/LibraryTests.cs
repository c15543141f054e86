/*
 * Tests for the library helpers: hash-based folder comparison and listings, the hasher's lock and
 * progress, the Kalman filter models, the count- and time-based averages, the enum parser,
 * GlobalFunctions, UnblockingInput over the host's keys, Debug's console lines, ThreadController's
 * callbacks, and the colour and child-search extensions. Folder builds throwaway file trees from
 * "path=content" strings, and Printed captures what an action writes to the console. Tests that
 * create game objects or hold keys reset the shared EngineHost before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorreNix;
using LorreNix.Debugger;
using LorreNix.GPv3Integration.Settings;
using Solvira;
using UnityEngine;
using Xunit;
using Model = KalmanFilter.KalmanModel;

public class LibraryTests
{
    // Makes the files "path=content" under a new temporary folder and returns that folder.
    static string Folder(params string[] files)
    {
        // A new GUID-based name for each call, so trees from different tests never mix.
        string root = Path.Combine(Path.GetTempPath(), "library-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        // Only the piece after the first '=' is written, so a content string must not itself hold
        // '='.
        foreach (var file in files.Select(f => f.Split('=')))
        {
            // Parent folders come first; for a file directly under root this is root itself.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file[0])));
            File.WriteAllText(Path.Combine(root, file[0]), file[1]);
        }
        return root;
    }

    [Fact]
    public void UpdateTasksAreExactlyTheDifferences()
    {
        // One pair for each kind of change: unchanged, edited, removed, added, a file that becomes
        // a folder and back, whole folders removed or added, and a rename.
        string root = Folder(
            "old/same.txt=s", "old/changed.txt=1", "old/gone.txt=g", "old/sub/deep/keep.txt=k", "old/sub/deep/edit.txt=1",
            "old/fileToFolder=f", "old/folderToFile/x.txt=x", "old/oldFolder/y.txt=y", "old/renamed/a.txt=r",
            "new/same.txt=s", "new/changed.txt=2", "new/fresh.txt=n", "new/sub/deep/keep.txt=k", "new/sub/deep/edit.txt=2",
            "new/fileToFolder/z.txt=z", "new/folderToFile=f", "new/newFolder/w.txt=w", "new/renamed/b.txt=r");
        var tasks = HashVersionComparator.GetUpdateTasks(new Hasher().HashSynchronous(root + "/old"), new Hasher().HashSynchronous(root + "/new"));
        // Unchanged files give no task. A rename is a delete plus a download. A whole folder is
        // one directory task, not one task per file. Updates carry the old path. The tasks are
        // sorted ordinally because their order is not part of what is checked.
        Assert.Equal(new[]
        {
            @"Delete False old\fileToFolder", @"Delete False old\gone.txt", @"Delete False old\renamed\a.txt", @"Delete True old\folderToFile", @"Delete True old\oldFolder",
            @"Download False new\folderToFile", @"Download False new\fresh.txt", @"Download False new\renamed\b.txt", @"Download True new\fileToFolder", @"Download True new\newFolder",
            @"Update False old\changed.txt", @"Update False old\sub\deep\edit.txt",
        }, tasks.Select(t => $"{t.Work} {t.IsDirectory} {t.Path}").OrderBy(t => t, StringComparer.Ordinal));
        Directory.Delete(root, true);
    }

    [Fact]
    public void ListingReadsBackWhole()
    {
        // Enough entries for the reader to refill its buffer, and hash bytes of every value.
        string root = Folder(Enumerable.Range(0, 200).Select(i => $"d{i % 7}/e{i % 3}/f{i}=x{i}").ToArray());
        // Hashing a folder yields a HashDirectory, so the cast holds for this root.
        var tree = (HashDirectory)new Hasher().HashSynchronous(root);
        string listing = tree.ToFileString();
        // The start's command writes the listing and reads it back; hash bytes may hold '\n'.
        typeof(Program).GetMethod("AddLibraryCommands", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); // as Main does
        // 229 entries are the 228 counted below plus the root folder.
        Assert.Equal($"229 entries written to {root}.listing, read back whole: True", Printed(() => Program.Execute($"hashlist {root} {root}.listing")));
        Assert.Equal(listing, Hasher.ExtractFromString(listing, Encoding.Unicode).ToFileString());
        Assert.Equal(200 + 7 + 21, tree.CountFilesAndDirectories());
        // A single file's listing, and one cut off in a name.
        Assert.Equal($"1 entries written to {root}.listing, read back whole: True", Printed(() => Program.Execute($"hashlist {root}/d0/e0/f0 {root}.listing")));
        // A listing cut off inside a name must end rather than hang. It runs on a task so that a
        // hang fails after 5 seconds instead of blocking the run.
        Assert.True(Task.Run(() => Hasher.ExtractFromString("dname", Encoding.Unicode)).Wait(5000));
        Directory.Delete(root, true);
        File.Delete(root + ".listing");
    }

    [Fact]
    public async Task HashLocksWhileRunningAndCountsProgressPerRun()
    {
        string root = Folder();
        // 8 << 20 = 8,388,608 zero bytes make the first hash last long enough for the second call
        // to meet the lock.
        File.WriteAllBytes(Path.Combine(root, "big.bin"), new byte[8 << 20]);
        var hasher = new Hasher();
        Task<HashFile> running = hasher.Hash(root);
        await Assert.ThrowsAsync<LockException>(() => hasher.Hash(root));
        HashFile first = await running;
        // Progress reads 1 after a finished run.
        Assert.Equal(1, hasher.Progress);
        // Opened read-write with ReadWrite sharing, as by an active writer; hashing still reads
        // the file and gets the same hash.
        using (File.Open(Path.Combine(root, "big.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) // as a writer holds it
            Assert.Equal(first.Hash, hasher.HashSynchronous(root).Hash);
        // Still 1 after a second run, so progress counts per run and does not add up across runs.
        Assert.Equal(1, hasher.Progress);
        Directory.Delete(root, true);
    }

    [Theory]
    [InlineData(Model.CONSTANT_VELOCITY)]
    [InlineData(Model.CONSTANT_ACCELERATION)]
    [InlineData(Model.CONSTANT_JERK)]
    public void KalmanFollowsANoisyValueAndSmoothsIt(Model model)
    {
        // A fixed seed gives the same noise on each run.
        var random = new System.Random(1);
        DateTime start = new DateTime(2000, 1, 1), time = start;
        var filter = new KalmanFilter(new Vector4(), model, initTime: start);
        double noise = 0, error = 0;
        for (int i = 1; i <= 100; i++)
        {
            // Measures are uniform in [9.5, 10.5).
            float measure = 10 + (float)random.NextDouble() - 0.5f;
            float output = filter.Apply(measure, time = start.AddMilliseconds(50 * i));
            // Only the last 50 steps are summed, once the filter has settled: squared distance
            // from 10 of the measures versus of the outputs.
            if (i > 50) { noise += (measure - 10) * (measure - 10); error += (output - 10) * (output - 10); }
        }
        Assert.True(error < noise, $"error {error}, noise {noise}"); // only x is observed: it follows changes, so it smooths less
        // Two calls give the same prediction, so PredictWithoutChange leaves the state alone, and
        // Predict agrees with it.
        Vector4 ahead = filter.PredictWithoutChange(time.AddMilliseconds(50));
        Assert.Equal(ahead, filter.PredictWithoutChange(time.AddMilliseconds(50)));
        Assert.Equal(ahead, filter.Predict(time.AddMilliseconds(50)));
        Assert.InRange(filter.Correct(10).x, 9.8f, 10.2f);
    }

    [Theory]
    [InlineData(Model.CONSTANT_VELOCITY)]
    [InlineData(Model.CONSTANT_ACCELERATION)]
    [InlineData(Model.CONSTANT_JERK)]
    public void KalmanFollowsARampWithNoLastingLag(Model model)
    {
        DateTime time = new DateTime(2000, 1, 1);
        var filter = new KalmanFilter(new Vector4(), model, initTime: time);
        // Values 0, 2, …, 48 every 50 ms; if the slope has been learned, one step later the
        // prediction is 50, checked to one decimal.
        for (int i = 0; i <= 24; i++) filter.Apply(2 * i, time = time.AddMilliseconds(50));
        Assert.Equal(50, filter.PredictWithoutChange(time.AddMilliseconds(50)).x, 1);
    }

    [Theory]
    [InlineData(Model.CONSTANT_VELOCITY)]
    [InlineData(Model.CONSTANT_ACCELERATION)]
    [InlineData(Model.CONSTANT_JERK)]
    public void KalmanGainOnAConstantGivesTheRunningMean(Model model)
    {
        // No time passes, so no process noise: starting from 0 with P = R, the n-th estimate is
        // the mean of the start and the n measures.
        DateTime start = new DateTime(2000, 1, 1);
        var filter = new KalmanFilter(new Vector4(), model, initTime: start);
        // n = 1 gives 10 × 1 / 2 = 5, n = 2 gives 20 / 3 ≈ 6.667, and so on toward 10.
        for (int n = 1; n <= 4; n++)
            Assert.Equal(10f * n / (n + 1), filter.Apply(10, start), 4);
    }

    /// <summary>
    /// Exposes the protected process covariance so the two models can be compared.
    /// </summary>
    class Covariance : KalmanFilter
    {
        public Covariance(Model model) : base(new Vector4(), model) { }
        public Matrix4x4 Q(float dt) => ComputeCovarianceProcess(dt);
    }

    [Fact]
    public void KalmanJerkNoiseExtendsTheAccelerationNoise()
    {
        // The noise enters at the highest derivative, so from the velocity on the jerk model's
        // covariance is the acceleration model's.
        Matrix4x4 jerk = new Covariance(Model.CONSTANT_JERK).Q(0.5f), acceleration = new Covariance(Model.CONSTANT_ACCELERATION).Q(0.5f);
        // i / 3 and i % 3 walk the acceleration model's 3×3 block, which must equal the jerk
        // model's block shifted by one row and one column.
        for (int i = 0; i < 9; i++)
            Assert.Equal(acceleration[i / 3, i % 3], jerk[i / 3 + 1, i % 3 + 1], 6);
    }

    [Fact]
    public void KalmanWaitHoldsTheLastMeasure()
    {
        var filter = new KalmanFilter(new Vector4());
        // Twenty measures of 3, about 5 ms apart in real time.
        for (int i = 0; i < 20; i++) { filter.Apply(3, DateTime.Now); Thread.Sleep(5); }
        filter.Wait();
        Assert.InRange(filter.PredictWithoutChange(DateTime.Now).x, 2.9f, 3.1f);
    }

    [Theory]
    [InlineData(10, -1, 2f, 14f / 6)] // weights 1, 2, 3 from oldest
    [InlineData(10, 2, 2.5f, 8f / 3)] // the newest two, weights 1, 2
    [InlineData(2, -1, 2.5f, 8f / 3)] // the oldest is dropped
    public void AveragesWeighNewestValuesMost(int capacity, int count, float plain, float linear)
    {
        // Values 1, 2 and 3. Count -1 takes all of them: plain mean 2, linear (1 + 4 + 9) / 6 = 14
        // / 6. Count 2 takes 2 and 3: plain 2.5, linear (2 + 6) / 3 = 8 / 3. Capacity 2 drops the
        // 1, which gives the same results.
        var average = new Average<float>(capacity);
        foreach (float value in new[] { 1f, 2, 3 }) average.AddValue(value);
        Assert.Equal(plain, average.GetAverage(count), 4);
        Assert.Equal(linear, average.GetLinearSmoothAvg(count), 4);
    }

    [Fact]
    public void TimeScaledAverageWeighsByAgeWithinTheWindow()
    {
        var average = new TimeScaledAverage<Vector2>();
        average.AddValue(new Vector2());
        // The first call is made outside the timed part, and Clear then empties the average again.
        average.GetAverage(1f); // binds the dynamic operators, which takes long the first time
        average.Clear();
        Assert.Equal(new Vector2(), average.GetAverage(2f)); // no sample: the default value
        Assert.Equal(new Vector2(), average.GetAverage());
        average.AddValue(new Vector2(6, 0));
        Thread.Sleep(1000);
        average.AddValue(new Vector2(0, 6));
        // A 0.5 s window holds only the newest sample, because the older one is about 1 s old.
        Assert.Equal(new Vector2(0, 6), average.GetAverage(0.5f));
        Assert.Equal(new Vector2(3, 3), average.GetAverage(2f));
        // Weighted by about 1/2 and 1: x = 6 × 0.5 / 1.5 = 2 and y = 6 × 1 / 1.5 = 4.
        Vector2 linear = average.GetLinearSmoothAvg(2f); // weights about 1/2 and 1
        Assert.InRange(linear.x, 1.8f, 2.2f);
        Assert.InRange(linear.y, 3.8f, 4.2f);
    }

    [Theory]
    [InlineData("Length_cm", Units.Length_cm)]
    [InlineData("length", Units.Length_mm)] // first name holding the text
    [InlineData("Mass_kg_total", Units.Mass_kg)] // first name held in the text
    [InlineData("volume", Units.Custom)]
    [InlineData("", Units.Custom)]
    [InlineData(2, Units.Length_m)]
    [InlineData(-1, Units.Custom)]
    [InlineData(20, Units.Custom)]
    public void EnumParserFallsBackToAFuzzyNameThenTheDefault(object input, Units expected)
    {
        // An int is taken as an index into the enum, and a number outside it falls back to the
        // default; a string is matched by name.
        Assert.Equal(expected, input is int index ? EnumParser.Parse(index, Units.Custom) : EnumParser.Parse((string)input, Units.Custom));
    }

    [Fact]
    public void GlobalFunctionsParseAverageAndLocalize()
    {
        Assert.Equal(42, GlobalFunctions.Parse("42", 7));
        // Text that is not a whole number, or an empty string, gives the fallback.
        Assert.Equal(7, GlobalFunctions.Parse("4x2", 7));
        Assert.Equal(7, GlobalFunctions.Parse("", 7));
        Assert.Equal(2f, GlobalFunctions.FloatListAverage(new List<float> { 1, 2, 3 }));
        // An empty list averages to 0.
        Assert.Equal(0f, GlobalFunctions.FloatListAverage(new List<float>()));
        I2.Loc.LocalizationManager.CurrentLanguage = "French";
        Assert.Equal("Bonjour", GlobalFunctions.Localize("Bonjour", "Hello"));
        I2.Loc.LocalizationManager.CurrentLanguage = "English";
        Assert.Equal("Hello", GlobalFunctions.Localize("Bonjour", "Hello"));
    }

    [Fact]
    public void UnblockingInputSeesTheHostKeysOncePerFrame()
    {
        EngineHost.Reset();
        var input = new UnblockingInput();
        EngineHost.HoldKey(KeyCode.LeftControl);
        EngineHost.HoldKey(KeyCode.S);
        EngineHost.HoldKey(KeyCode.JoystickButton3);
        EngineHost.Frame(0.02f);
        // A key pressed this frame reads as down on every call during that frame, not only the
        // first.
        Assert.True(input.IsControlPressed() && input.GetKeyDown(KeyCode.S)); // down for the whole frame
        Assert.True(input.GetKeyDown(KeyCode.JoystickButton3)); // key codes are not contiguous
        Assert.True(input.GetKeyDown(KeyCode.S));
        EngineHost.ReleaseKey(KeyCode.S);
        EngineHost.Frame(0.02f);
        // After the release and one more frame, S reads as up and no longer held or down.
        Assert.True(input.GetKeyUp(KeyCode.S) && !input.GetKey(KeyCode.S) && !input.GetKeyDown(KeyCode.S));
        // Control is still held; Shift and Alt were never pressed.
        Assert.True(input.IsControlPressed() && !input.IsShiftPressed() && !input.IsAltPressed());
        EngineHost.Reset();
    }

    // What the action prints on the console (or its error output), without the last line end.
    static string Printed(Action action, bool errors = false)
    {
        var output = new StringWriter();
        TextWriter console = errors ? Console.Error : Console.Out;
        // The console writer is swapped and then restored in finally, even when the action throws.
        if (errors) Console.SetError(output); else Console.SetOut(output);
        try { action(); }
        finally { if (errors) Console.SetError(console); else Console.SetOut(console); }
        // Only trailing '\n' characters are removed.
        return output.ToString().TrimEnd('\n');
    }

    [Fact]
    public void DebugLogPrintsTheFormattedLine()
    {
        Assert.Equal("<color=#21669b><b>[EVENT]</b></color> Menu : opened", Printed(() => LorreNix.Debugger.Debug.Log("opened", "Menu", DebugType.EVENT)));
        // LogError goes to the error output, so it is captured with errors set.
        Assert.Equal("Error: <color=#ff0000>Plate : lost</color>", Printed(() => LorreNix.Debugger.Debug.LogError("lost", "Plate"), true));
    }

    [Fact]
    public void ThreadControllerCallsBackAfterStopErrorAndEnd()
    {
        EngineHost.Reset();
        var controller = ThreadController.Instantiate(null, "Threads");
        int callbacks = 0;
        // This thread never ends by itself, so only StopThread can end it; its end still runs the
        // callback.
        Thread thread = controller.StartThread(() => { while (true) Thread.Sleep(5); }, () => callbacks++);
        Assert.True(SpinWait.SpinUntil(controller.IsRunning, 1000));
        controller.StopThread();
        Assert.True(thread.Join(1000));
        // A thread that throws still calls back, which brings the count to 2.
        controller.StartThread(() => throw new InvalidOperationException("test error"), () => callbacks++);
        Assert.True(SpinWait.SpinUntil(() => callbacks == 2, 1000));
        // A thread that ends normally calls back once more, for 3 in all.
        Assert.True(controller.StartThread(() => { }, () => callbacks++).Join(1000));
        Assert.Equal(3, callbacks);
        Assert.False(controller.IsRunning());
        EngineHost.Reset();
    }

    [Fact]
    public void ColourCopiesAndDeepChildSearch()
    {
        EngineHost.Reset();
        Color orange = SolviraColor.Orange;
        // WithA returns a copy; the original keeps alpha 1.
        Assert.Equal(new Color(0.925f, 0.392f, 0.101f, 0.5f), orange.WithA(0.5f));
        Assert.Equal(1f, orange.a);
        Assert.Equal(new Color32(1, 2, 30, 4), new Color32(1, 2, 3, 4).WithB(30));
        GameObject root = new GameObject("root"), first = new GameObject("first"), deep = new GameObject("target"), later = new GameObject("target");
        first.transform.SetParent(root.transform);
        deep.transform.SetParent(first.transform);
        later.transform.SetParent(root.transform);
        // The search goes deep first, so the target under the earlier sibling wins over the later
        // direct child with the same name.
        Assert.Same(deep.transform, root.transform.FindDeepChild("target")); // under an earlier sibling first
        // The root itself is not searched.
        Assert.Null(root.transform.FindDeepChild("root"));
        EngineHost.Reset();
    }
}
