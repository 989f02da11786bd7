using System.Collections.Generic;
using System.Linq;

using DRAVEVIO.Commons.Mvvm;
using blazeDBInterface;

namespace DRAVEVIO.MainApp.ViewModel
{
	/// <summary>
	/// Jenkins Leaderboard View Model
	/// </summary>
    public sealed class JenkinsLeaderboardViewModel : ContentViewModel
    {
		/// <summary>
		/// Creates a new instance of the <see cref="JenkinsLeaderboardViewModel"/> class.
		/// </summary>
		public JenkinsLeaderboardViewModel() : base("Jenkins Leaderboard")
		{
		}

		private string contest;

		/// <summary>
		/// Gets the contest name.
		/// </summary>
		public string Contest
		{
			get { return contest; }
			private set
			{
				if (value != contest)
				{
					contest = value;
					OnPropertyChanged("Contest");
				}
			}
		}

		private IEnumerable<JenkinsLeaderboardEntry> standings;

		/// <summary>
		/// Gets the leaderboard.
		/// </summary>
		public IEnumerable<JenkinsLeaderboardEntry> Leaderboard
		{
			get { return standings; }
			private set
			{
				if (value != standings)
				{
					standings = value;
					OnPropertyChanged("Leaderboard");
				}
			}
		}

		/// <summary>
		/// Updates the view model with the specified information.
		/// </summary>
		/// <param name="contest">The contest name.</param>
		/// <param name="teams">The user's teams.</param>
		/// <param name="results">The leaderboard query results.</param>
		public void Update(string contest, IEnumerable<TeamMembership> teams, IEnumerable<LeaderboardQueryResult> results)
		{
			// A HashSet makes the membership test per row constant time; teams the user is not a
			// member of are filtered out here.
			ISet<string> myTeams = new HashSet<string>(from t in teams where t.IsMember select t.TeamName);

			// This query is deferred: it runs each time Leaderboard is enumerated, so results must
			// stay enumerable and myTeams is captured as of this call.
			var standings = from row in results.Select((result, index) => new { result, index })
							select new JenkinsLeaderboardEntry(
								isMember: myTeams.Contains(row.result.nickname) ? true : false,
								rank: row.index + 1,
								team: row.result.nickname,
								points: row.result.Points ?? 0
							);

			// Contest is set before Leaderboard so a view reacting to the leaderboard change
			// already sees the new contest name.
			Contest = contest;
			Leaderboard = standings;
		}

        /// <summary>
        /// A Jenkins leaderboard entry.
        /// </summary>
        public sealed class JenkinsLeaderboardEntry
        {
            /// <summary>
            /// Creates a new instace of the <see cref="JenkinsLeaderboardEntry"/> class.
            /// </summary>
            /// <param name="isMember">Whether this job is job of the current user's team.</param>
            /// <param name="rank">The rank.</param>
            /// <param name="team">The team.</param>
            /// <param name="points">The points.</param>
            public JenkinsLeaderboardEntry(bool isMember, int rank, string team, int points)
            {
                IsMember = isMember;
                Rank = rank;
                Team = team;
                Points = points;
            }

            /// <summary>
            /// Gets whether or not this job is job of the current user's team.
            /// </summary>
            public bool IsMember
            {
                get;
                private set;
            }
            /// <summary>
            /// Gets the rank.
            /// </summary>
            public int Rank
            {
                get;
                private set;
            }
            /// <summary>
            /// Gets the team.
            /// </summary>
            public string Team
            {
                get;
                private set;
            }
            /// <summary>
            /// Gets the points.
            /// </summary>
            public int Points
            {
                get;
                private set;
            }
        }
    }
}
