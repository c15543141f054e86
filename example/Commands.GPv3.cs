// The patient manager's parameters and results, the settings files, units, dates and the project
// asset, one typed command each (see the README's command list).
using System;
using System.Globalization;
using LorreNix.GPv3Integration;
using LorreNix.GPv3Integration.Settings;
using Solvira.Tools;

static partial class Program
{
    /// <summary>
    /// Runs once from Main, after the scene is built and the plate, platform and surge commands are
    /// registered. It sets the language, hooks two change events and adds its commands to the
    /// table.
    /// </summary>
    static partial void AddGPv3Commands()
    {
        // The project's loading sets the language from the common settings before the scene starts.
        CommonSettings.SetI2Language();
        // The handlers are added once and nothing here removes them, so every later parameter or
        // result change prints its key, even between two typed commands.
        GPv3.OnParameterValueChanged += key => Console.WriteLine("parameter changed: " + key);
        GPv3.OnResultValueChanged += key => Console.WriteLine("result changed: " + key);

        // Usage is "param ACTION KEY ..." with a[1] the action and a[2] the key. A missing word
        // throws IndexOutOfRangeException, which Execute prints as "missing argument".
        Commands["param"] = a =>
        {
            string key = a[2];
            switch (a[1])
            {
                case "get":
                    // The type word in a[3] picks the generic read: int, float or bool, and any
                    // other word reads the value as object. a[3] is required even here, so "param
                    // get KEY" alone fails as a missing argument.
                    Console.WriteLine(a[3] == "int" ? GPv3.GetValue<int>(key) : a[3] == "float" ? GPv3.GetValue<float>(key) : a[3] == "bool" ? GPv3.GetValue<bool>(key) : GPv3.GetValue<object>(key));
                    break;
                case "set":
                    // int and bool use the current culture's parsers, while float goes through
                    // Number with the invariant culture, so "1.5" parses and "1,5" does not. Any
                    // other type word stores the raw string as an object.
                    if (a[3] == "int") GPv3.SetValue(key, int.Parse(a[4]));
                    else if (a[3] == "float") GPv3.SetValue(key, Number(a[4]));
                    else if (a[3] == "bool") GPv3.SetValue(key, bool.Parse(a[4]));
                    else GPv3.SetValue<object>(key, a[4]);
                    break;
                case "name": Console.WriteLine(GPv3.GetName(key)); break;
                case "unit": Console.WriteLine(GPv3.GetUnit(key)); break;
                // The message reaches the console through Execute's catch as "error: param
                // get|set|name|unit".
                default: throw new ArgumentException("param get|set|name|unit");
            }
        };
        Commands["settings"] = a =>
        {
            // Each settings object is printed with its ToString, after the folder and file name it
            // is tied to. The local and device files sit in the local folder, and the common file
            // sits in the data folder.
            Console.WriteLine($"local {FileLoader.SolviraLocalFolder}/local.settings\n{LocalSettings.Singleton}");
            Console.WriteLine($"devices {FileLoader.SolviraLocalFolder}/devices.settings\n{DeviceSettings.Singleton}\n - CeilingHeight: {DeviceSettings.Singleton.room.ceilingHeight}");
            Console.WriteLine($"common {FileLoader.SolviraDataFolder}/common.settings\n{CommonSettings.Singleton}\n - I2 language: {I2.Loc.LocalizationManager.CurrentLanguage}");
        };
        Commands["convert"] = a =>
        {
            float value = Number(a[1]);
            // The ignoreCase flag accepts any casing of a Units member name. An unknown name
            // throws ArgumentException, which is printed as an error.
            var unit = (Units)Enum.Parse(typeof(Units), a[2], true);
            // Converts the same value both to and from the current unit system. The optional a[3]
            // goes as the last argument of the string conversion, with 2 used when it is absent.
            Console.WriteLine($"to {Conversion.ConvertToCurrentUnitSystem(value, unit):0.####} from {Conversion.ConvertFromCurrentUnitSystem(value, unit):0.####} text \"{Conversion.ConvertToCurrentUnitSystemToString(value, unit, a.Length > 3 ? int.Parse(a[3]) : 2)}\"");
        };
        Commands["feet"] = a => Console.WriteLine($"{Conversion.ConvertDistanceFromImperialUnitSystem(Number(a[1]), Number(a[2]), (Units)Enum.Parse(typeof(Units), a[3], true)):0.####}");
        Commands["date"] = a =>
        {
            // All the words after "date" are joined back with single spaces and parsed with the
            // invariant culture, so a date and a time typed as two words parse as one value. With
            // no words, the local current time is used.
            DateTime date = a.Length > 1 ? DateTime.Parse(string.Join(" ", a, 1, a.Length - 1), CultureInfo.InvariantCulture) : DateTime.Now;
            Console.WriteLine($"{Conversion.DateToString(date)} | {Conversion.DateAndHourToString(date)}");
        };
        Commands["project"] = a =>
        {
            // Reads the project asset's data once per command and prints four of its fields.
            ProjectData p = Project.Get();
            Console.WriteLine($"{p.applicationName} {p.version} module {p.ModuleID} data {p.SolviraDataPath}");
        };
    }
}
