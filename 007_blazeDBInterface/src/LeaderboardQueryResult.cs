namespace blazeDBInterface
{
	using System.Data.Linq.Mapping;
	using System;

	/// <summary>
	/// One row of a leaderboard: the leaderboard procedures return it, and so does
	/// LeaderboardViewsQuery.DoQuery. In the team and Jenkins boards the nickname is the team's name.
	/// </summary>
	public partial class LeaderboardQueryResult
	{
		
		private string _nickname;
		
		private System.Nullable<int> _Points;
		
		public LeaderboardQueryResult()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_nickname", DbType="VarChar(50)")]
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
					this._nickname = value;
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
				if ((this._Points != value))
				{
					this._Points = value;
				}
			}
		}
	}
	
	/// <summary>
	/// The row of the user-points procedures: a user's points for one contest.
	/// </summary>
	public partial class UserPointsForContestQueryResult
	{
		
		private System.Nullable<int> _Points;
		
		public UserPointsForContestQueryResult()
		{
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
				if ((this._Points != value))
				{
					this._Points = value;
				}
			}
		}
	}
}
