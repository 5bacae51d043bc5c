using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Helpers.Tests
{
    /// <summary>
    /// Points the per-user folders (HOME, XDG config/data) at a fresh temp folder before any test
    /// runs, so AppSettings and AppDirectories.AppData never touch the real user profile.
    /// Process-wide: every test in this assembly sees the same sandbox.
    /// </summary>
    internal static class TestSandboxA
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "helpers-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, ".config"));
            Directory.CreateDirectory(Path.Combine(Root, ".local", "share"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, ".local", "share"));

            // Settle the shared AppSettings instance now, so no test's first access to it races
            // with tests that rewrite the settings file on disk.
            try { _ = Helpers.Classes.AppSettings.Instance; } catch (Exception) { }

            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try { Directory.Delete(Root, true); } catch (Exception) { }
            };
        }

        /// <summary>A new empty folder under the sandbox.</summary>
        public static string NewFolder()
        {
            var dir = Path.Combine(Root, "t" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
