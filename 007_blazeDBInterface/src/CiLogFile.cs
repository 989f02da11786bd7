/*
 * Maps two tables for LINQ to SQL: stored WIQL query texts, and log rows tied to a user identity.
 * Every mapped setter ignores an unchanged value, and otherwise raises PropertyChanging, writes
 * the field, then raises PropertyChanged, which is the sequence LINQ to SQL's change tracking
 * relies on. Log reads its column widths once in a static constructor and truncates incoming
 * strings to them in its insertion constructor. Its UserIdentity association keeps the UIID key
 * and the parent's Logs collection in step. WorkItemQuerySpecification decodes its stored HTML
 * entities on request and builds a fresh query parameter dictionary each call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq.Expressions;
using System.Web;
using LogFileControl;
using DRAVEVIO.Commons.Jenkins.Data;

namespace blazeDBInterface
{
    /// <summary>
    /// Mapped to dbo.WorkItemQuerySpecification: a WIQL query text stored per team project, work
    /// item type and event name.
    /// </summary>
    [Table(Name = "dbo.WorkItemQuerySpecification")]
    [Serializable]
    public class WorkItemQuerySpecification : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One instance serves every setter, because PropertyChanging is raised with an empty
        /// property name rather than the name of the property being changed.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _TeamProjectName;

        private string _WorkItemType;

        private string _WiqlSpecification;

        private string _EventName;

        public WorkItemQuerySpecification()
        {
        }

        /// <summary>
        /// With AutoSync.OnInsert, LINQ to SQL reads the database-generated identity back into _Id
        /// after the insert, so a new object's Id stays 0 until SubmitChanges.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        // IsDbGenerated defines an autoid field on the database; db engine assigns the unique ID value right after awakening the object.
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // An equal value returns early, so reassigning the same value raises no
                // notifications.
                if ((this._Id != value))
                {
                    // Changing must fire before the field is written, because LINQ to SQL uses it
                    // to capture the original values it needs to build an update.
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_TeamProjectName", DbType = "VarChar(150) NOT NULL", CanBeNull = false)]
        public string TeamProjectName
        {
            get
            {
                return this._TeamProjectName;
            }
            set
            {
                if ((this._TeamProjectName != value))
                {
                    this.SendPropertyChanging();
                    this._TeamProjectName = value;
                    this.SendPropertyChanged("TeamProjectName");
                }
            }
        }

        [Column(Storage = "_WorkItemType", DbType = "VarChar(64) NOT NULL", CanBeNull = false)]
        public string WorkItemType
        {
            get
            {
                return this._WorkItemType;
            }
            set
            {
                if ((this._WorkItemType != value))
                {
                    this.SendPropertyChanging();
                    this._WorkItemType = value;
                    this.SendPropertyChanged("WorkItemType");
                }
            }
        }

        [Column(Storage = "_WiqlSpecification", DbType = "VarChar(MAX) NOT NULL", CanBeNull = false)]
        public string WiqlSpecification
        {
            get
            {
                return this._WiqlSpecification;
            }
            set
            {
                if ((this._WiqlSpecification != value))
                {
                    this.SendPropertyChanging();
                    this._WiqlSpecification = value;
                    this.SendPropertyChanged("WiqlSpecification");
                }
            }
        }

        [Column(Storage = "_EventName", DbType = "VarChar(150) NOT NULL", CanBeNull = false)]
        public string EventName
        {
            get
            {
                return this._EventName;
            }
            set
            {
                if ((this._EventName != value))
                {
                    this.SendPropertyChanging();
                    this._EventName = value;
                    this.SendPropertyChanged("EventName");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only when a handler is attached; LINQ to SQL attaches one to the entities it
        /// tracks.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// New args are built on each call because this event carries the property name, unlike the
        /// changing event.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Desanitizes the stored WIQL specification for transmission over rest protocol for TFS
        /// </summary>
        /// <returns>The expanded brackets / parens</returns>
        public string GetSanitizedWiqlSpecification()
        {
            // HtmlDecode turns stored entities such as &lt; and &amp; back into the characters
            // they stand for before the query is sent.
            StringWriter sw = new StringWriter();
            HttpUtility.HtmlDecode(this.WiqlSpecification, sw);
            // The decoded text was written into the StringWriter and is returned whole as one
            // string.
            return sw.ToString();
        }

        /// <summary>
        /// Sets up the query values
        /// </summary>
        /// <param name="timeStamp">The time stamp to store</param>
        /// <param name="projectName">The project name to store</param>
        public Dictionary<string, object> GetQueryParameters(DateTime timeStamp, string projectName)
        {
            // The parameter dictionary must be generated each time, and cannot be held in this type.
            return new Dictionary<string, object>()
            {
                {"project", projectName},
                {"timestamp", timeStamp}
            };
        }
    }

    #region log tables
    // Table definition attribute
    [Table(Name = "dbo.[Log]")]
    public class Log : AbstractLog, INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private long _Id;

        private DateTime _EventDate;

        private string _EventName;

        private string _TypeName;

        private string _ArtifactReference;

        private int _UIID;

        /// <summary>
        /// Parent user reference; it has no value until LINQ to SQL loads it or the UserIdentity
        /// property is assigned.
        /// </summary>
        private EntityRef<UserIdentity> _UserIdentity;

        /// <summary>
        /// Set once by the static constructor through AbstractLog.GetLengthProperty for the
        /// EventName property, and 0 until then.
        /// </summary>
        private static int EventNameLength;

        private static int TypeNameLength;

        /// <summary>
        /// Fixed rather than probed, even though ArtifactReference is mapped as VarChar(MAX); the
        /// insertion constructor cuts any longer incoming reference down to 8000 characters.
        /// </summary>
        private const int ArtifactReferenceLength = 8000;

        /// <summary>
        /// WARNING for field lengths: If the length of the ArtifactReference field is changed, code 
        /// must be included to truncate the field in the translator to achieve this.
        /// </summary>
        public Log()
        {
            this._UserIdentity = default(EntityRef<UserIdentity>);
        }

        /// <summary>
        /// Runs before any Log constructor, so the probed limits are in place before the insertion
        /// constructor truncates with them.
        /// </summary>
        static Log()
        {
            getLengthPropertiesOfLogTableFields();
        }

        /// <summary>
        /// Constructor for the insertion portion of the file-to-database process.
        /// </summary>
        public Log(int uiid, DateTime eventDate, string eventName, string typeName, string artifactReference)
        {
            // Values go through the property setters, but no change handler can be attached yet to
            // an object still under construction.
            EventDate = eventDate;
            EventName = TruncateToLength(eventName, EventNameLength);
            TypeName = TruncateToLength(typeName, TypeNameLength);
            ArtifactReference = TruncateToLength(artifactReference, ArtifactReferenceLength);
            // UIID is set directly rather than through UserIdentity; the entity reference is still
            // unassigned here, so the UIID setter's guard does not throw.
            UIID = uiid;
        }

        /// <summary>
        /// The probe instance only gives GetLengthProperty a Log object to inspect; it stays local
        /// and is never inserted.
        /// </summary>
        private static void getLengthPropertiesOfLogTableFields()
        {
            Log lengthProbe = new Log();
            EventNameLength = AbstractLog.GetLengthProperty(lengthProbe, "EventName");
            TypeNameLength = AbstractLog.GetLengthProperty(lengthProbe, "TypeName");
        }
        
        /// <summary>
        /// BigInt identity, hence long rather than the int used by WorkItemQuerySpecification.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        // IsDbGenerated defines an autoid field on the database; db engine assigns the unique ID value right after awakening the object.
        public long Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_EventDate", DbType = "DateTime NOT NULL")]
        public DateTime EventDate
        {
            get
            {
                return this._EventDate;
            }
            set
            {
                if ((this._EventDate != value))
                {
                    this.SendPropertyChanging();
                    this._EventDate = value;
                    this.SendPropertyChanged("EventDate");
                }
            }
        }

        [Column(Storage = "_EventName", DbType = "VarChar(150) NOT NULL", CanBeNull = false)]
        public string EventName
        {
            get
            {
                return this._EventName;
            }
            set
            {
                if ((this._EventName != value))
                {
                    this.SendPropertyChanging();
                    this._EventName = value;
                    this.SendPropertyChanged("EventName");
                }
            }
        }

        [Column(Storage = "_TypeName", DbType = "VarChar(50) NOT NULL", CanBeNull = false)]
        public string TypeName
        {
            get
            {
                return this._TypeName;
            }
            set
            {
                if ((this._TypeName != value))
                {
                    this.SendPropertyChanging();
                    this._TypeName = value;
                    this.SendPropertyChanged("TypeName");
                }
            }
        }

        /// <summary>
        /// The only text column here that allows null. The 8000-character limit is applied only in
        /// the insertion constructor, not in this setter.
        /// </summary>
        [Column(Storage = "_ArtifactReference", DbType = "VarChar(MAX)")]
        public string ArtifactReference
        {
            get
            {
                return this._ArtifactReference;
            }
            set
            {
                if ((this._ArtifactReference != value))
                {
                    this.SendPropertyChanging();
                    this._ArtifactReference = value;
                    this.SendPropertyChanged("ArtifactReference");
                }
            }
        }

        [Column(Storage = "_UIID", DbType = "Int NOT NULL")]
        public int UIID
        {
            get
            {
                return this._UIID;
            }
            set
            {
                if ((this._UIID != value))
                {
                    // Once a UserIdentity is loaded or assigned, the key may change only through
                    // the UserIdentity property. Changing UIID directly would let the key and the
                    // reference disagree, so LINQ to SQL's exception is thrown instead.
                    if (this._UserIdentity.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._UIID = value;
                    this.SendPropertyChanged("UIID");
                }
            }
        }

        /// <summary>
        /// UIID on this row matches Id on UserIdentity; the setter below keeps both sides in step
        /// in memory.
        /// </summary>
        [Association(Name = "UserIdentity_Log", Storage = "_UserIdentity", ThisKey = "UIID", OtherKey = "Id", IsForeignKey = true)]
        public UserIdentity UserIdentity
        {
            get
            {
                return this._UserIdentity.Entity;
            }
            set
            {
                UserIdentity previousValue = this._UserIdentity.Entity;
                // The update also proceeds when the value is unchanged but the reference was never
                // loaded or assigned, so a first assignment of null still marks the association as
                // set.
                if (((previousValue != value)
                            || (this._UserIdentity.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // Detach from the old parent's Logs before attaching to the new parent.
                    if ((previousValue != null))
                    {
                        this._UserIdentity.Entity = null;
                        previousValue.Logs.Remove(this);
                    }
                    this._UserIdentity.Entity = value;
                    if ((value != null))
                    {
                        value.Logs.Add(this);
                        // Writes the field, not UIID, because the reference now holds an assigned
                        // value and the UIID setter would throw.
                        this._UIID = value.Id;
                    }
                    else
                    {
                        // With no parent, the key falls back to 0.
                        this._UIID = default(int);
                    }
                    this.SendPropertyChanged("UserIdentity");
                }
            }
        }
        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    #endregion log tables

}
