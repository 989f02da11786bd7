/*
 * Maps one row of dbo.UserPointsForContest for LINQ to SQL: a user's points in one contest plus
 * the time they were last updated. UIID is a foreign key paired with the UserIdentity reference.
 * Assigning UserIdentity moves the row between users' UserPointsForContests collections and
 * rewrites UIID, and UIID cannot be set by itself once the reference has a value. ContestID has no
 * reference and is a plain column. Every setter ignores an equal value and otherwise raises
 * PropertyChanging before the field write and PropertyChanged after, with the partial hooks around
 * them.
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

	/// <summary>
	/// A user's points for one contest, with the write time of the log they were last taken from.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.UserPointsForContest")]
	public partial class UserPointsForContest : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _UIID;
		
		private int _ContestID;
		
		/// <summary>
		/// Nullable, so a row can hold no points at all, which is distinct from holding 0.
		/// </summary>
		private System.Nullable<int> _Points;
		
		/// <summary>
		/// Nullable as well; null means no update time has been recorded for this row.
		/// </summary>
		private System.Nullable<System.DateTime> _LastUpdatedDate;
		
		private EntityRef<UserIdentity> _UserIdentity;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnUIIDChanging(int value);
    partial void OnUIIDChanged();
    partial void OnContestIDChanging(int value);
    partial void OnContestIDChanged();
    partial void OnPointsChanging(System.Nullable<int> value);
    partial void OnPointsChanged();
    partial void OnLastUpdatedDateChanging(System.Nullable<System.DateTime> value);
    partial void OnLastUpdatedDateChanged();
    #endregion
		
		public UserPointsForContest()
		{
			this._UserIdentity = default(EntityRef<UserIdentity>);
			OnCreated();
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UIID", DbType="Int NOT NULL")]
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
					// Once UserIdentity is loaded or assigned, a direct UIID change would
					// contradict it, so this throws; assign UserIdentity to move the row to
					// another user.
					if (this._UserIdentity.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnUIIDChanging(value);
					this.SendPropertyChanging();
					this._UIID = value;
					this.SendPropertyChanged("UIID");
					this.OnUIIDChanged();
				}
			}
		}
		
		/// <summary>
		/// ContestID has no association on this class, so its setter has no reference to check and
		/// accepts any value, including one no contest row has.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ContestID", DbType="Int NOT NULL")]
		public int ContestID
		{
			get
			{
				return this._ContestID;
			}
			set
			{
				// Equal values are skipped, so rewriting the same contest raises no events and
				// does not mark the row as changed.
				if ((this._ContestID != value))
				{
					this.OnContestIDChanging(value);
					this.SendPropertyChanging();
					this._ContestID = value;
					this.SendPropertyChanged("ContestID");
					this.OnContestIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Points", DbType="Int")]
		public System.Nullable<int> Points
		{
			get
			{
				return this._Points;
			}
			set
			{
				// Nullable comparison: null against 0 counts as a change, so setting 0 on a row
				// whose points are null raises both events.
				if ((this._Points != value))
				{
					this.OnPointsChanging(value);
					this.SendPropertyChanging();
					this._Points = value;
					this.SendPropertyChanged("Points");
					this.OnPointsChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastUpdatedDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastUpdatedDate
		{
			get
			{
				return this._LastUpdatedDate;
			}
			set
			{
				if ((this._LastUpdatedDate != value))
				{
					this.OnLastUpdatedDateChanging(value);
					this.SendPropertyChanging();
					this._LastUpdatedDate = value;
					this.SendPropertyChanged("LastUpdatedDate");
					this.OnLastUpdatedDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserIdentity_UserPointsForContest", Storage="_UserIdentity", ThisKey="UIID", OtherKey="Id", IsForeignKey=true)]
		public UserIdentity UserIdentity
		{
			get
			{
				return this._UserIdentity.Entity;
			}
			set
			{
				UserIdentity previousValue = this._UserIdentity.Entity;
				// The first assignment proceeds even when it matches the current value, so a fresh
				// row given null records that assignment and keeps UIID at 0.
				if (((previousValue != value) 
							|| (this._UserIdentity.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the old user's collection is updated, so
						// that removal sees a row no longer pointing at the old user.
						this._UserIdentity.Entity = null;
						previousValue.UserPointsForContests.Remove(this);
					}
					this._UserIdentity.Entity = value;
					if ((value != null))
					{
						value.UserPointsForContests.Add(this);
						// Moving the row from user 5 to user 8 takes it out of user 5's
						// UserPointsForContests, adds it to user 8's and changes UIID from 5 to 8;
						// "UIID" itself is not announced.
						this._UIID = value.Id;
					}
					else
					{
						this._UIID = default(int);
					}
					this.SendPropertyChanged("UserIdentity");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised only when someone has subscribed; with no listeners the setters just write the
		/// field.
		/// </summary>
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
