using System.IO;
using Xunit;

namespace FileExchangeService2015.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void IsLockedWhileAnotherHandleHoldsTheFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                FileInfo file = new FileInfo(path);
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.True(file.IsLocked());
                }
                Assert.False(file.IsLocked());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
