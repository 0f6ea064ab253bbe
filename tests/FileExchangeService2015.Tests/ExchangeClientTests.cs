using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FileExchangeService2015.Tests
{
    /// <summary>
    /// The program's exchange client against the exchange service stand-in (stubs/).
    /// </summary>
    public class ExchangeClientTests
    {
        private readonly FileExchangeService service = new FileExchangeService();

        [Fact]
        public void KeyIsValidatedAndNamesItsAccount()
        {
            Assert.True(service.ValidateSecurityKey("KEY-ALPHA") > 0);
            Assert.Equal("Alpha Logistics", service.GetAccountNameFromFEKey("KEY-ALPHA"));
            // Assert.Equal compares the sequence in order, so this also pins the order of the type
            // lines in the data file.
            Assert.Equal(new[] { "INVOICE", "ORDER", "DESADV" }, service.MessageTypes_Get("KEY-ALPHA"));

            Assert.Equal(0, service.ValidateSecurityKey("KEY-UNKNOWN"));
            Assert.Equal("", service.GetAccountNameFromFEKey("KEY-UNKNOWN"));
            // An unknown key is answered by the two lookups, with 0 and "", but any other
            // operation is refused and the client throws.
            Assert.ThrowsAny<Exception>(() => service.MessageTypes_Get("KEY-UNKNOWN"));
        }

        [Fact]
        public void SentFileIsOfferedToAnotherKeyUntilMarkedDownloaded()
        {
            FES.TransferSetting setting = new FES.TransferSetting { MessageType = "TYPE-" + Guid.NewGuid().ToString("N") };
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // All 256 byte values are included, so any damage in the base64 or MTOM round trip
                // would change the downloaded bytes.
                byte[] content = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
                string path = Path.Combine(folder, "order 1.dat");
                File.WriteAllBytes(path, content);

                Assert.True(service.SendFileToServer("KEY-ALPHA", setting, new FileInfo(path)));

                // KEY-BETA is offered the file because it is not the sender; KEY-ALPHA would not
                // see its own upload.
                int id = Assert.Single(service.GetFilesFromServer("KEY-BETA", setting).FileToClientId);
                FES.FileDownload file = service.DownloadFileFromServer("KEY-BETA", setting, id);
                Assert.Equal("order 1.dat", file.FileName);
                Assert.Equal(content, file.Binary);

                service.MarkFileAsDownloaded("KEY-BETA", setting, id);
                // FileToClientId can come back null when nothing is offered, hence the fallback to
                // an empty array.
                Assert.Empty(service.GetFilesFromServer("KEY-BETA", setting).FileToClientId ?? new int[0]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TransferSettingIsStoredUpdatedListedAndDeleted()
        {
            FES.TransferSetting setting = service.UpdateTransferSetting("KEY-BETA", new FES.TransferSetting
            {
                Mode = "SEND", Path = @"C:\out", MessageType = "INVOICE", SweepIntervalMS = 30000, MinimumFileAgeMS = 5000
            });
            Assert.True(setting.Id > 0);

            // A row saves the same setting again on every edit, under the Id it was given.
            int id = setting.Id;
            setting.Path = @"C:\out2";
            Assert.Equal(id, service.UpdateTransferSetting("KEY-BETA", setting).Id);

            TransferSettings loaded = service.LoadTransferSetting("KEY-BETA");
            FES.TransferSetting stored = Assert.Single(loaded.SendSettings, s => s.Id == id);
            Assert.Equal(@"C:\out2", stored.Path);
            Assert.Equal("INVOICE", stored.MessageType);
            Assert.Equal(30000, stored.SweepIntervalMS);
            Assert.Equal(5000, stored.MinimumFileAgeMS);
            // Mode "SEND" places the setting only among the send settings.
            Assert.DoesNotContain(loaded.ReceiveSettings, s => s.Id == id);

            Assert.True(service.DeleteTransferSetting("KEY-BETA", stored));
            Assert.DoesNotContain(service.LoadTransferSetting("KEY-BETA").SendSettings, s => s.Id == id);
            // Deleting again matches nothing, so the service answers false.
            Assert.False(service.DeleteTransferSetting("KEY-BETA", stored));
        }
    }
}
