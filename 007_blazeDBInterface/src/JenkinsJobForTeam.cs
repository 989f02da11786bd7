/*
 * Maps one row of dbo.JenkinsJobForTeam to an object that LINQ to SQL can track and save. Each
 * column setter ignores a value equal to the current one. Otherwise it runs the partial Changing
 * hook, raises PropertyChanging, writes the field, raises PropertyChanged and runs the Changed
 * hook. The TeamId key and the Team reference are kept in step: assigning Team rewrites TeamId and
 * moves this row between the teams' JenkinsJobForTeams collections, and once Team holds a value
 * TeamId cannot be set on its own.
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
	/// A Jenkins job a team subscribes to; its builds are logged for the team.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.JenkinsJobForTeam")]
	public partial class JenkinsJobForTeam : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared args object with an empty property name serves every PropertyChanging raise,
		/// so a listener learns only that something on this row is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _TeamId;
		
		private string _Url;
		
		private EntityRef<Team> _Team;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnTeamIdChanging(int value);
    partial void OnTeamIdChanged();
    partial void OnUrlChanging(string value);
    partial void OnUrlChanged();
    #endregion
		
		public JenkinsJobForTeam()
		{
			// A default EntityRef has nothing loaded or assigned, which keeps TeamId settable on a
			// new object until Team is touched.
			this._Team = default(EntityRef<Team>);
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
					// Changing the key alone would leave the loaded Team pointing at another row,
					// so the setter throws; assign Team instead, which updates TeamId itself.
					if (this._Team.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnTeamIdChanging(value);
					this.SendPropertyChanging();
					this._TeamId = value;
					this.SendPropertyChanged("TeamId");
					this.OnTeamIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Url", DbType="VarChar(MAX) NOT NULL", CanBeNull=false)]
		public string Url
		{
			get
			{
				return this._Url;
			}
			set
			{
				if ((this._Url != value))
				{
					this.OnUrlChanging(value);
					this.SendPropertyChanging();
					this._Url = value;
					this.SendPropertyChanged("Url");
					this.OnUrlChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Team_JenkinsJobForTeam", Storage="_Team", ThisKey="TeamId", OtherKey="Id", IsForeignKey=true)]
		public Team Team
		{
			get
			{
				return this._Team.Entity;
			}
			set
			{
				Team previousValue = this._Team.Entity;
				// Also runs when the value is the same but nothing was loaded or assigned yet, so
				// assigning null to a fresh object still records an assignment and sets TeamId to
				// 0.
				if (((previousValue != value) 
							|| (this._Team.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the old team's collection is updated, so
						// during that removal this row no longer points at the old team.
						this._Team.Entity = null;
						previousValue.JenkinsJobForTeams.Remove(this);
					}
					this._Team.Entity = value;
					if ((value != null))
					{
						value.JenkinsJobForTeams.Add(this);
						// Moving from team 3 to team 7 removes this row from team 3's collection,
						// adds it to team 7's and turns TeamId from 3 into 7; only "Team" is
						// announced, and the TeamId hooks do not run.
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
