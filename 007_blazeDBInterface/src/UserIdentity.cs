/*
 * Maps a row of dbo.UserIdentity: a user with an identity-column Id, a 36-character uuid and an
 * optional nickname. It also holds the sets of teams the user owns, their team memberships, their
 * contest points and their log rows. Each set is keyed on the child side by this Id, through
 * OwnerID for teams and UIID for the others. Attach and detach callbacks set or clear each child's
 * UserIdentity reference, and Team's setter shows how the child side updates its key and this set
 * in turn.
 */
namespace blazeDBInterface
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.UserIdentity")]
	public partial class UserIdentity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private string _uuid;
		
		private string _nickname;
		
		/// <summary>
		/// Holds teams whose OwnerID equals this Id. Team.UserIdentity adds and removes itself here
		/// when a team changes owner.
		/// </summary>
		private EntitySet<Team> _Teams;
		
		private EntitySet<TeamMember> _TeamMembers;
		
		private EntitySet<UserPointsForContest> _UserPointsForContests;
		
		private EntitySet<Log> _Logs;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnuuidChanging(string value);
    partial void OnuuidChanged();
    partial void OnnicknameChanging(string value);
    partial void OnnicknameChanged();
    #endregion
		
		public UserIdentity()
		{
			this._Teams = new EntitySet<Team>(new Action<Team>(this.attach_Teams), new Action<Team>(this.detach_Teams));
			this._TeamMembers = new EntitySet<TeamMember>(new Action<TeamMember>(this.attach_TeamMembers), new Action<TeamMember>(this.detach_TeamMembers));
			this._UserPointsForContests = new EntitySet<UserPointsForContest>(new Action<UserPointsForContest>(this.attach_UserPointsForContests), new Action<UserPointsForContest>(this.detach_UserPointsForContests));
			this._Logs = new EntitySet<Log>(new Action<Log>(this.attach_Logs), new Action<Log>(this.detach_Logs));
			OnCreated();
		}
		
		/// <summary>
		/// The database assigns this value, and AutoSync.OnInsert copies it back after
		/// SubmitChanges. Before the insert it is 0, so a Team assigned this user at that point
		/// copies OwnerID 0.
		/// </summary>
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
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
		
		/// <summary>
		/// NChar(36) is fixed width, so shorter strings come back from the database padded with
		/// spaces to 36 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uuid", DbType="NChar(36) NOT NULL", CanBeNull=false)]
		public string uuid
		{
			get
			{
				return this._uuid;
			}
			set
			{
				if ((this._uuid != value))
				{
					this.OnuuidChanging(value);
					this.SendPropertyChanging();
					this._uuid = value;
					this.SendPropertyChanged("uuid");
					this.OnuuidChanged();
				}
			}
		}
		
		/// <summary>
		/// Unlike uuid, this column allows NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_nickname", DbType="VarChar(36)")]
		public string nickname
		{
			get
			{
				return this._nickname;
			}
			set
			{
				if ((this._nickname != value))
				{
					this.OnnicknameChanging(value);
					this.SendPropertyChanging();
					this._nickname = value;
					this.SendPropertyChanged("nickname");
					this.OnnicknameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserIdentity_Team", Storage="_Teams", ThisKey="Id", OtherKey="OwnerID")]
		public EntitySet<Team> Teams
		{
			get
			{
				return this._Teams;
			}
			set
			{
				// Replaces the set's contents through Assign, so the callbacks below run for the
				// teams that are added or removed.
				this._Teams.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserIdentity_TeamMember", Storage="_TeamMembers", ThisKey="Id", OtherKey="UIID")]
		public EntitySet<TeamMember> TeamMembers
		{
			get
			{
				return this._TeamMembers;
			}
			set
			{
				this._TeamMembers.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserIdentity_UserPointsForContest", Storage="_UserPointsForContests", ThisKey="Id", OtherKey="UIID")]
		public EntitySet<UserPointsForContest> UserPointsForContests
		{
			get
			{
				return this._UserPointsForContests;
			}
			set
			{
				this._UserPointsForContests.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserIdentity_Log", Storage="_Logs", ThisKey="Id", OtherKey="UIID")]
		public EntitySet<Log> Logs
		{
			get
			{
				return this._Logs;
			}
			set
			{
				this._Logs.Assign(value);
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
		/// Adding a Team to Teams runs this method through Team.UserIdentity, which sets the team's
		/// OwnerID to this Id. Removing a team runs detach_Teams, which sets its owner to null and
		/// its OwnerID to 0.
		/// </summary>
		private void attach_Teams(Team entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = this;
		}
		
		private void detach_Teams(Team entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = null;
		}
		
		/// <summary>
		/// The remaining pairs work the same way for memberships, contest points and logs, each
		/// through the child's UserIdentity property.
		/// </summary>
		private void attach_TeamMembers(TeamMember entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = this;
		}
		
		private void detach_TeamMembers(TeamMember entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = null;
		}
		
		private void attach_UserPointsForContests(UserPointsForContest entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = this;
		}
		
		private void detach_UserPointsForContests(UserPointsForContest entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = null;
		}
		
		private void attach_Logs(Log entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = this;
		}
		
		private void detach_Logs(Log entity)
		{
			this.SendPropertyChanging();
			entity.UserIdentity = null;
		}
	}
}
#pragma warning restore 1591
