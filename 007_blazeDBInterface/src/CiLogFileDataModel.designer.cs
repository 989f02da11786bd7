namespace blazeDBInterface
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

    #region log tables
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TeamLog")]
	public class TeamLog : AbstractLog, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _Id;

        private Nullable<System.DateTime> _Timestamp;
		
		private Nullable<int> _TeamId;
		
		private string _ArtifactId;
		
		private string _EventName;
		
		private string _EventData;
		
		private EntityRef<Team> _Team;

        private static int EventNameLength;

        private static int ArtifactIdLength;

        private static int EventDataLength;

        private const int MaxVarCharLength = 2147483644;

        static TeamLog()
        {
            GetLengthPropertiesOfLogTableFields();
        }
		
		public TeamLog()
		{
			this._Team = default(EntityRef<Team>);
        }
        public TeamLog(LogFileControl.TeamFileLogEntry logFileEntry)
        {
            int teamId;
            if ((logFileEntry != null) && int.TryParse(logFileEntry.TeamId, out teamId))
            {
                this.Timestamp = logFileEntry.Timestamp;
                this.EventName = AbstractLog.TruncateToLength(logFileEntry.EventName, EventNameLength);
                this.EventData = AbstractLog.TruncateToLength(logFileEntry.EventData, EventDataLength);
                this.ArtifactId = AbstractLog.TruncateToLength(logFileEntry.ArtifactId, ArtifactIdLength);
                this.TeamId = teamId;
            }
        }

        private static void GetLengthPropertiesOfLogTableFields()
        {
            TeamLog lengthProbe = new TeamLog();
            EventNameLength = AbstractLog.GetLengthProperty(lengthProbe, "EventName");
            // VarChar(MAX) columns report no length; fall back to the maximum
            ArtifactIdLength = AbstractLog.GetLengthProperty(lengthProbe, "ArtifactId") == 0 ? MaxVarCharLength : AbstractLog.GetLengthProperty(lengthProbe, "ArtifactId");
            EventDataLength = AbstractLog.GetLengthProperty(lengthProbe, "EventData") == 0 ? MaxVarCharLength : AbstractLog.GetLengthProperty(lengthProbe, "EventData");
        }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="BigInt NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", DbType="DateTime")]
        public Nullable<System.DateTime> Timestamp
		{
			get
			{
				return this._Timestamp;
			}
			set
			{
                if ((this._Timestamp != value))
				{
                    this.SendPropertyChanging();
                    this._Timestamp = value;
                    this.SendPropertyChanged("Timestamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TeamId", DbType="Int")]
		public Nullable<int> TeamId
		{
			get
			{
				return this._TeamId;
			}
			set
			{
				if ((this._TeamId != value))
				{
					if (this._Team.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
                    this.SendPropertyChanging();
                    this._TeamId = value;
                    this.SendPropertyChanged("TeamId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArtifactId", DbType="VarChar(MAX) NOT NULL", CanBeNull=false)]
		public string ArtifactId
		{
			get
			{
				return this._ArtifactId;
			}
			set
			{
				if ((this._ArtifactId != value))
				{
                    this.SendPropertyChanging();
                    this._ArtifactId = value;
                    this.SendPropertyChanged("ArtifactId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventName", DbType="VarChar(150)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventData", DbType="VarChar(MAX) NOT NULL", CanBeNull=false)]
		public string EventData
		{
			get
			{
				return this._EventData;
			}
			set
			{
				if ((this._EventData != value))
				{
                    this.SendPropertyChanging();
                    this._EventData = value;
                    this.SendPropertyChanged("EventData");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_TeamLog", Storage="_Team", ThisKey="TeamId", OtherKey="Id", IsForeignKey=true)]
		public Team Team
		{
			get
			{
				return this._Team.Entity;
			}
			set
			{
                Team previousValue = this._Team.Entity;
				if (((previousValue != value) 
							|| (this._Team.HasLoadedOrAssignedValue == false)))
				{
                    this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Team.Entity = null;
						previousValue.TeamLogs.Remove(this);
					}
					this._Team.Entity = value;
					if ((value != null))
					{
						value.TeamLogs.Add(this);
						this._TeamId = value.Id;
					}
					else
					{
						this._TeamId = default(Nullable<int>);
					}
                    this.SendPropertyChanged("Team");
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
        public DRAVEVIO.Commons.Jenkins.Data.BuildEventData DecodeEventData(string eventData)
        {
            return System.Web.Helpers.Json.Decode<DRAVEVIO.Commons.Jenkins.Data.BuildEventData>(eventData);
		}
	}
	#endregion log tables

    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TeamPointsForContest")]
	public class TeamPointsForContest : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _ContestId;
		
		private int _TeamId;
		
		private int _Points;
		
		private Nullable<System.DateTime> _LastUpdatedDate;
		
		private EntityRef<ContestList> _ContestList;
		
		private EntityRef<Team> _Team;
		
		public TeamPointsForContest()
		{
			this._ContestList = default(EntityRef<ContestList>);
			this._Team = default(EntityRef<Team>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ContestId", DbType="Int NOT NULL")]
		public int ContestId
		{
			get
			{
				return this._ContestId;
			}
			set
			{
				if ((this._ContestId != value))
				{
					if (this._ContestList.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
                    this.SendPropertyChanging();
                    this._ContestId = value;
                    this.SendPropertyChanged("ContestId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TeamId", DbType="Int NOT NULL")]
		public int TeamId
		{
			get
			{
				return this._TeamId;
			}
			set
			{
				if ((this._TeamId != value))
				{
					if (this._Team.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
                    this.SendPropertyChanging();
                    this._TeamId = value;
                    this.SendPropertyChanged("TeamId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Points", DbType="Int NOT NULL")]
		public int Points
		{
			get
			{
				return this._Points;
			}
			set
			{
				if ((this._Points != value))
				{
                    this.SendPropertyChanging();
                    this._Points = value;
                    this.SendPropertyChanged("Points");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastUpdatedDate", DbType="DateTime")]
		public Nullable<System.DateTime> LastUpdatedDate
		{
			get
			{
				return this._LastUpdatedDate;
			}
			set
			{
				if ((this._LastUpdatedDate != value))
				{
                    this.SendPropertyChanging();
                    this._LastUpdatedDate = value;
                    this.SendPropertyChanged("LastUpdatedDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ContestList_TeamPointsForContest", Storage="_ContestList", ThisKey="ContestId", OtherKey="Id", IsForeignKey=true)]
		public ContestList ContestList
		{
			get
			{
				return this._ContestList.Entity;
			}
			set
			{
                ContestList previousValue = this._ContestList.Entity;
				if (((previousValue != value) 
							|| (this._ContestList.HasLoadedOrAssignedValue == false)))
				{
                    this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._ContestList.Entity = null;
						previousValue.TeamPointsForContests.Remove(this);
					}
					this._ContestList.Entity = value;
					if ((value != null))
					{
						value.TeamPointsForContests.Add(this);
						this._ContestId = value.Id;
					}
					else
					{
						this._ContestId = default(int);
					}
                    this.SendPropertyChanged("ContestList");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_TeamPointsForContest", Storage="_Team", ThisKey="TeamId", OtherKey="Id", IsForeignKey=true)]
		public Team Team
		{
			get
			{
				return this._Team.Entity;
			}
			set
			{
                Team previousValue = this._Team.Entity;
				if (((previousValue != value) 
							|| (this._Team.HasLoadedOrAssignedValue == false)))
				{
                    this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Team.Entity = null;
						previousValue.TeamPointsForContests.Remove(this);
					}
					this._Team.Entity = value;
					if ((value != null))
					{
						value.TeamPointsForContests.Add(this);
						this._TeamId = value.Id;
					}
					else
					{
						this._TeamId = default(int);
					}
                    this.SendPropertyChanged("Team");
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
}
