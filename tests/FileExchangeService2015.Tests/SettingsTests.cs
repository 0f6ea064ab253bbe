/*
 * These tests drive the static Settings store through a comma-separated key list, an export and
 * import round trip, and a save that first fails and later succeeds. Each test's constructor calls
 * TestConfiguration.Use before any Settings call, so all three tests share one fresh configuration
 * file. Settings state lasts across tests in a run, so each test sets its own keys before checking
 * them.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace FileExchangeService2015.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            // Use returns at once after its first call, so it is cheap to repeat here, and every
            // test reaches the same file.
            TestConfiguration.Use();
        }

        [Fact]
        public void FEKeyListAddsEachKeyOnceAndRemovesIt()
        {
            // The list is cleared first, so values from an earlier test cannot show up in the
            // joined result.
            Settings.SetSetting("FEKey", "", true);

            // As frmConfiguration stores a validated key, twice for the same key.
            Settings.AddSettingArray("FEKey", "KEY-A", ',', true);
            Settings.AddSettingArray("FEKey", "KEY-B", ',', true);
            // Adding KEY-A a second time leaves the list unchanged: the value stays "KEY-A,KEY-B"
            // in insertion order.
            Settings.AddSettingArray("FEKey", "KEY-A", ',', true);
            Assert.Equal("KEY-A,KEY-B", Settings.GetSetting("FEKey"));

            // As frmServiceGUI removes the selected exchange.
            Settings.RemoveSettingArray("FEKey", "KEY-A", ',', true);
            Assert.Equal("KEY-B", Settings.GetSetting("FEKey"));
            Settings.RemoveSettingArray("FEKey", "KEY-B", ',', true);
            // Removing the last item must leave an empty string with no leftover separator.
            Assert.Equal("", Settings.GetSetting("FEKey"));
        }

        [Fact]
        public void ExportedSettingsImportBack()
        {
            Settings.SetSetting("ExportA", "1", true);
            Settings.SetSetting("ExportB", "two", true);
            string exported = Settings.GetSettings();
            // An exported line is the key, a tab, then the value, and lines are split on '\n'.
            Assert.Contains("ExportA\t1", exported.Split('\n'));

            Settings.SetSetting("ExportA", "changed", true);
            Settings.SetSetting("ExportB", "changed", true);
            // Importing the earlier text has to overwrite both values changed just above.
            Settings.StoreSettings(exported);

            Assert.Equal("1", Settings.GetSetting("ExportA"));
            Assert.Equal("two", Settings.GetSetting("ExportB"));
            Assert.Contains("ExportA\t1", Settings.GetSettings().Split('\n'));
        }

        [Fact]
        public void AChangeIsSavedOnceTheFileCanBeWrittenAgain()
        {
            Settings.SetSetting("SavedLater", "before", true);
            // A folder in the file's place makes the first saves fail, as a locked file does.
            File.Delete(TestConfiguration.FilePath);
            Directory.CreateDirectory(TestConfiguration.FilePath);
            // The folder is removed after about 300 ms, so the SetSetting call below can only pass
            // if the save keeps retrying at least that long.
            Thread release = new Thread(() => { Thread.Sleep(300); Directory.Delete(TestConfiguration.FilePath); });
            release.Start();

            Settings.SetSetting("SavedLater", "after", true);
            release.Join();

            Assert.Contains("SavedLater\tafter", Settings.GetSettings().Split('\n'));
        }
    }
}
