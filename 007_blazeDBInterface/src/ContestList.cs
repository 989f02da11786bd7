/*
 * Maps a contest row of dbo.ContestList for LINQ to SQL and converts it to and from an XML element
 * for a local cache. Each scalar setter raises PropertyChanging before a change and
 * PropertyChanged after it, with partial hooks around them, so a tracker sees edits. The
 * TeamPointsForContests set links the contest to its points rows, and its attach and detach
 * callbacks keep each child's back reference in step. Both constructors set up that set first; the
 * XML constructor then fills the backing fields directly, with no change events.
 */
namespace blazeDBInterface
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using System.Xml.Linq;

	/// <summary>
	/// A contest: the dates it is open and the classification level its points are scored by.
	/// The XML cache keeps one ContestRec element per contest.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ContestList")]
	public partial class ContestList : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name, passed with every PropertyChanging
		/// event, so no single property is named.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Set by the database on insert (AutoSync.OnInsert on Id); a new, unsaved contest holds 0.
		/// </summary>
		private int _Id;
		
		private string _Contest;
		
		private int _LevelNumber;
		
		private System.Nullable<System.DateTime> _BeginDate;
		
		private System.Nullable<System.DateTime> _EndDate;
		
		private string _ContestViewName;
		
		/// <summary>
		/// Holds the TeamPointsForContest rows whose ContestId equals this Id.
		/// </summary>
		private EntitySet<TeamPointsForContest> _TeamPointsForContests;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnContestChanging(string value);
    partial void OnContestChanged();
    partial void OnLevelNumberChanging(int value);
    partial void OnLevelNumberChanged();
    partial void OnBeginDateChanging(System.Nullable<System.DateTime> value);
    partial void OnBeginDateChanged();
    partial void OnEndDateChanging(System.Nullable<System.DateTime> value);
    partial void OnEndDateChanged();
    partial void OnContestViewNameChanging(string value);
    partial void OnContestViewNameChanged();
    #endregion
		
		public ContestList()
		{
			// Must run before any child is added, since the attach and detach callbacks keep each
			// child's ContestList reference in step.
			this._TeamPointsForContests = new EntitySet<TeamPointsForContest>(new Action<TeamPointsForContest>(this.attach_TeamPointsForContests), new Action<TeamPointsForContest>(this.detach_TeamPointsForContests));
			OnCreated();
		}
		
		/// <summary>
		/// Reads a ContestRec element written by ToXElement. A missing date element stays null.
		/// </summary>
		public ContestList(XElement contestRec) : this()
		{
			// Fields are set directly, so reading from XML raises no change events and runs no
			// hooks. The (int) conversion throws if Id or LevelNumber is missing or not a number;
			// the string and nullable conversions return null for a missing element.
			this._Id = (int)contestRec.Element("Id");
			this._Contest = (string)contestRec.Element("Contest");
			this._LevelNumber = (int)contestRec.Element("LevelNumber");
			this._BeginDate = (System.Nullable<System.DateTime>)contestRec.Element("BeginDate");
			this._EndDate = (System.Nullable<System.DateTime>)contestRec.Element("EndDate");
			this._ContestViewName = (string)contestRec.Element("ContestViewName");
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", DbType="Int NOT NULL IDENTITY", AutoSync=AutoSync.OnInsert, IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				// Assigning the value already held does nothing. Otherwise the order is hook,
				// PropertyChanging, store, PropertyChanged, hook, the same in each scalar setter.
				if ((this._Id != value))
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
		
		/// <summary>
		/// VarChar(50) describes the column only; the setter accepts any length.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Contest", DbType="VarChar(50)")]
		public string Contest
		{
			get
			{
				return this._Contest;
			}
			set
			{
				if ((this._Contest != value))
				{
					this.OnContestChanging(value);
					this.SendPropertyChanging();
					this._Contest = value;
					this.SendPropertyChanged("Contest");
					this.OnContestChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LevelNumber", DbType="Int NOT NULL")]
		public int LevelNumber
		{
			get
			{
				return this._LevelNumber;
			}
			set
			{
				if ((this._LevelNumber != value))
				{
					this.OnLevelNumberChanging(value);
					this.SendPropertyChanging();
					this._LevelNumber = value;
					this.SendPropertyChanged("LevelNumber");
					this.OnLevelNumberChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BeginDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> BeginDate
		{
			get
			{
				return this._BeginDate;
			}
			set
			{
				// In the nullable comparison, null to null counts as equal and raises nothing,
				// while null to a value counts as a change.
				if ((this._BeginDate != value))
				{
					this.OnBeginDateChanging(value);
					this.SendPropertyChanging();
					this._BeginDate = value;
					this.SendPropertyChanged("BeginDate");
					this.OnBeginDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EndDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> EndDate
		{
			get
			{
				return this._EndDate;
			}
			set
			{
				if ((this._EndDate != value))
				{
					this.OnEndDateChanging(value);
					this.SendPropertyChanging();
					this._EndDate = value;
					this.SendPropertyChanged("EndDate");
					this.OnEndDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ContestViewName", DbType="VarChar(150)")]
		public string ContestViewName
		{
			get
			{
				return this._ContestViewName;
			}
			set
			{
				if ((this._ContestViewName != value))
				{
					this.OnContestViewNameChanging(value);
					this.SendPropertyChanging();
					this._ContestViewName = value;
					this.SendPropertyChanged("ContestViewName");
					this.OnContestViewNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ContestList_TeamPointsForContest", Storage="_TeamPointsForContests", ThisKey="Id", OtherKey="ContestId")]
		public EntitySet<TeamPointsForContest> TeamPointsForContests
		{
			get
			{
				return this._TeamPointsForContests;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than the reference, so
				// the attach and detach callbacks stay wired.
				this._TeamPointsForContests.Assign(value);
			}
		}
		
		/// <summary>
		/// True when the contest is open at the given time, by the rule of
		/// ContestListViewModel.IsValidContest. A contest with a null date is never open.
		/// </summary>
		public bool IsValidContestByDate(DateTime date)
		{
			// BeginDate is inclusive and EndDate exclusive: a date equal to BeginDate is open, and
			// a date equal to EndDate is closed.
			return (this.BeginDate <= date && this.EndDate > date);
		}
		
		/// <summary>
		/// The ContestRec element of the XML cache. Null values are left out.
		/// </summary>
		public XElement ToXElement()
		{
			// XElement skips null content, so a null property leaves no child element and the
			// constructor reads it back as null; Id and LevelNumber are always written.
			return new XElement("ContestRec",
				new XElement("Id", this.Id),
				this.Contest == null ? null : new XElement("Contest", this.Contest),
				new XElement("LevelNumber", this.LevelNumber),
				this.BeginDate == null ? null : new XElement("BeginDate", this.BeginDate.Value),
				this.EndDate == null ? null : new XElement("EndDate", this.EndDate.Value),
				this.ContestViewName == null ? null : new XElement("ContestViewName", this.ContestViewName));
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				// Sent before the value changes, so a tracker can record the entity's state
				// beforehand.
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// A new args object for each event, naming the changed property.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void attach_TeamPointsForContests(TeamPointsForContest entity)
		{
			// Marks this contest as changing before the child's back reference is set to it.
			this.SendPropertyChanging();
			entity.ContestList = this;
		}
		
		private void detach_TeamPointsForContests(TeamPointsForContest entity)
		{
			this.SendPropertyChanging();
			// Detaching clears the child's back reference after announcing the change on this
			// contest.
			entity.ContestList = null;
		}
	}
}
