using System;
using System.IO;
using Xunit;

// The parts share static state (Device, Result, FirmwareFile.section), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EllaLix.Tests
{
    /// <summary>
    /// A fresh program folder with both INI files, so that no read reaches IniHelper's message box
    /// for a missing file; Device.root_dir points at it, as FrmMain sets it at start.
    /// </summary>
    internal static class TempRoot
    {
        public static string Create(string setupIni, string configIni)
        {
            string root = Path.Combine(Path.GetTempPath(), "EllaLix.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "ConfigurationFiles"));
            File.WriteAllText(Path.Combine(root, "ConfigurationFiles", "SETUP.INI"), setupIni);
            File.WriteAllText(Path.Combine(root, "ConfigurationFiles", "Config.ini"), configIni);
            Device.root_dir = root;
            return root;
        }

        public static string ConfigIni(string root)
        {
            return Path.Combine(root, "ConfigurationFiles", "Config.ini");
        }
    }
}
