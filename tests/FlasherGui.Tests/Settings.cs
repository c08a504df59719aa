using System;
using System.Configuration;
using System.IO;

namespace FlasherGui.Tests
{
    /// <summary>
    /// Writes the General section of the .config that ConfigHandler reads in this process, and
    /// puts the original back when disposed.
    /// </summary>
    sealed class Settings : IDisposable
    {
        public static string Path
        {
            get { return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath; }
        }

        private readonly string saved;

        public Settings(string generalAttributes)
        {
            saved = File.Exists(Path) ? File.ReadAllText(Path) : null;
            File.WriteAllText(Path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n" +
                "  <configSections>\n    <section name=\"General\" type=\"FlasherGui.Config.ConfigHandler+GeneralSection, FlasherGui\" />\n  </configSections>\n" +
                "  <General " + generalAttributes + " />\n</configuration>\n");
        }

        public void Dispose()
        {
            if (saved != null) File.WriteAllText(Path, saved); else File.Delete(Path);
        }
    }
}
