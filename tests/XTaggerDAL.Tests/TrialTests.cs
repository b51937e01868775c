/*
 * Tests the trial and serial checks of DataAccess on a fresh data file: a new file is in its trial
 * with no serial, a stored file backdated past thirty days ends the trial, and storing a serial
 * restores it.
 */
using System;
using Xunit;
using XTagger.DAL;

namespace XTagger.DAL.Tests
{
    public class TrialTests : CatalogueTest
    {
        [Fact]
        public void NewDataFileStartsATrialOfThirtyDaysOnTheExpectedVersion()
        {
            Assert.Equal(30, DataAccess.Instance.TrialDayLeft());
            Assert.False(DataAccess.Instance.IsVersionInValid());
            Assert.Equal(DataFileVersionResult.match, DataAccess.Instance.TestDBVersion());
            Assert.Equal(string.Empty, DataAccess.Instance.GetSerial());
        }

        [Fact]
        public void TrialEndsThirtyDaysAfterTheOldestFileUnlessASerialIsStored()
        {
            FileMetaSystemInfo file = Manager.Instance.TryGetFile(CreateFile("old.txt"));
            // Backdating a stored file forty days puts it past the thirty-day trial, so the test
            // expects a negative day count and IsVersionInValid to be true.
            file.CreationDateTime = DateTime.Now.AddDays(-40);
            file.Save();
            Assert.True(DataAccess.Instance.IsVersionInValid());
            Assert.True(DataAccess.Instance.TrialDayLeft() < 0);

            Assert.True(DataAccess.Instance.InsertSerial("test-serial"));
            // Once a serial is stored, the test expects 99 days whatever the file dates.
            Assert.Equal(99, DataAccess.Instance.TrialDayLeft());
            Assert.False(DataAccess.Instance.IsVersionInValid());
        }
    }
}
