/*
 * Pins the output of ToRelativeTimeSpan for each range, including negative spans, and checks that
 * IsLocked follows an exclusive handle being opened and closed.
 */
using System;
using System.IO;
using Xunit;

namespace FileExchangeService2015.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void RelativeTimeSpanNamesEachBand()
        {
            Assert.Equal("1 second", TimeSpan.FromSeconds(1).ToRelativeTimeSpan());
            Assert.Equal("5 seconds", TimeSpan.FromSeconds(5).ToRelativeTimeSpan());
            // 90 seconds reads as "1 minute", so partial units are dropped rather than rounded up.
            Assert.Equal("1 minute", TimeSpan.FromSeconds(90).ToRelativeTimeSpan());
            Assert.Equal("10 minutes", TimeSpan.FromMinutes(10).ToRelativeTimeSpan());
            Assert.Equal("1 hour", TimeSpan.FromMinutes(60).ToRelativeTimeSpan());
            Assert.Equal("5 hours", TimeSpan.FromHours(5).ToRelativeTimeSpan());
            // 30 hours still reads as "24 hours", not "1 day"; whole days appear further out, as
            // "3 days" shows.
            Assert.Equal("24 hours", TimeSpan.FromHours(30).ToRelativeTimeSpan());
            Assert.Equal("3 days", TimeSpan.FromDays(3).ToRelativeTimeSpan());
            Assert.Equal("2 months", TimeSpan.FromDays(75).ToRelativeTimeSpan());
            Assert.Equal("2 years", TimeSpan.FromDays(800).ToRelativeTimeSpan());

            // Negative spans keep the same units with a leading minus sign.
            Assert.Equal("-5 seconds", TimeSpan.FromSeconds(-5).ToRelativeTimeSpan());
            Assert.Equal("-2 months", TimeSpan.FromDays(-75).ToRelativeTimeSpan());
        }

        [Fact]
        public void IsLockedWhileAnotherHandleHoldsTheFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                FileInfo file = new FileInfo(path);
                // FileShare.None makes every other open of the file fail while this handle lives,
                // which is the state IsLocked must detect.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.True(file.IsLocked());
                }
                // Once the handle is disposed, the same check must report the file as free.
                Assert.False(file.IsLocked());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
