using System;
using System.IO;
using Xunit;

namespace FileExchangeService2015.Tests
{
    public class MigrationTests
    {
        public MigrationTests()
        {
            TestConfiguration.Use();
        }

        [Fact]
        public void LegacySettingsFileMovesToTheExchangeService()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string previous = Environment.CurrentDirectory;
            try
            {
                // The legacy file is read from the current directory.
                Environment.CurrentDirectory = folder;
                File.WriteAllText("settings.xml",
                    "<settings><sendsettings><setting type=\"INVOICE\" path=\"C:\\out\" /></sendsettings>"
                    + "<receivesettings><setting type=\"ORDER\" path=\"C:\\in\" /></receivesettings>"
                    + "<securitysettings><key>KEY-GAMMA</key></securitysettings></settings>");

                Assert.True(Migration.Settings.MigrateSettings());

                Assert.False(File.Exists("settings.xml"));
                Assert.Equal("KEY-GAMMA", Settings.GetSetting("FEKey"));
                TransferSettings migrated = new FileExchangeService().LoadTransferSetting("KEY-GAMMA");
                FES.TransferSetting send = Assert.Single(migrated.SendSettings);
                Assert.Equal(("SEND", @"C:\out", "INVOICE", 30000), (send.Mode, send.Path, send.MessageType, send.SweepIntervalMS));
                FES.TransferSetting receive = Assert.Single(migrated.ReceiveSettings);
                Assert.Equal(("RECEIVE", @"C:\in", "ORDER", 30000), (receive.Mode, receive.Path, receive.MessageType, receive.SweepIntervalMS));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
