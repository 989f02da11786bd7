namespace Blaze.State
{
    /// <summary>
    /// Interface providing a better control for Options-class
    /// </summary>
    public interface IOptions
    {
        /// <summary>
        /// This is supposed to be unique user ID number
        /// </summary>
        string Uuid { get; set; }

        /// <summary>
        /// Display name shown to others, kept apart from the identifier.
        /// </summary>
        string Nickname { get; set; }

        string SelectedContest { get; set; }

        string SelectedTeam { get; set; }

        /// <summary>
        /// Source-control integration flag; false when unset.
        /// </summary>
        bool IsTfsEnabled { get; set; }
    }
}
