using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using blazeDBInterface;

namespace Blaze.Tests
{
    /// <summary>
    /// Data the tests share with the program.
    /// </summary>
    internal static class TestData
    {
        private static readonly Lazy<string> classificationCache = new Lazy<string>(WriteClassificationCacheOnce);

        /// <summary>
        /// The Configuration folder beside the assemblies, where the program keeps its files.
        /// </summary>
        public static string ConfigurationFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration"); }
        }

        public static string RepositoryRoot
        {
            get
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "Blaze.sln")))
                {
                    root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                }
                return root;
            }
        }

        /// <summary>
        /// Writes the event classification cache (Configuration/blazeClassificationInfo.xml) with
        /// the schema's seed rows, as the connector saves them after a database load. The
        /// connector is a process-wide singleton, so every test sees this one table whichever
        /// loads it first.
        /// </summary>
        public static string WriteClassificationCache()
        {
            return classificationCache.Value;
        }

        private static string WriteClassificationCacheOnce()
        {
            string schema = File.ReadAllText(Path.Combine(RepositoryRoot, "007_blazeDBInterface", "Database", "blazeDB.sql"));
            string seeds = schema.Substring(schema.IndexOf("INSERT INTO [dbo].[EventClassification]", StringComparison.Ordinal));
            seeds = seeds.Substring(0, seeds.IndexOf("\nGO", StringComparison.Ordinal));
            var rows = Regex.Matches(seeds, @"\('([^']*)', '([^']*)', (\d+), (\d+)\)").Cast<Match>().Select(m => new EventClassification
            {
                EventName = m.Groups[1].Value,
                Classification = m.Groups[2].Value,
                ClassificationLevel = int.Parse(m.Groups[3].Value),
                Points = int.Parse(m.Groups[4].Value)
            }.ToXElement());
            Directory.CreateDirectory(ConfigurationFolder);
            string path = Path.Combine(ConfigurationFolder, "blazeClassificationInfo.xml");
            new XElement("EventClassification", rows).Save(path);
            return path;
        }
    }
}
