/*
 * Represents one six-field, comma-separated line of the blaze log. Writing an entry publishes its
 * fields as log4net context properties and logs an empty message, so the appender's pattern layout
 * builds the line from TimeStamp, blazeUUID, EventName, TypeName, ArtifactReference and Class1.
 * Reading splits such a line back into the same fields. The uuid goes to log4net's process-wide
 * global context, while the other fields go to the calling thread's context, so ToLog must run on
 * the thread that does the logging.
 */
namespace LogFileControl
{
    using System;
    using log4net;
    using log4net.Core;
    using log4net.Layout;
    using log4net.Appender;
    using log4net.Repository.Hierarchy;

    [Serializable]
    public class BlazeFileLogEntry
    {
        private string _uuid;

        public string uuid
        {
            get
            {
                return _uuid;
            }

            set
            {
                // A null or empty value is ignored, so the earlier _uuid and the global property
                // both keep their values.
                if (String.IsNullOrEmpty(value))
                {
                }
                else
                {
                    _uuid = value;
                    // GlobalContext is shared by every thread and logger, so this value fills the
                    // blazeUUID column of every later line, from any entry, until another
                    // non-empty uuid is set.
                    GlobalContext.Properties["blazeUUID"] = _uuid;
                }
            }
        }

        public string EventName { set; get; }
        public string TypeName { set; get; }
        public string ArtifactReference { set; get; }
        public string Class1 { set; get; }

        /// <summary>
        /// A field rather than a property, so the line constructor can pass it to DateTime.TryParse
        /// as an out argument.
        /// </summary>
        public DateTime EventDate;

        // "," is the comma-delimited boundary
        protected const char fieldDelimiter = ',';


        public BlazeFileLogEntry()
        { }

        // constructor
        public BlazeFileLogEntry(DateTime eventDate, string EventName, string TypeName,  string ArtifactReference ,string Class1)
        {
            this.EventName = EventName; 
            this.TypeName = TypeName;
            this.ArtifactReference = ArtifactReference;
            this.Class1 = Class1;
            EventDate = eventDate;

        }

        // constructor
        public BlazeFileLogEntry(string LogLine)
        {
            if (LogLine != null)
            {
                string[] stringArray = LogLine.Split(fieldDelimiter);

                // A line with fewer than six fields or an unparsable first field leaves every
                // member at its default: EventDate is DateTime.MinValue and the strings are null.
                // Fields after the sixth are ignored, so "2020-01-02 03:04:05Z,id,Ev,Ty,Ref,C1,x"
                // fills all six and drops "x".
                if ((stringArray.Length >= 6) && (DateTime.TryParse(stringArray[0], out this.EventDate)) )
                {
                    // Set on the field, not the property, so reading a line (a team log's holds the
                    // team id here) leaves the global "blazeUUID" the loggers write untouched.
                    _uuid = stringArray[1];
                    EventName = stringArray[2];
                    TypeName = stringArray[3];
                    ArtifactReference = stringArray[4];
                    Class1 = stringArray[5];
                }
            }
        }

        /// <summary>
        /// The thread properties stay set after the call returns, so any later record on this
        /// thread reuses them until they are overwritten.
        /// </summary>
        public void ToLog(BlazeFileLogger logger)
        {
            // Converted to UTC and written with the "u" format, for example 2020-01-02 03:04:05Z,
            // which DateTime.TryParse can read back.
            ThreadContext.Properties["TimeStamp"] = this.EventDate.ToUniversalTime().ToString("u");
            ThreadContext.Properties["EventName"] = this.EventName;
            ThreadContext.Properties["TypeName"] = this.TypeName;
            ThreadContext.Properties["ArtifactReference"] = this.ArtifactReference;
            ThreadContext.Properties["Class1"] = this.Class1;

            if (null != logger)
            {
                // The pattern has no %message, so the empty text adds nothing; the line comes
                // entirely from the properties.
                logger.Info("");
            }
        }

        /// <summary>
        /// Each get builds a new layout whose ActivateOptions has not yet been called, with the
        /// same pattern that BlazeFileLogger sets on its appender.
        /// </summary>
        public PatternLayout EntryPatternLayout
        {
            get
            {
                return new PatternLayout
                {
                    ConversionPattern = "%property{TimeStamp},%property{blazeUUID},%property{EventName},%property{TypeName},%property{ArtifactReference},%property{Class1}%newline"
                };
            }
      
        }  // end of Entry pattern layout

      
    } 

}
