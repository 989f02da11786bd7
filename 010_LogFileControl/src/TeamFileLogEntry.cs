/*
 * Models one line of a team log with five comma-separated fields. ToLog puts the fields into the
 * calling thread's log4net context and writes an empty record through TeamFileLogger, whose layout
 * uses PatternString. The string constructor parses such a line back, and IsMatch compares an
 * entry's timestamp.
 */
using System;
using log4net;
using log4net.Config;
using log4net.Layout;
using log4net.Core;

using log4net.Repository.Hierarchy;
using log4net.Appender;


namespace LogFileControl
{
    [Serializable]
    public class TeamFileLogEntry
    {

        public TeamFileLogEntry()
        { }

        public TeamFileLogEntry(string entry)
        {
            if (entry != null)
            {
                // With a count of 5, the fifth piece keeps all remaining text, so EventData may
                // contain commas: "t,team,art,ev,a,b" gives EventData "a,b".
                string[] stringArray = entry.Split(_fieldDelimiter, MaxNumberOfCommaDelimitedFieldsToSeparate);

                DateTime dateValue;
                // Fewer than five pieces or an unparsable date leave every property at its
                // default.
                if (stringArray.Length >= MaxNumberOfCommaDelimitedFieldsToSeparate && DateTime.TryParse(stringArray[0], out dateValue))
                {
                    this.Timestamp = dateValue;
                    TeamId = stringArray[1];
                    ArtifactId = stringArray[2];
                    EventName = stringArray[3];
                    EventData = stringArray[4];
                }
            }
        }

        public bool IsMatch(DateTime timestamp)
        {
            // DateTime equality compares ticks exactly. Since ToLog writes only whole seconds, an
            // entry read from a file matches only a timestamp with no fractional second.
            if (timestamp.Equals(this.Timestamp))
            {
                return true;
            }
            return false;
        }

        public static string PatternString
        {
            get
            {
                return @"%property{Timestamp},%property{TeamId},%property{ArtifactId},%property{EventName},%property{EventData}%newline";
            }
        }

        public DateTime Timestamp { get; set; }
        public string TeamId { get; set; }
        public string ArtifactId { get; set; }
        public string EventName { get; set; }
        public string EventData { get; set; }

        private const int MaxNumberOfCommaDelimitedFieldsToSeparate = 5;
        private readonly char[] _fieldDelimiter = new char[] { ',' };

        public void ToLog(TeamFileLogger fileLogger)
        {
            // Converted to UTC, the "u" format gives for example 2020-01-02 03:04:05Z, which the
            // line constructor can parse back.
            ThreadContext.Properties["Timestamp"] = Timestamp.ToUniversalTime().ToString("u");
            ThreadContext.Properties["TeamId"] = TeamId;
            ThreadContext.Properties["ArtifactId"] = ArtifactId;
            ThreadContext.Properties["EventName"] = EventName;
            ThreadContext.Properties["EventData"] = EventData;

            if (null != fileLogger)
            {
                // With a null logger the thread properties are still set, but no line is written.
                fileLogger.Info();
            }
        }

    }  // end of TeamFileLogEntry

}
