using System.Collections.Generic;
using System.Linq;

using DRAVEVIO.Commons.Mvvm;
using blazeDBInterface;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// Top Commands For Leaders View Model
    /// </summary>
    public sealed class TopCommandListViewModel : ContentViewModel
    {
        /// <summary>
        /// Creates a new instance of the <see cref="TopCommandListViewModel"/> class.
        /// </summary>
        public TopCommandListViewModel() : base("Top Commands For Leaders")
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
            // Deferred query: it is evaluated on each enumeration of Leaderboard, so results must
            // remain enumerable after this call returns.
            var leaderboard = from row in results.Select((result, index) => new { result, index })
                              select new UserLeaderboardEntry(rank: row.index + 1, nickname: row.result.nickname, points: row.result.Points ?? 0);

            // A new query object is always a different reference, so Leaderboard raises a change
            // notification on every Update even when the data is the same.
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
