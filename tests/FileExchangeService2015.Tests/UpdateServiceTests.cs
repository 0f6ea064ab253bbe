/*
 * The test runs UpdateService.Update against a server folder found through UPDATE_FOLDER and a
 * local app folder in a fresh temporary root, and records each file's result from
 * OnFileDownloaded. Every server file gets the same write time. A local file older than that is
 * replaced, an equal one is kept, a missing one is created with the server's time, and a name that
 * climbs out of the folder is reported as failed and written nowhere. Using the wrong key has to
 * make Update throw.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace FileExchangeService2015.Tests
{
    /// <summary>
    /// Self-update against the update server stand-in (stubs/), whose folder and key the stand-in
    /// script passes on as UPDATE_FOLDER and UPDATE_KEY.
    /// </summary>
    public class UpdateServiceTests
    {
        /// <summary>
        /// The name is also the subfolder under UPDATE_FOLDER that holds this application's files.
        /// </summary>
        private const string Application = "FileExchange2.0";
        private static readonly DateTime ServerTime = new DateTime(2021, 3, 4, 10, 20, 30);

        // Under MONO_IOMAP=all every managed path turns "\" into "/", so a server file named
        // "..\escape.txt" (a path out of the folder, as a Windows server lists it) is named by libc.
        [DllImport("libc", SetLastError = true)]
        private static extern int rename(string oldPath, string newPath);

        [Fact]
        public void NewAndNewerFilesAreWrittenAndOthersLeftAlone()
        {
            string server = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("UPDATE_FOLDER"), Application)).FullName;
            // The app folder sits one level below a unique root, so a file that escaped through
            // "..\" would land in root, which is checked further down.
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string local = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
            try
            {
                foreach (string name in new[] { "new.txt", "newer.txt", "same.txt", "escape.txt" })
                {
                    File.WriteAllText(Path.Combine(server, name), "server " + name);
                    File.SetLastWriteTime(Path.Combine(server, name), ServerTime);
                }
                // libc rename returns 0 on success. It puts a literal backslash in the server
                // file's name, which the managed path calls would turn into "/".
                Assert.Equal(0, rename(server + "/escape.txt", server + "/..\\escape.txt"));
                File.WriteAllText(Path.Combine(local, "newer.txt"), "older copy");
                // The local copy is one day older than the server's, so it has to be replaced.
                File.SetLastWriteTime(Path.Combine(local, "newer.txt"), ServerTime.AddDays(-1));
                File.WriteAllText(Path.Combine(local, "same.txt"), "current copy");
                // The write times are equal, so this local content has to survive the update.
                File.SetLastWriteTime(Path.Combine(local, "same.txt"), ServerTime);
                FileInfo exe = new FileInfo(Path.Combine(local, "FileExchangeService2015.exe"));

                UpdateService update = new UpdateService(new UpdateService.UpdateStartInfo(Application, Environment.GetEnvironmentVariable("UPDATE_KEY"), exe, ""));
                var reported = new System.Collections.Generic.Dictionary<string, bool>();
                // Results are stored under the server path. A lookup below for a file that was
                // never reported would throw KeyNotFoundException.
                update.OnFileDownloaded += (file, success, index, total) => reported[file.Path] = success;
                update.Update();

                Assert.True(reported["new.txt"]);
                Assert.True(reported["newer.txt"]);
                Assert.False(reported["..\\escape.txt"]);

                Assert.Equal("server new.txt", File.ReadAllText(Path.Combine(local, "new.txt")));
                // A downloaded file takes the server's write time, not the time it was downloaded.
                Assert.Equal(ServerTime, File.GetLastWriteTime(Path.Combine(local, "new.txt")));
                Assert.Equal("server newer.txt", File.ReadAllText(Path.Combine(local, "newer.txt")));
                Assert.Equal(ServerTime, File.GetLastWriteTime(Path.Combine(local, "newer.txt")));
                Assert.Equal("current copy", File.ReadAllText(Path.Combine(local, "same.txt")));
                Assert.False(File.Exists(Path.Combine(root, "escape.txt")));

                // Any exception type is accepted, as long as the wrong key stops the update.
                Assert.ThrowsAny<Exception>(() => new UpdateService(new UpdateService.UpdateStartInfo(Application, "wrong key", exe, "")).Update());
            }
            finally
            {
                // The server's folder goes with the stand-in script's temporary folder.
                Directory.Delete(root, true);
            }
        }
    }
}
