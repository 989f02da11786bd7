/*
 * Maps one row of dbo.TeamMember, linking a user identity to a team through two foreign keys,
 * TeamID and UIID, for LINQ to SQL change tracking. Each key is paired with a reference: Team for
 * TeamID and UserIdentity for UIID. Each pair keeps the same rule. Assigning the reference moves
 * this row between the old and new parent's TeamMembers collections and rewrites the key, while
 * assigning the key directly throws once its reference holds a value. Every setter skips equal
 * values and otherwise raises PropertyChanging before the write and PropertyChanged after it.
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
	/// A user's membership of a team. The owner of a team is kept in Team.OwnerID instead.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TeamMember")]
	public partial class TeamMember : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Used for every PropertyChanging raise; the empty name tells listeners nothing about
		/// which of the columns is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _TeamID;
		
		private int _UIID;
		
		private EntityRef<Team> _Team;
		
		private EntityRef<UserIdentity> _UserIdentity;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnTeamIDChanging(int value);
    partial void OnTeamIDChanged();
    partial void OnUIIDChanging(int value);
    partial void OnUIIDChanged();
    #endregion
		
		public TeamMember()
		{
			this._Team = default(EntityRef<Team>);
			// Both references start with nothing loaded or assigned, so TeamID and UIID can be set
			// directly on a new member until Team or UserIdentity is touched.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TeamID", DbType="Int NOT NULL")]
		public int TeamID
		{
			get
			{
				return this._TeamID;
			}
			set
			{
				if ((this._TeamID != value))
				{
					// Guarded only by the Team reference; UIID has its own guard on UserIdentity,
					// so one key can stay settable while the other is locked.
					if (this._Team.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnTeamIDChanging(value);
					this.SendPropertyChanging();
					this._TeamID = value;
					this.SendPropertyChanged("TeamID");
					this.OnTeamIDChanged();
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
					// Once UserIdentity is present, a new UIID would point at a different user
					// than the reference does, so the setter throws instead.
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_TeamMember", Storage="_Team", ThisKey="TeamID", OtherKey="Id", IsForeignKey=true)]
		public Team Team
		{
			get
			{
				return this._Team.Entity;
			}
			set
			{
				Team previousValue = this._Team.Entity;
				// The first assignment goes through even when it equals the current value, because
				// nothing was loaded or assigned; assigning null to a new member then fixes TeamID
				// at 0.
				if (((previousValue != value) 
							|| (this._Team.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Clearing the reference before the removal means the old team's
						// collection drops a row that already points nowhere.
						this._Team.Entity = null;
						previousValue.TeamMembers.Remove(this);
					}
					this._Team.Entity = value;
					if ((value != null))
					{
						value.TeamMembers.Add(this);
						// Moving a member from team 4 to team 9 takes it out of team 4's
						// TeamMembers, puts it into team 9's and turns TeamID from 4 into 9; only
						// "Team" is announced.
						this._TeamID = value.Id;
					}
					else
					{
						this._TeamID = default(int);
					}
					this.SendPropertyChanged("Team");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserIdentity_TeamMember", Storage="_UserIdentity", ThisKey="UIID", OtherKey="Id", IsForeignKey=true)]
		public UserIdentity UserIdentity
		{
			get
			{
				return this._UserIdentity.Entity;
			}
			set
			{
				UserIdentity previousValue = this._UserIdentity.Entity;
				if (((previousValue != value) 
							|| (this._UserIdentity.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._UserIdentity.Entity = null;
						previousValue.TeamMembers.Remove(this);
					}
					this._UserIdentity.Entity = value;
					if ((value != null))
					{
						value.TeamMembers.Add(this);
						// The same row also joins the user's TeamMembers collection, so one
						// TeamMember is listed under both its team and its user.
						this._UIID = value.Id;
					}
					else
					{
						// Clearing UserIdentity sets UIID to 0, a value the NOT NULL column still
						// accepts.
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
}
