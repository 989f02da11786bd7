/*
 * Tests the contest list's XML cache and the points repository using files alone, with no database
 * behind them. Each test writes its own uniquely named files, so no state passes between tests
 * through them.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BlazeDataInterface;
using blazeDBInterface;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// The database layer's own rules, with no database: the contest cache and the points repository.
    /// </summary>
    public class DataLayerTests
    {
        [Fact]
        public void ContestsComeFromTheirXmlCacheAndTheOneOpenTodayIsCurrent()
        {
            // A unique name keeps this cache apart from the others written to the shared
            // configuration folder.
            string fileName = "ContestList-" + Guid.NewGuid().ToString("N") + ".xml";
            new XElement("ContestList",
                new ContestList { Id = 7, Contest = "Past", LevelNumber = 1, BeginDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2021, 1, 1) }.ToXElement(),
                new ContestList { Id = 8, Contest = "Open", LevelNumber = 2, BeginDate = DateTime.UtcNow.AddDays(-1), EndDate = DateTime.UtcNow.AddDays(30) }.ToXElement(),
                new ContestList { Id = 9, Contest = "Undated", LevelNumber = 1 }.ToXElement())
                .Save(Path.Combine(TestData.ConfigurationFolder, fileName));
            // The connection string below points at port 1 with a one-second timeout. Initialize
            // can therefore succeed only by reading the cache just written.
            var contests = new ContestListViewModel();

            // A fresh cache is read without asking the database.
            Assert.True(contests.Initialize("Data Source=127.0.0.1,1;Connect Timeout=1", fileName));

            // Contests keep the file's order, and a contest written without dates reads back with
            // null dates.
            Assert.Equal(new[] { 7, 8, 9 }, contests.contestListData.Select(c => c.Id));
            Assert.Null(contests.contestListData[2].BeginDate);
            // Only "Open" has a window around the present time; "Past" has already ended, so it is
            // not valid.
            Assert.Equal("Open", contests.GetCurrentContest().Contest);
            Assert.False(contests.IsValidContest(contests.contestListData[0]));
        }

        [Fact]
        public void RepositoryKeepsPointsAcrossSaveAndLoadAndMergesAVanishedLogIntoTheAggregate()
        {
            // Both files must exist, because loading reports each stored file that is missing from
            // disk.
            string folder = TestFolders.NewFolder();
            string log = Path.Combine(folder, "blazetemp 2026-12-13 10.00.00.log");
            string aggregate = Path.Combine(folder, "aggregatedata_16.csv");
            File.WriteAllText(log, "");
            File.WriteAllText(aggregate, "");
            var saved = new LogStatisticsRepository();
            // Points are kept per file and per key: the log holds 5 under key 1 and 3 under key 2,
            // and the aggregate holds 7 under key 1.
            saved.SetPoints(log, 1, 5);
            saved.SetPoints(log, 2, 3);
            saved.SetPoints(aggregate, 1, 7);
            saved.Save(Path.Combine(folder, "LogStatisticsRepository.xml"));

            var loaded = new LogStatisticsRepository();
            Assert.Empty(loaded.LoadFromFile(Path.Combine(folder, "LogStatisticsRepository.xml")));
            Assert.Equal(5, loaded.GetPoints(log, 1));
            // Without a file, GetPoints sums the key over all files: 5 + 7 = 12.
            Assert.Equal(12, loaded.GetPoints(1));

            File.Delete(log);
            // Once the log is deleted, a fresh load reports it as missing.
            Assert.Equal(new[] { log }, new LogStatisticsRepository().LoadFromFile(Path.Combine(folder, "LogStatisticsRepository.xml")).Distinct());
            // Merging adds the log's points into the aggregate key by key: 7 + 5 = 12 under key 1
            // and 0 + 3 = 3 under key 2. The log is left at 0 and the total stays 12.
            loaded.MergePoints(log, aggregate);
            Assert.Equal(12, loaded.GetPoints(aggregate, 1));
            Assert.Equal(3, loaded.GetPoints(aggregate, 2));
            Assert.Equal(0, loaded.GetPoints(log, 1));
            Assert.Equal(12, loaded.GetPoints(1));
        }
    }
}
