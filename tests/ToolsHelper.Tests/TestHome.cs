using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ToolsHelper.Tests
{
    /// <summary>
    /// Points the app data folder (Mono: $XDG_CONFIG_HOME) at a fresh temp folder before any test
    /// writes there. The user registry follows the HOME the process started with (run the tests
    /// with HOME set to a temp folder), and tests that write it remove their key again.
    /// </summary>
    internal static class TestHome
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ToolsHelperTests-" + Guid.NewGuid().ToString("N"));

        static TestHome()
        {
            Directory.CreateDirectory(Path.Combine(Root, ".config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
        }

        public static string ConfigFolder
        {
            get { return Path.Combine(Root, ".config", "calriVioConfig"); }
        }

        public static void Use()
        {
            Directory.CreateDirectory(ConfigFolder);
        }
    }
}
