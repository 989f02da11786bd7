using System.Collections.Generic;
using System.Linq;

using DRAVEVIO.Commons.Mvvm;
using blazeDBInterface;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// Team Leaderboard View Model
    /// </summary>
    public sealed class TeamLeaderboardViewModel : ContentViewModel
    {
        /// <summary>
        /// Creates a new instance of the <see cref="TeamLeaderboardViewModel"/> class.
        /// </summary>
        public TeamLeaderboardViewModel() : base("Team Leaderboard")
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

        private IEnumerable<TeamLeaderboardEntry> standings;

        /// <summary>
        /// Gets the leaderboard.
        /// </summary>
        public IEnumerable<TeamLeaderboardEntry> Leaderboard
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
            // Only teams the user belongs to are kept; the set makes each row's membership check
            // constant time.
            ISet<string> myTeams = new HashSet<string>(from t in teams where t.IsMember select t.TeamName);

            // Deferred query: evaluated on each enumeration, capturing myTeams and results as
            // given to this call.
            var standings = from row in results.Select((result, index) => new { result, index })
                            select new TeamLeaderboardEntry(
                                isMember: myTeams.Contains(row.result.nickname) ? true : false,
                                rank: row.index + 1,
                                team: row.result.nickname,
                                average: row.result.Points ?? 0
                            );

            // Contest is set first so views responding to the leaderboard change see the matching
            // contest.
            Contest = contest;
            Leaderboard = standings;
        }

        /// <summary>
        /// A team leaderboard entry.
        /// </summary>
        public sealed class TeamLeaderboardEntry
        {
            /// <summary>
            /// Creates a new instace of the <see cref="TeamLeaderboardEntry"/> class.
            /// </summary>
            /// <param name="isMember">Whether this is team of the current user.</param>
            /// <param name="rank">The rank.</param>
            /// <param name="team">The team.</param>
            /// <param name="average">The average points per user.</param>
            public TeamLeaderboardEntry(bool isMember, int rank, string team, int average)
            {
                IsMember = isMember;
                Rank = rank;
                Team = team;
                Average = average;
            }

            /// <summary>
            /// Gets whether or not this is team of the current user.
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
            /// Gets the average points per user.
            /// </summary>
            public int Average
            {
                get;
                private set;
            }
        }
    }
}
