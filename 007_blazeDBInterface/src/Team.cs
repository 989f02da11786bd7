/*
 * Maps a row of dbo.Team and its relationships. A team has one owning UserIdentity through
 * OwnerID, plus child sets of team members, Jenkins servers, Jenkins jobs, team logs and team
 * contest points, all keyed on Team.Id. The constructor wires each EntitySet with attach and
 * detach callbacks: adding a child points its Team back at this team, and removing it clears that
 * link. The UserIdentity setter keeps the same consistency from the child side by updating the
 * owner's Teams set and copying its Id into OwnerID. Scalar setters follow the hook,
 * PropertyChanging, store, PropertyChanged sequence used for change tracking.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Team")]
	public partial class Team : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private string _TeamName;
		
		private int _OwnerID;
		
		private EntitySet<TeamMember> _TeamMembers;
		
		private EntitySet<JenkinsServerForTeam> _JenkinsServerForTeams;
		
		private EntitySet<JenkinsJobForTeam> _JenkinsJobForTeams;
		
		private EntitySet<TeamLog> _TeamLogs;
		
		private EntitySet<TeamPointsForContest> _TeamPointsForContests;
		
		/// <summary>
		/// Holds the owner entity. It starts as default, with nothing loaded or assigned, which is
		/// the state the OwnerID guard and the UserIdentity setter test.
		/// </summary>
		private EntityRef<UserIdentity> _UserIdentity;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnTeamNameChanging(string value);
    partial void OnTeamNameChanged();
    partial void OnOwnerIDChanging(int value);
    partial void OnOwnerIDChanged();
    #endregion
		
		public Team()
		{
			// Each set receives this team's attach and detach methods, which EntitySet calls when
			// an item is added or removed.
			this._TeamMembers = new EntitySet<TeamMember>(new Action<TeamMember>(this.attach_TeamMembers), new Action<TeamMember>(this.detach_TeamMembers));
			this._JenkinsServerForTeams = new EntitySet<JenkinsServerForTeam>(new Action<JenkinsServerForTeam>(this.attach_JenkinsServerForTeams), new Action<JenkinsServerForTeam>(this.detach_JenkinsServerForTeams));
			this._JenkinsJobForTeams = new EntitySet<JenkinsJobForTeam>(new Action<JenkinsJobForTeam>(this.attach_JenkinsJobForTeams), new Action<JenkinsJobForTeam>(this.detach_JenkinsJobForTeams));
			this._TeamLogs = new EntitySet<TeamLog>(new Action<TeamLog>(this.attach_TeamLogs), new Action<TeamLog>(this.detach_TeamLogs));
			this._TeamPointsForContests = new EntitySet<TeamPointsForContest>(new Action<TeamPointsForContest>(this.attach_TeamPointsForContests), new Action<TeamPointsForContest>(this.detach_TeamPointsForContests));
			this._UserIdentity = default(EntityRef<UserIdentity>);
			OnCreated();
		}
		
		/// <summary>
		/// Marked as database generated, so LINQ to SQL leaves it out of the INSERT and expects the
		/// database to supply it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", DbType="Int NOT NULL", IsPrimaryKey=true, IsDbGenerated=true)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TeamName", DbType="VarChar(50)")]
		public string TeamName
		{
			get
			{
				return this._TeamName;
			}
			set
			{
				if ((this._TeamName != value))
				{
					this.OnTeamNameChanging(value);
					this.SendPropertyChanging();
					this._TeamName = value;
					this.SendPropertyChanged("TeamName");
					this.OnTeamNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OwnerID", DbType="Int NOT NULL")]
		public int OwnerID
		{
			get
			{
				return this._OwnerID;
			}
			set
			{
				if ((this._OwnerID != value))
				{
					// Once the owner entity is loaded or assigned, OwnerID can change only by
					// assigning UserIdentity, which keeps the key and the reference from
					// disagreeing. For example, after team.UserIdentity = u, setting team.OwnerID
					// = 5 throws unless 5 is already the current value.
					if (this._UserIdentity.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnOwnerIDChanging(value);
					this.SendPropertyChanging();
					this._OwnerID = value;
					this.SendPropertyChanged("OwnerID");
					this.OnOwnerIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_TeamMember", Storage="_TeamMembers", ThisKey="Id", OtherKey="TeamID")]
		public EntitySet<TeamMember> TeamMembers
		{
			get
			{
				return this._TeamMembers;
			}
			set
			{
				// Assign replaces the set's contents rather than the EntitySet instance, so the
				// attach and detach callbacks stay in place.
				this._TeamMembers.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_JenkinsServerForTeam", Storage="_JenkinsServerForTeams", ThisKey="Id", OtherKey="TeamId")]
		public EntitySet<JenkinsServerForTeam> JenkinsServerForTeams
		{
			get
			{
				return this._JenkinsServerForTeams;
			}
			set
			{
				this._JenkinsServerForTeams.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_JenkinsJobForTeam", Storage="_JenkinsJobForTeams", ThisKey="Id", OtherKey="TeamId")]
		public EntitySet<JenkinsJobForTeam> JenkinsJobForTeams
		{
			get
			{
				return this._JenkinsJobForTeams;
			}
			set
			{
				this._JenkinsJobForTeams.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_TeamLog", Storage="_TeamLogs", ThisKey="Id", OtherKey="TeamId")]
		public EntitySet<TeamLog> TeamLogs
		{
			get
			{
				return this._TeamLogs;
			}
			set
			{
				this._TeamLogs.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_TeamPointsForContest", Storage="_TeamPointsForContests", ThisKey="Id", OtherKey="TeamId")]
		public EntitySet<TeamPointsForContest> TeamPointsForContests
		{
			get
			{
				return this._TeamPointsForContests;
			}
			set
			{
				this._TeamPointsForContests.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserIdentity_Team", Storage="_UserIdentity", ThisKey="OwnerID", OtherKey="Id", IsForeignKey=true)]
		public UserIdentity UserIdentity
		{
			get
			{
				return this._UserIdentity.Entity;
			}
			set
			{
				UserIdentity previousValue = this._UserIdentity.Entity;
				// Runs when the owner differs, and also when nothing is loaded yet, so even
				// assigning null marks the reference as assigned.
				if (((previousValue != value) 
							|| (this._UserIdentity.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// This side is cleared before removal from the old owner's Teams. That removal
					// calls the owner's detach_Teams, which sets this property to null again; the
					// early check then sees no change, and the recursion stops.
					if ((previousValue != null))
					{
						this._UserIdentity.Entity = null;
						previousValue.Teams.Remove(this);
					}
					this._UserIdentity.Entity = value;
					if ((value != null))
					{
						// The entity was stored just above, so when the new owner's attach_Teams
						// sets this property back to the same value, previousValue equals value
						// and the inner call does nothing.
						value.Teams.Add(this);
						// Writes the field directly, because the OwnerID setter's guard would
						// throw now that a reference is assigned. A null owner resets OwnerID to
						// 0.
						this._OwnerID = value.Id;
					}
					else
					{
						this._OwnerID = default(int);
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
		
		/// <summary>
		/// Every attach and detach pair raises PropertyChanging on this team, then points the
		/// child's Team at this team or at null. The child's own setter updates its key.
		/// </summary>
		private void attach_TeamMembers(TeamMember entity)
		{
			this.SendPropertyChanging();
			entity.Team = this;
		}
		
		private void detach_TeamMembers(TeamMember entity)
		{
			this.SendPropertyChanging();
			entity.Team = null;
		}
		
		private void attach_JenkinsServerForTeams(JenkinsServerForTeam entity)
		{
			this.SendPropertyChanging();
			entity.Team = this;
		}
		
		private void detach_JenkinsServerForTeams(JenkinsServerForTeam entity)
		{
			this.SendPropertyChanging();
			entity.Team = null;
		}
		
		private void attach_JenkinsJobForTeams(JenkinsJobForTeam entity)
		{
			this.SendPropertyChanging();
			entity.Team = this;
		}
		
		private void detach_JenkinsJobForTeams(JenkinsJobForTeam entity)
		{
			this.SendPropertyChanging();
			entity.Team = null;
		}
		
		private void attach_TeamLogs(TeamLog entity)
		{
			this.SendPropertyChanging();
			entity.Team = this;
		}
		
		private void detach_TeamLogs(TeamLog entity)
		{
			this.SendPropertyChanging();
			entity.Team = null;
		}
		
		private void attach_TeamPointsForContests(TeamPointsForContest entity)
		{
			this.SendPropertyChanging();
			entity.Team = this;
		}
		
		private void detach_TeamPointsForContests(TeamPointsForContest entity)
		{
			this.SendPropertyChanging();
			entity.Team = null;
		}
	}
}
#pragma warning restore 1591
