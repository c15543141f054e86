// Stand-in for StandaloneFileBrowser: no dialog; the save panel answers as a user pressing Save.
using System;
using System.IO;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Extensions = filterExtensions; }
    }

    public static class StandaloneFileBrowser
    {
        // Set by a host or test to answer otherwise (return "" to cancel); null means press Save.
        public static Func<string, string, string, ExtensionFilter[], string> Answer;

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            if (Answer != null) return Answer(title, directory, defaultName, extensions);
            string name = defaultName;
            if (Path.GetExtension(name) == "" && extensions != null && extensions.Length > 0 && extensions[0].Extensions.Length > 0)
                name += "." + extensions[0].Extensions[0];
            return Path.Combine(string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : directory, name);
        }
    }
}
