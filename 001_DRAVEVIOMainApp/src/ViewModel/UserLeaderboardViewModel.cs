using System.Collections.Generic;
using System.Linq;

using DRAVEVIO.Commons.Mvvm;
using blazeDBInterface;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// User Points Leaderboard View Model
    /// </summary>
    public sealed class UserLeaderboardViewModel : ContentViewModel
    {
        /// <summary>
        /// Creates a new instance of the <see cref="UserLeaderboardViewModel"/> class.
        /// </summary>
        public UserLeaderboardViewModel() : base("User Leaderboard")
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

        private string team;

        /// <summary>
        /// Gets the team name.
        /// </summary>
        public string Team
        {
            get { return team; }
            private set
            {
                if (value != team)
                {
                    team = value;
                    OnPropertyChanged("Team");
                }
            }
        }

        private IEnumerable<UserLeaderboardEntry> leaderboard;

        /// <summary>
        /// Gets the leaderboard.
        /// </summary>
        public IEnumerable<UserLeaderboardEntry> Leaderboard
        {
            get { return leaderboard; }
            private set
            {
                if (value != leaderboard)
                {
                    leaderboard = value;
                    OnPropertyChanged("Leaderboard");
                }
            }
        }

        /// <summary>
        /// Updates the view model with the specified information.
        /// </summary>
        /// <param name="contest">The contest name.</param>
        /// <param name="team">The team name.</param>
        /// <param name="results">The leaderboard query results.</param>
        public void Update(string contest, string team, IEnumerable<LeaderboardQueryResult> results)
        {
            // Deferred query: evaluated each time Leaderboard is enumerated, so results must
            // remain enumerable.
            var leaderboard = from row in results.Select((result, index) => new { result, index })
                              select new UserLeaderboardEntry(rank: row.index + 1, nickname: row.result.nickname, points: row.result.Points ?? 0);

            // Contest and Team are set before Leaderboard so views reacting to the leaderboard see
            // the matching labels.
            Contest = contest;
            Team = team;
            Leaderboard = leaderboard;
        }

        /// <summary>
        /// A user leaderboard entry.
        /// </summary>
        public sealed class UserLeaderboardEntry
        {
            /// <summary>
            /// Creates a new instace of the <see cref="UserLeaderboardEntry"/> class.
            /// </summary>
            /// <param name="rank">The rank.</param>
            /// <param name="nickname">The nickname.</param>
            /// <param name="points">The points.</param>
            public UserLeaderboardEntry (int rank, string nickname, int points)
            {
                Rank = rank;
                Nickname = nickname;
                Points = points;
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
            /// Gets the nickname.
            /// </summary>
            public string Nickname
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
