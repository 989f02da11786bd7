/*
 * Keeps the list of contests in memory and decides where it comes from. Initialize takes the
 * database rows when ConfigurationFileIsStale says so and rewrites the XML file from them;
 * otherwise it reads the file. A failed or empty load leaves the built-in single default contest
 * in place and returns false. GetCurrentContest and IsValidContest then test contests against the
 * current UTC time, with the begin date inclusive and the end date exclusive.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace blazeDBInterface
{
    using System.Xml.Linq;

    public class ContestListViewModel : PersistedDatabaseTable
    {
        /// <summary>
        /// Starts as the one-entry default list and is replaced only by a non-empty load, so
        /// readers see whichever list is current.
        /// </summary>
        public List<ContestList> contestListData;

        public ContestListViewModel()
        {
            contestListData = DefaultContests;
        }

        public override bool Initialize(String connectionString, String fileName)
        {
            AssembleFilePath(fileName);
            bool success = true;
            List<ContestList> LoadedData = null;
            if (connectionString != null && configurationFilePath != null)
            {
                if (ConfigurationFileIsStale())
                {
                    LoadedData = LoadFromDB(connectionString);
                    // An empty result is treated as a failed load and the cache is used instead,
                    // so an existing file is not overwritten by an empty list.
                    if (LoadedData != null && LoadedData.Count > 0)
                    {
                        SaveToFile(configurationFilePath, LoadedData);
                    }
                    else
                    {
                        LoadedData = LoadFromFile(configurationFilePath);
                    }
                }
                else
                {
                    LoadedData = LoadFromFile(configurationFilePath);
                }
            }
            // Worked case: with a null connection string nothing is loaded, so success becomes
            // false and contestListData keeps the default contest.
            if (LoadedData != null && LoadedData.Count() > 0)
            {
                contestListData = LoadedData;
            }
            else
            {
                success = false;
            }
            return success;
        }

        public ContestList GetCurrentContest()
        {
            DateTime today = DateTime.UtcNow;
            // The dates are nullable, so a contest with a null begin or end date never matches and
            // the default contest never counts as running.
            IEnumerable<ContestList> currentContest = contestListData.Where(c => c.BeginDate <= today && c.EndDate > today);
            // When nothing spans now, the last contest in the list is returned instead, so the
            // default list yields its single entry and an empty list yields null. Among several
            // running contests the last one wins.
            return ((currentContest == null || !currentContest.Any()) ? contestListData.LastOrDefault() : currentContest.LastOrDefault());
        }

        public bool IsValidContest(ContestList aContest)
        {
            DateTime today = DateTime.UtcNow;
            // A null contest throws, and null dates make the result false.
            return (aContest.BeginDate <= today && aContest.EndDate > today);
        }
        // this table uses competition start date and competition end date as keys so no AppIDs are stored, just the current competition.  Pinned competitions are to use a link table

        #region private methods
        private List<ContestList> LoadFromDB(String connectionString)
        {
            List<ContestList> data = new List<ContestList>();
            try
            {
                using (blazeDBConnectionContext localDCC = new blazeDBConnectionContext(connectionString))
                {
                    data.AddRange(localDCC.blazeDBConnection.ContestLists); // exception thrown if connectionString is corrupt

                }
            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                PersistedDatabaseTable.PersistedDatabaseTableErrorLog4Net.Error("SQL exception seen", sqlEx);
                // null, not an empty list, marks a SQL failure; other exception types are not
                // caught here and leave the method.
                data = null;
            }
            return data;
        }

        private List<ContestList> LoadFromFile(String filePath)
        {
            IEnumerable<ContestList> contests = null;
            try
            {
                // XDocument.Load runs here inside the try, but rows become ContestList objects
                // only when ToList enumerates the query below. ContestRec elements are matched at
                // any depth.
                contests = from row in XDocument.Load(filePath).Descendants("ContestRec")
                    select new ContestList(row);
            }
            catch (System.Xml.XmlException xmlEx)
            {
                PersistedDatabaseTable.PersistedDatabaseTableErrorLog4Net.Error("ContestList file format error, " + xmlEx);
                contests = null;
            }
            catch (System.IO.IOException)
            {
                // A missing file lands here too, since file-not-found errors derive from
                // IOException.
                Console.WriteLine("Error reading file in ContestList" + filePath);
                contests = null;
            }
            if (contests != null)
            {
                return contests.ToList();
            }
            return null;
        }


        private bool SaveToFile(String filePath, List<ContestList> DatatoSave)
        {
            bool success = false;
            if (filePath != null)
            {
                XDocument document = new XDocument(new XDeclaration("1.0", "UTF-8", null));

                XElement contestListElement = new XElement("ContestList");
                foreach (ContestList c in DatatoSave)
                {
                    contestListElement.Add(c.ToXElement());
                }
                document.Add(contestListElement);
                try
                {
                    // Only IOException is caught; on it success stays false.
                    document.Save(filePath);
                    success = true;
                }
                catch (System.IO.IOException IOEx)
                {
                    PersistedDatabaseTable.PersistedDatabaseTableErrorLog4Net.Error("Error Saving XML File for ContestList table", IOEx);
                }

            }
            return success;
        }
        #endregion private methods

        private List<ContestList> DefaultContests
        {
            get
            {
                // A fresh list is built on each read, so changes to contestListData never alter
                // the defaults. Its null dates keep it out of GetCurrentContest's running set.
                return new List<ContestList>() { 
                    new ContestList {
                        Id = 1,
                        Contest = "Current", 
                        LevelNumber = 1,
                        BeginDate = null, 
                        EndDate = null,
                        ContestViewName = "[dbo].[CurrentLeaderboardView]"
                    } 
                };
            }
        }
    }
}
