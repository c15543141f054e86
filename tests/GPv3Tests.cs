/*
 * Tests for the GPv3 parameter and result store, the settings files, localization, unit
 * conversion, date formatting and the start-up argument. Fresh builds a first-run state: it resets
 * the engine, empties a temporary home, points XDG_DATA_HOME and Application.dataPath at test
 * folders, clears the three settings singletons and clears GPv3's private initialized flag, so the
 * next call loads everything from files again. Localization instead sets a CommonSettings object
 * in memory and applies its language. Dispose restores the environment, data path, singletons and
 * English language that later tests expect, because all tests share static state and run one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using I2.Loc;
using LorreNix;
using LorreNix.GPv3Integration;
using LorreNix.GPv3Integration.Settings;
using LorreNix.LocalLocalizationManager;
using Solvira.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GPv3Tests : IDisposable
{
    /// <summary>
    /// Shared by every test and deleted by each Fresh, so two tests using it at once would break
    /// each other.
    /// </summary>
    static readonly string home = Path.Combine(Path.GetTempPath(), "gpv3tests");
    /// <summary>
    /// Read once when the class loads, so Dispose can put back the runner's own value, including
    /// null.
    /// </summary>
    static readonly string userHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    /// <summary>
    /// A property, so the path is computed again on each use and follows FileLoader after each
    /// Fresh.
    /// </summary>
    static string DevicesFile => FileLoader.SolviraLocalFolder + "/devices.settings";

    // A first run: an empty settings home, the host's sample beside the program, the parameters
    // not yet loaded; a hand-written common.settings when given.
    static void Fresh(string common = null)
    {
        EngineHost.Reset();
        // An empty home means the settings files do not exist yet, so reading a singleton has to
        // create them.
        if (Directory.Exists(home)) Directory.Delete(home, true);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home + "/data");
        Application.dataPath = AppDomain.CurrentDomain.BaseDirectory + "/Example_Data";
        // Setting a singleton to null makes the next read of Singleton load it again from its
        // file, as the settings tests rely on.
        LocalSettings.Singleton = null; DeviceSettings.Singleton = null; CommonSettings.Singleton = null;
        // Written before GPv3 is initialized, so this hand-written file is the one it loads.
        if (common != null) File.WriteAllText(FileLoader.SolviraDataFolder + "/common.settings", common);
        // Without this, GPv3 keeps the values loaded by an earlier test. GetField returns null if
        // the field is renamed, and SetValue then throws.
        typeof(GPv3).GetField("s_isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    // Other tests find the settings and language of a plain start.
    public void Dispose()
    {
        // Setting the variable to null removes it, which matches a runner that never had it.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", userHome);
        Application.dataPath = null;
        LocalSettings.Singleton = null; DeviceSettings.Singleton = null; CommonSettings.Singleton = null;
        LocalizationManager.CurrentLanguage = "English";
    }

    static void Localization(string language, string dateFormat = "dmy", string unitSystem = "metric")
    {
        // Only the localization block is set; the object is never saved, so no settings file is
        // touched.
        CommonSettings.Singleton = new CommonSettings { localization = { language = language, dateFormat = dateFormat, unitSystem = unitSystem } };
        CommonSettings.SetI2Language();
    }

    [Fact]
    public void ParametersAndResultsAreReadSetAndNamed()
    {
        Fresh();
        var changed = new List<string>();
        // Stored in a variable so the finally block removes the same delegate from both events and
        // later tests get no stray entries.
        Action<string> record = changed.Add;
        GPv3.OnParameterValueChanged += record; GPv3.OnResultValueChanged += record;
        try
        {
            // The defaults from the sample files beside the program.
            Assert.Equal(5, GPv3.GetValue<int>("sessionDuration"));
            Assert.Equal(1.5f, GPv3.GetValue<float>("scrollingSpeed"));
            // The values the files hold, given again: no change.
            GPv3.SetValue("sessionDuration", 5);
            GPv3.SetValue("scrollingSpeed", 1.5f);
            GPv3.SetValue("duration", 0f);
            // The first change to 10 raises one event, and the repeat on the next line raises
            // none. The result change to 12.5 raises one more, so changed is exactly
            // ["sessionDuration", "duration"].
            GPv3.SetValue("sessionDuration", 10);
            GPv3.SetValue("sessionDuration", 10);
            GPv3.SetValue("duration", 12.5f);
            Assert.Equal(10, GPv3.GetValue<int>("sessionDuration"));
            Assert.Equal(10, GPv3.GetParameterTuple("sessionDuration").Value);
            Assert.Equal(new[] { "sessionDuration", "duration" }, changed);
            Assert.Equal("Session duration", GPv3.GetName("sessionDuration"));
            Assert.Equal(Units.Speed_kmh, GPv3.GetUnit("scrollingSpeed"));
        }
        finally { GPv3.OnParameterValueChanged -= record; GPv3.OnResultValueChanged -= record; }
    }

    [Fact]
    public void WrongTypeAndUnknownKeyRaiseTheirExceptions()
    {
        Fresh();
        // Type checks are strict: an int is refused for a float key even though it would convert.
        Assert.Throws<InvalidTypeException>(() => GPv3.GetValue<double>("scrollingSpeed"));
        Assert.Throws<InvalidTypeException>(() => GPv3.SetValue("scrollingSpeed", 2));
        Assert.Throws<InvalidTypeException>(() => GPv3.SetValue("completed", 1));
        // duration is accepted by SetValue but not found by GetValue, so this fails as an unknown
        // key rather than as a wrong type.
        Assert.Throws<InvalidParameterException>(() => GPv3.GetValue<int>("duration"));
        Assert.Throws<InvalidParameterException>(() => GPv3.SetValue("nothing", 1));
        Assert.Throws<InvalidParameterException>(() => GPv3.GetName("nothing"));
        Assert.Throws<InvalidParameterException>(() => GPv3.GetUnit("nothing"));
    }

    // Each call is the first after loading: names and units load the files as values do.
    [Theory]
    [InlineData("fr", "sessionDuration", "Durée de la session")]
    [InlineData("fr", "duration", "Durée")]
    [InlineData("fr", "completed", "completed")]
    [InlineData("fr", "screenMode", "screenMode")]
    [InlineData("en", "completed", "Completed")]
    public void NamesAreTranslatedAndFallBackToTheKey(string language, string key, string name)
    {
        Fresh();
        // Set after Fresh and before the first GPv3 call, so the name lookup loads the files under
        // this language. A key with no translation comes back as itself.
        CommonSettings.Singleton = new CommonSettings { localization = { language = language } };
        Assert.Equal(name, GPv3.GetName(key));
        // A second Fresh checks that asking only for a unit also loads the files.
        Fresh();
        Assert.Equal(Units.Time_m, GPv3.GetUnit("sessionDuration"));
    }

    [Fact]
    public void SettingsAreCreatedEncryptedAndReadBack()
    {
        Fresh();
        // On a first run the device defaults to KFORCE_PLATES, and this read creates
        // devices.settings.
        Assert.Equal(ForcePlateDevice.KFORCE_PLATES, DeviceSettings.GetForcePlateDevice());
        Assert.Equal("", LocalSettings.Singleton.paths.solviraData);
        // Neither written file contains '{', so settings are not stored as plain JSON.
        foreach (var file in new[] { DevicesFile, FileLoader.SolviraLocalFolder + "/local.settings" })
            Assert.DoesNotContain("{", File.ReadAllText(file));
        DeviceSettings.Singleton.room.ceilingHeight = 2.5f;
        // A save, a cleared singleton and a reload show that the value goes through the file.
        FileLoader.SaveDeviceSettings();
        DeviceSettings.Singleton = null;
        Assert.Equal(2.5f, DeviceSettings.Singleton.room.ceilingHeight);
    }

    [Theory]
    [InlineData(".tmp")]
    [InlineData(".old")]
    public void DamagedSettingsFallBackToTheirCopy(string copy)
    {
        Fresh();
        DeviceSettings.Singleton.room.ceilingHeight = 2.5f;
        FileLoader.SaveDeviceSettings();
        // A good copy is made under the suffix before the main file is damaged.
        File.Copy(DevicesFile, DevicesFile + copy);
        File.WriteAllText(DevicesFile, "damaged");
        DeviceSettings.Singleton = null;
        // The reload falls back to the copy, and afterwards the copy is gone.
        Assert.Equal(2.5f, DeviceSettings.Singleton.room.ceilingHeight);
        Assert.False(File.Exists(DevicesFile + copy));
        // A second reload without the copy still finds 2.5, so the value is kept after the copy is
        // removed.
        DeviceSettings.Singleton = null;
        Assert.Equal(2.5f, DeviceSettings.Singleton.room.ceilingHeight);
    }

    // A hand-written plain-JSON file, as the README shows, missing most fields.
    [Fact]
    public void PartialPlainSettingsAreReadAndWrittenBackWhole()
    {
        Fresh();
        // Plain JSON with only three fields is accepted on input.
        File.WriteAllText(DevicesFile, "{ \"devices\": { \"forcePlate\": \"none\", \"dynamicPlatform\": \"motionsystem\" },\n  \"room\": { \"ceilingHeight\": 2.4 } }\n");
        DeviceSettings.Singleton = null;
        Assert.Equal(ForcePlateDevice.NONE, DeviceSettings.GetForcePlateDevice());
        Assert.Equal(DynamicPlatformDevice.MOTIONSYSTEM, DeviceSettings.GetDynamicPlatformDevice());
        // Fields missing from the file take their defaults.
        Assert.Equal(SteeringWheelDevice.THRUSTMASTER_T150, DeviceSettings.GetSteeringWheelDevice());
        // The same reload writes the file back in the stored, non-JSON form.
        Assert.DoesNotContain("{", File.ReadAllText(DevicesFile));
        DeviceSettings.Singleton = null;
        Assert.Equal(2.4f, DeviceSettings.Singleton.room.ceilingHeight);
        // Nested objects missing from the file are filled in, not left null.
        Assert.NotNull(DeviceSettings.Singleton.KFORCE.leftBaseline);
    }

    [Theory]
    [InlineData("fr", "French", "Démarrer", "Poids", "Durée de la session")]
    [InlineData("en", "English", "Start", "Weight", "Session duration")]
    public void CommonSettingsLanguageIsFollowedEverywhere(string language, string i2, string start, string weight, string name)
    {
        Fresh("{ \"localization\": { \"language\": \"" + language + "\", \"dateFormat\": \"dmy\", \"unitSystem\": \"metric\" } }\n");
        CommonSettings.SetI2Language();
        var scene = Scene.Build(new string[0]);
        // One frame lets the scene's components set their localized texts.
        EngineHost.Frame(0.02f);
        Assert.Equal(i2, LocalizationManager.CurrentLanguage);
        Assert.Equal(start, scene.startButton.transform.Find("Text").GetComponent<Text>().text);
        // GlobalFunctions.Localize takes the French text first and TranslateText.GetTranslation
        // takes the English text first; both must pick the same language.
        Assert.Equal(weight, GlobalFunctions.Localize("Poids", "Weight"));
        Assert.Equal(weight, TranslateText.GetTranslation("Weight", "Poids"));
        Assert.Equal(name, GPv3.GetName("sessionDuration"));
        EngineHost.Reset();
    }

    [Theory]
    [InlineData("metric", Units.Length_mm, 1000f, 1000f)]
    [InlineData("imperial", Units.Length_mm, 1000f, 3.28084f)]
    [InlineData("imperial", Units.Length_cm, 100f, 3.28084f)]
    [InlineData("imperial", Units.Length_m, 1f, 3.28084f)]
    [InlineData("imperial", Units.Length_km, 1.60934f, 1f)]
    [InlineData("imperial", Units.Speed_ms, 1f, 3.28084f)]
    [InlineData("imperial", Units.Speed_kmh, 1.60934f, 1f)]
    [InlineData("imperial", Units.Mass_g, 1f, 0.035274f)]
    [InlineData("imperial", Units.Mass_kg, 1f, 2.20462f)]
    [InlineData("imperial", Units.Time_s, 7f, 7f)]
    public void ValuesConvertToTheUnitSystemAndBack(string system, Units unit, float value, float converted)
    {
        // Round trip: each value converts out and back. For example, 1000 mm in imperial becomes
        // 3.28084 ft, 1.60934 km becomes 1 mile, and time units stay unchanged.
        Localization("en", unitSystem: system);
        Assert.Equal(converted, Conversion.ConvertToCurrentUnitSystem(value, unit), 4);
        Assert.Equal(value, Conversion.ConvertFromCurrentUnitSystem(converted, unit), 3);
    }

    [Theory]
    [InlineData("metric", Units.Length_mm, 12.345f, "12.3 mm")]
    [InlineData("metric", Units.Length_cm, 12.345f, "12.3 cm")]
    [InlineData("metric", Units.Length_m, 12.345f, "12.3 m")]
    [InlineData("metric", Units.Length_km, 12.345f, "12.3 km")]
    [InlineData("metric", Units.Speed_ms, 12.345f, "12.3 m/s")]
    [InlineData("metric", Units.Speed_kmh, 12.345f, "12.3 km/h")]
    [InlineData("metric", Units.Mass_g, 12.345f, "12.3 g")]
    [InlineData("metric", Units.Mass_kg, 12.345f, "12.3 kg")]
    [InlineData("imperial", Units.Time_ms, 12.345f, "12.3 ms")]
    [InlineData("imperial", Units.Time_s, 12.345f, "12.3 s")]
    [InlineData("imperial", Units.Time_m, 12.345f, "12.3 min")]
    [InlineData("imperial", Units.Time_h, 12.345f, "12.3 h")]
    [InlineData("imperial", Units.Time_day, 12.345f, "12.3 days")]
    [InlineData("imperial", Units.Speed_angular, 12.345f, "12.3°/s")]
    [InlineData("imperial", Units.Angle, 12.345f, "12.3°")]
    [InlineData("imperial", Units.Frequency, 12.345f, "12.3 Hz")]
    [InlineData("imperial", Units.Percentage, 12.345f, "12.3 %")]
    [InlineData("imperial", Units.Logmar, 12.345f, "12.3 logMAR")]
    [InlineData("imperial", Units.Decimal, 12.345f, "12.3/10")]
    [InlineData("imperial", Units.Custom, 12.345f, "12.3 reps")]
    [InlineData("imperial", Units.Length_mm, 1000f, "3 ft 3.4 inch")]
    [InlineData("imperial", Units.Length_cm, 100f, "3 ft 3.4 inch")]
    [InlineData("imperial", Units.Length_m, 0.9144f, "3 ft")]
    [InlineData("imperial", Units.Length_km, 1.60934f, "1.0 miles")]
    [InlineData("imperial", Units.Speed_ms, 1f, "3.3 ft/s")]
    [InlineData("imperial", Units.Speed_kmh, 1.60934f, "1.0 mile/h")]
    [InlineData("imperial", Units.Mass_g, 100f, "3.5 once")]
    [InlineData("imperial", Units.Mass_kg, 1f, "2.2 lbs")]
    public void ValuesAreWrittenInTheUnitSystem(string system, Units unit, float value, string text)
    {
        Localization("en", unitSystem: system);
        // Precision 1 and the " reps" suffix, which only Units.Custom uses. Imperial lengths below
        // a mile are split into feet and inches: 1000 mm is 3.28084 ft, so 3 ft and 0.28084 × 12 =
        // 3.37 inches, written "3.4 inch". 0.9144 m is exactly 3 ft, so no inches are written.
        Assert.Equal(text, Conversion.ConvertToCurrentUnitSystemToString(value, unit, 1, " reps"));
    }

    [Theory]
    [InlineData("imperial", Units.Length_mm, 1000f)]
    [InlineData("imperial", Units.Length_cm, 100f)]
    [InlineData("imperial", Units.Length_m, 1f)]
    [InlineData("imperial", Units.Mass_kg, -1f)]
    [InlineData("metric", Units.Length_m, -1f)]
    public void FeetAndInchesConvertToMetric(string system, Units unit, float metric)
    {
        Localization("en", unitSystem: system);
        // 3 ft and 3.3701 inches is 0.9144 + 0.0856 = 1.0000 m, returned in the asked unit (1000
        // mm, 100 cm, 1 m). A non-length unit, or the metric system, gives -1.
        Assert.Equal(metric, Conversion.ConvertDistanceFromImperialUnitSystem(3, 3.3701f, unit), 2);
    }

    [Theory]
    [InlineData("dmy", "05/03/2024", "05/03/2024 - 14:07:09")]
    [InlineData("mdy", "03/05/2024", "03/05/2024 - 02:07:09 PM")]
    [InlineData("ymd", "2024/03/05", "2024/03/05 - 02:07:09 PM")]
    public void DatesFollowTheDateFormat(string format, string date, string dateAndHour)
    {
        // The language is French, but the date format alone decides the order; dmy uses a 24-hour
        // clock, while mdy and ymd use 12-hour time with AM/PM.
        Localization("fr", format);
        var time = new DateTime(2024, 3, 5, 14, 7, 9);
        Assert.Equal(date, Conversion.DateToString(time));
        Assert.Equal(dateAndHour, Conversion.DateAndHourToString(time));
    }

    // Started by the patient manager: the menu's start button is pressed and the tunnel shows.
    [Fact]
    public void GPv3ArgumentPressesTheStartButton()
    {
        Fresh();
        // The program runs as its own process so that Main sees the --gpv3 argument. Its commands
        // come from standard input.
        var start = new ProcessStartInfo("mono", "Example.exe --gpv3")
        {
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
        };
        // Same data home as Fresh, so the child reads this test's first-run settings.
        start.EnvironmentVariables["XDG_DATA_HOME"] = home + "/data";
        using (var p = Process.Start(start))
        {
            p.StandardInput.Write("wait 0.2\nshow\nquit\n");
            // Closing input ends the command stream after quit.
            p.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output pipe cannot stall the
            // child.
            string screen = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Contains("[GPV3] Menu : AutoStart triggered", screen);
            Assert.Contains("Tunnel/TunnelCanvas", screen);
            Assert.DoesNotContain("Menu/MenuCanvas", screen);
        }
    }

    [Fact]
    public void WithoutGPv3NothingIsPressedAndTheImageIsHidden()
    {
        Fresh();
        var scene = Scene.Build(new string[0]);
        // Ten frames give any auto start time to happen, so its absence is meaningful.
        for (int i = 0; i < 10; i++) EngineHost.Frame(0.02f);
        Assert.True(scene.menu.activeSelf);
        Assert.False(scene.tunnel.activeSelf);
        Assert.False(scene.autoStart.GetComponent<Image>().enabled);
        EngineHost.Reset();
    }

    [Fact]
    public void ProjectDataIsLoadedFromItsAsset()
    {
        // Read from the project asset, which needs no Fresh because no settings file is involved.
        ProjectData project = Project.Get();
        Assert.Equal("Tunnel", project.applicationName);
        Assert.Equal(1, project.version.x);
    }
}
