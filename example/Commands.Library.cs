// The library jobs no behaviour calls, one typed command each (see the README's command list).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LorreNix;
using Solvira;
using UnityEngine;

static partial class Program
{
    /// <summary>
    /// Created by the first "input" command and then reused, so the key states it tracks carry over
    /// from one command to the next.
    /// </summary>
    static UnblockingInput unblockingInput;
    /// <summary>
    /// Created by the first "thread" command and kept, so that "thread stop" reaches the controller
    /// that "thread start" used.
    /// </summary>
    static ThreadController threadController;

    static partial void AddLibraryCommands()
    {
        // A folder is hashed; a file is read as a listing.
        HashFile Tree(string path) => Directory.Exists(path) ? new Hasher().HashSynchronous(path) : Hasher.ExtractFromFile(path);
        // Parses each word with Number. One word that is not a number throws, and the whole
        // command prints an error.
        float[] Floats(IEnumerable<string> a) => a.Select(Number).ToArray();

        Commands["hash"] = a =>
        {
            var hasher = new Hasher();
            // Hash's .Result blocks the loop's thread until hashing ends, so no frame runs
            // meanwhile. Progress is read only after that point.
            HashFile hash = hasher.Hash(a[1]).Result;
            // Each hash byte is printed as two lowercase hex digits, for example 10 as "0a".
            Console.WriteLine($"{hash.Name} {string.Concat(hash.Hash.Select(b => b.ToString("x2")))} progress {hasher.Progress}");
        };
        Commands["hashlist"] = a =>
        {
            HashFile hash = new Hasher().HashSynchronous(a[1]);
            string listing = hash.ToFileString();
            File.WriteAllText(a[2], listing);
            // The count is 1 for the root plus CountFilesAndDirectories when the root is a
            // directory. A single file gives 1. The read-back check is true only when the parsed
            // listing serialises to the identical text; a null parse compares as false.
            Console.WriteLine($"{1 + ((hash as HashDirectory)?.CountFilesAndDirectories() ?? 0)} entries written to {a[2]}, read back whole: {Hasher.ExtractFromFile(a[2])?.ToFileString() == listing}");
        };
        Commands["updatetasks"] = a =>
        {
            // Each argument may be a folder, which is hashed now, or a listing file written by
            // hashlist. The first tree is passed before the second.
            foreach (UpdateTask task in HashVersionComparator.GetUpdateTasks(Tree(a[1]), Tree(a[2])))
                Console.WriteLine($"{task.Work} {(task.IsDirectory ? "folder" : "file")} {task.Path}");
        };
        Commands["kalman"] = a =>
        {
            // One value every 50 ms, one model time unit.
            DateTime time = new DateTime(2000, 1, 1);
            // The initial state is a zero Vector4. a[1] names the model, and CONSTANT_VELOCITY is
            // passed to EnumParser.Parse as its second argument.
            var filter = new KalmanFilter(new Vector4(), EnumParser.Parse(a[1], KalmanFilter.KalmanModel.CONSTANT_VELOCITY), initTime: time);
            // time is moved forward inside the Select before each Apply. The first value is
            // stamped 50 ms after initTime, the second 100 ms after, and so on. ToList runs this
            // exactly once and in order, so the next line's time is the last stamp.
            var filtered = Floats(a.Skip(2)).Select(v => filter.Apply(v, time = time.AddMilliseconds(50)).ToString("0.###")).ToList();
            // The prediction is asked for 50 ms past the last stamp, and only its x component is
            // printed.
            Console.WriteLine($"filtered {string.Join(" ", filtered)} next {filter.PredictWithoutChange(time.AddMilliseconds(50)).x:0.###}");
        };
        Commands["average"] = a =>
        {
            var average = new Average<float>();
            float[] values = Floats(a.Skip(1));
            foreach (float v in values) average.AddValue(v);
            // All three averages come from the same values in typed order: the running Average's
            // two results, and GlobalFunctions' average of the plain list.
            Console.WriteLine($"plain {average.GetAverage():0.###} linear {average.GetLinearSmoothAvg():0.###} list {GlobalFunctions.FloatListAverage(values.ToList()):0.###}");
        };
        Commands["timeaverage"] = a =>
        {
            // One value every 0.1 s of real time, then the averages over the last SECONDS.
            var average = new TimeScaledAverage<float>();
            // The 100 ms sleep after each value spreads the values over real time, so four values
            // span about 0.4 s. a[1] is the window passed to both getters below, and the values
            // start at a[2].
            foreach (float v in Floats(a.Skip(2))) { average.AddValue(v); Thread.Sleep(100); }
            Console.WriteLine($"plain {average.GetAverage(Number(a[1])):0.###} linear {average.GetLinearSmoothAvg(Number(a[1])):0.###}");
        };
        Commands["enumparse"] = a =>
        {
            // Searches every type in EnumParser's assembly and then in KeyCode's assembly for an
            // enum whose simple name equals a[1]. The first match wins, and when none matches,
            // First throws and the error is printed.
            Type type = typeof(EnumParser).Assembly.GetTypes().Concat(typeof(KeyCode).Assembly.GetTypes()).First(t => t.IsEnum && t.Name == a[1]);
            bool isIndex = int.TryParse(a[2], out int index);
            // A numeric a[2] selects the Parse overload whose first parameter is int, and
            // otherwise the one taking a string. The chosen method is made generic on the found
            // enum.
            var parse = typeof(EnumParser).GetMethods().First(m => m.Name == "Parse" && m.GetParameters()[0].ParameterType == (isIndex ? typeof(int) : typeof(string)));
            // The second argument is the enum's zero value from Activator.CreateInstance. The
            // index or the text is boxed as object for Invoke.
            Console.WriteLine(parse.MakeGenericMethod(type).Invoke(null, new[] { isIndex ? index : (object)a[2], Activator.CreateInstance(type) }));
        };
        Commands["parse"] = a =>
        {
            // Only int, float and bool are mapped. Any other word throws KeyNotFoundException and
            // prints as an error.
            Type type = new Dictionary<string, Type> { ["int"] = typeof(int), ["float"] = typeof(float), ["bool"] = typeof(bool) }[a[1]];
            // ElementAtOrDefault passes null when no value word is typed. The second argument is
            // the type's default: 0, 0 or false.
            Console.WriteLine(typeof(GlobalFunctions).GetMethod("Parse").MakeGenericMethod(type).Invoke(null, new[] { a.ElementAtOrDefault(2), Activator.CreateInstance(type) }));
        };
        Commands["localize"] = a => Console.WriteLine(GlobalFunctions.Localize(a[1], a[2]));
        Commands["input"] = a =>
        {
            unblockingInput = unblockingInput ?? new UnblockingInput();
            // Key parses the name case-insensitively against KeyCode.
            KeyCode key = Key(a[1]);
            Console.WriteLine($"{key} held {unblockingInput.GetKey(key)} down {unblockingInput.GetKeyDown(key)} up {unblockingInput.GetKeyUp(key)} ctrl {unblockingInput.IsControlPressed()} shift {unblockingInput.IsShiftPressed()} alt {unblockingInput.IsAltPressed()}");
        };
        // Usage is "debuglog TYPE X WORDS...": a[1] is parsed as a DebugType, a[2] is passed as
        // the second argument, and the remaining words are joined into the message.
        Commands["debuglog"] = a => LorreNix.Debugger.Debug.Log(string.Join(" ", a.Skip(3)), a[2], EnumParser.Parse<LorreNix.Debugger.DebugType>(a[1]));
        Commands["debugerror"] = a => LorreNix.Debugger.Debug.LogError(string.Join(" ", a.Skip(3)), a[2], EnumParser.Parse<LorreNix.Debugger.DebugType>(a[1]));
        Commands["thread"] = a =>
        {
            // Made once with a null first argument, then kept in the field for later start and
            // stop commands.
            threadController = threadController ?? ThreadController.Instantiate(null, "ThreadController");
            if (a[1] == "start")
            {
                // The body loops forever, sleeping 10 ms at a time, so it ends only when
                // StopThread ends it. The second delegate prints when that happens.
                threadController.StartThread(() => { while (true) Thread.Sleep(10); }, () => Console.WriteLine("thread cancel callback"));
                // Blocks until IsRunning reports true, so the report below does not read a state
                // from before the start.
                SpinWait.SpinUntil(threadController.IsRunning);
            }
            else
                threadController.StopThread();
            // Both start and stop wait 50 ms before reading IsRunning.
            Thread.Sleep(50);
            Console.WriteLine($"thread running {threadController.IsRunning()}");
        };
        Commands["color"] = a =>
        {
            // a[1] names a public static property of SolviraColor. An unknown name makes
            // GetProperty return null, and the resulting exception is printed as an error.
            Color color = (Color)typeof(SolviraColor).GetProperty(a[1]).GetValue(null);
            if (a.Length > 3)
            {
                float v = Number(a[3]);
                // The channel word picks r, g or b. Any other word, not only "a", sets alpha.
                color = a[2] == "r" ? color.WithR(v) : a[2] == "g" ? color.WithG(v) : a[2] == "b" ? color.WithB(v) : color.WithA(v);
            }
            Console.WriteLine(color);
        };
        Commands["findchild"] = a =>
        {
            // Builds the slash path from the root down by recursing through the parents.
            string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
            // Roots are tried in order. A root whose own name matches is returned itself;
            // otherwise its deep children are searched. The first non-null result wins.
            Transform found = EngineHost.Roots.Select(r => r.name == a[1] ? r.transform : r.transform.FindDeepChild(a[1])).FirstOrDefault(t => t != null);
            Console.WriteLine(found == null ? "not found" : Path(found));
        };
    }
}
