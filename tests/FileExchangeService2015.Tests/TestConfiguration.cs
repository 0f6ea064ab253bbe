using System;
using System.IO;
using System.Reflection;

namespace FileExchangeService2015.Tests
{
    /// <summary>
    /// Settings opens the configuration file of the running executable, which under the test
    /// runner is the runner's own. This points it at a fresh file beside the tests instead, before
    /// the first Settings call of the run.
    /// </summary>
    internal static class TestConfiguration
    {
        private static string path;

        internal static string FilePath { get { return path; } }

        internal static void Use()
        {
            if (path != null) return;
            path = Path.Combine(Path.GetDirectoryName(typeof(TestConfiguration).Assembly.Location), "program-under-test.config");
            File.Delete(path);
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", path);
            // Mono reads the file name from the domain's live setup, which SetData leaves alone.
            MethodInfo getSetup = typeof(AppDomain).GetMethod("getSetup", BindingFlags.NonPublic | BindingFlags.Instance);
            if (getSetup != null) ((AppDomainSetup)getSetup.Invoke(AppDomain.CurrentDomain, null)).ConfigurationFile = path;
        }
    }
}
