/*
 * Maps the blazeDB database for LINQ to SQL through a DataContext subclass. Its properties expose
 * one Table<T> per mapped entity or view type, and its methods call stored procedures by name.
 * Constructors without a mapping argument use one static AttributeMappingSource, so the mapping
 * comes from the entity classes' Table, Column and Association attributes. Each constructor ends
 * by calling the OnCreated hook. Queries built on the Table properties run when enumerated;
 * procedure methods execute at once and return their rows as ISingleResult sequences.
 */
namespace blazeDBInterface {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Reflection;
	using System.Linq.Expressions;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="blazeDB")]
	public partial class BlazeDBDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// Shared by every context built with a constructor that takes no mapping source, so all of
		/// them read the same attribute mapping.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    #region Extensibility Method Definitions
    /// <summary>
    /// If no other part of this partial class implements this hook, the calls to it do nothing.
    /// </summary>
    partial void OnCreated();
    #endregion
		
		/// <summary>
		/// Uses a fixed built-in connection string; the other constructors let callers supply a
		/// connection string or an existing IDbConnection instead.
		/// </summary>
		public BlazeDBDataContext() : 
				base(@"Data Source=dbserver.example\sqlinstance;Initial Catalog=blazeDB;Persist Security Info=True;User ID=dbuser", mappingSource)
		{
			OnCreated();
		}
		
		public BlazeDBDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public BlazeDBDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// The mappingSource parameter hides the static field, so this overload and the next one
		/// use the caller's mapping rather than the shared attribute mapping.
		/// </summary>
		public BlazeDBDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public BlazeDBDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// Each table property asks the base context for the table of its row type. A query built
		/// on it goes to the database only when it is enumerated.
		/// </summary>
		public System.Data.Linq.Table<UserIdentity> UserIdentities
		{
			get
			{
				return this.GetTable<UserIdentity>();
			}
		}
		
		public System.Data.Linq.Table<EventClassification> EventClassifications
		{
			get
			{
				return this.GetTable<EventClassification>();
			}
		}
		
		public System.Data.Linq.Table<EventClassifiedViewL1> EventClassifiedViewL1s
		{
			get
			{
				return this.GetTable<EventClassifiedViewL1>();
			}
		}
		
		public System.Data.Linq.Table<Team> Teams
		{
			get
			{
				return this.GetTable<Team>();
			}
		}
		
		public System.Data.Linq.Table<TeamMember> TeamMembers
		{
			get
			{
				return this.GetTable<TeamMember>();
			}
		}
		
		public System.Data.Linq.Table<ContestList> ContestLists
		{
			get
			{
				return this.GetTable<ContestList>();
			}
		}
		
		/// <summary>
		/// Besides being queryable here, LeaderboardQueryResult and UserPointsForContestQueryResult
		/// are the row types that the stored procedure methods below return.
		/// </summary>
		public System.Data.Linq.Table<LeaderboardQueryResult> LeaderboardQueryResults
		{
			get
			{
				return this.GetTable<LeaderboardQueryResult>();
			}
		}
		
		public System.Data.Linq.Table<UserPointsForContest> UserPointsForContests
		{
			get
			{
				return this.GetTable<UserPointsForContest>();
			}
		}
		
		public System.Data.Linq.Table<UserPointsForContestQueryResult> UserPointsForContestQueryResults
		{
			get
			{
				return this.GetTable<UserPointsForContestQueryResult>();
			}
		}
		
		public System.Data.Linq.Table<JenkinsServerForTeam> JenkinsServerForTeams
		{
			get
			{
				return this.GetTable<JenkinsServerForTeam>();
			}
		}
		
		public System.Data.Linq.Table<JenkinsJobForTeam> JenkinsJobForTeams
		{
			get
			{
				return this.GetTable<JenkinsJobForTeam>();
			}
		}
		
		public System.Data.Linq.Table<WorkItemQuerySpecification> WorkItemQuerySpecifications
		{
			get
			{
				return this.GetTable<WorkItemQuerySpecification>();
			}
		}
		
		public System.Data.Linq.Table<Log> Logs
		{
			get
			{
				return this.GetTable<Log>();
			}
		}
		
		public System.Data.Linq.Table<TeamLog> TeamLogs
		{
			get
			{
				return this.GetTable<TeamLog>();
			}
		}
		
		public System.Data.Linq.Table<TeamPointsForContest> TeamPointsForContests
		{
			get
			{
				return this.GetTable<TeamPointsForContest>();
			}
		}
		
		/// <summary>
		/// ExecuteMethodCall reads this method's FunctionAttribute and ParameterAttribute metadata
		/// to build the procedure call. The MethodInfo passed must therefore be this very method,
		/// and the argument list must follow its parameters.
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.LeaderboardForContestProc")]
		public ISingleResult<LeaderboardQueryResult> LeaderboardForContestProc([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contestID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), contestID);
			// The declared return type tells LINQ to SQL to materialise the result set as
			// LeaderboardQueryResult rows. The ISingleResult can be enumerated only once.
			return ((ISingleResult<LeaderboardQueryResult>)(result.ReturnValue));
		}
		
		/// <summary>
		/// The team name is sent as VarChar(50) together with the contest id.
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.LeaderboardForTeamAndContestProc")]
		public ISingleResult<LeaderboardQueryResult> LeaderboardForTeamAndContestProc([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="VarChar(50)")] string teamName, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contestID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), teamName, contestID);
			return ((ISingleResult<LeaderboardQueryResult>)(result.ReturnValue));
		}
		
		/// <summary>
		/// This method and the next two take a user id and a contest id and return
		/// UserPointsForContestQueryResult rows; they differ only in the procedure they name.
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.UserPointsForContestProc")]
		public ISingleResult<UserPointsForContestQueryResult> UserPointsForContestProc([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> uiid, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contestID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), uiid, contestID);
			return ((ISingleResult<UserPointsForContestQueryResult>)(result.ReturnValue));
		}
		
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.LeaderboardUserPointsForContest")]
		public ISingleResult<UserPointsForContestQueryResult> LeaderboardUserPointsForContest([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> uiid, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contestID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), uiid, contestID);
			return ((ISingleResult<UserPointsForContestQueryResult>)(result.ReturnValue));
		}
		
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.UserPointsForContestPointsRepoRecoveryProc")]
		public ISingleResult<UserPointsForContestQueryResult> UserPointsForContestPointsRepoRecoveryProc([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> uiid, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contestID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), uiid, contestID);
			return ((ISingleResult<UserPointsForContestQueryResult>)(result.ReturnValue));
		}
		
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.LeaderboardForTeamsProc")]
		public ISingleResult<LeaderboardQueryResult> LeaderboardForTeamsProc([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contestID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), contestID);
			return ((ISingleResult<LeaderboardQueryResult>)(result.ReturnValue));
		}
		
		/// <summary>
		/// Returns LeaderboardQueryResult rows like the other leaderboard procedures, but takes a
		/// team name, a contest and a command key.
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.TopCommandsForLeadersProc")]
		public ISingleResult<LeaderboardQueryResult> TopCommandsForLeadersProc([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="VarChar(50)")] string teamName, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contest, [global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> commandKey)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), teamName, contest, commandKey);
			return ((ISingleResult<LeaderboardQueryResult>)(result.ReturnValue));
		}
		
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.LeaderboardForJenkinsProc")]
		public ISingleResult<LeaderboardQueryResult> LeaderboardForJenkinsProc([global::System.Data.Linq.Mapping.ParameterAttribute(DbType="Int")] System.Nullable<int> contestID)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), contestID);
			return ((ISingleResult<LeaderboardQueryResult>)(result.ReturnValue));
		}
	}
}
#pragma warning restore 1591
