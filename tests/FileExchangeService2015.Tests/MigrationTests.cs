/*
 * Checks the move of a legacy settings.xml into the exchange service. With a key the service
 * accepts, the file is consumed and the key is appended to the FEKey setting. Its send and receive
 * rows then arrive as SEND and RECEIVE settings with a 30000 ms sweep interval. With an unknown
 * key, MigrateSettings reports false and the file keeps every row and the key. Each test works in
 * a fresh temporary folder made the current directory, which is restored and deleted in finally.
 */
using System;
using System.IO;
using Xunit;

namespace FileExchangeService2015.Tests
{
    public class MigrationTests
    {
        public MigrationTests()
        {
            // xUnit builds a new instance for each test, so the configuration is applied before
            // every test method.
            TestConfiguration.Use();
        }

        [Fact]
        public void LegacySettingsFileMovesToTheExchangeService()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string previous = Environment.CurrentDirectory;
            try
            {
                // The legacy file is read from the current directory; a key is already listed, as
                // a controller for it is what runs the migration.
                Environment.CurrentDirectory = folder;
                Settings.SetSetting("FEKey", "KEY-ALPHA", true);
                File.WriteAllText("settings.xml",
                    "<settings><sendsettings><setting type=\"INVOICE\" path=\"C:\\out\" /></sendsettings>"
                    + "<receivesettings><setting type=\"ORDER\" path=\"C:\\in\" /></receivesettings>"
                    + "<securitysettings><key>KEY-GAMMA</key></securitysettings></settings>");

                Assert.True(Migration.Settings.MigrateSettings());

                Assert.False(File.Exists("settings.xml"));
                // The migrated key goes after the key already listed, with a comma between them.
                Assert.Equal("KEY-ALPHA,KEY-GAMMA", Settings.GetSetting("FEKey"));
                TransferSettings migrated = new FileExchangeService().LoadTransferSetting("KEY-GAMMA");
                FES.TransferSetting send = Assert.Single(migrated.SendSettings);
                // The XML holds no interval, so 30000 is the value that the migration fills in.
                Assert.Equal(("SEND", @"C:\out", "INVOICE", 30000), (send.Mode, send.Path, send.MessageType, send.SweepIntervalMS));
                FES.TransferSetting receive = Assert.Single(migrated.ReceiveSettings);
                Assert.Equal(("RECEIVE", @"C:\in", "ORDER", 30000), (receive.Mode, receive.Path, receive.MessageType, receive.SweepIntervalMS));
            }
            finally
            {
                // The current directory is restored before the delete, because Windows refuses to
                // delete a folder that is some process's current directory.
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FoldersTheServiceRejectsStayInTheLegacyFile()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string previous = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = folder;
                File.WriteAllText("settings.xml",
                    "<settings><sendsettings><setting type=\"INVOICE\" path=\"C:\\out\" /></sendsettings>"
                    + "<receivesettings><setting type=\"ORDER\" path=\"C:\\in\" /></receivesettings>"
                    + "<securitysettings><key>KEY-UNKNOWN</key></securitysettings></settings>");

                Assert.False(Migration.Settings.MigrateSettings());

                // Parsing the file again proves it is still whole and readable after the failed
                // attempt.
                Migration.Settings kept = Migration.Settings.FromXml(File.ReadAllText("settings.xml"));
                Assert.Equal(@"C:\out", Assert.Single(kept.SendSettings.SettingsList).Path);
                Assert.Equal(@"C:\in", Assert.Single(kept.ReceiveSettings.SettingsList).Path);
                Assert.Equal("KEY-UNKNOWN", kept.SecuritySetting.FEKey);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
