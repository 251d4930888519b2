namespace CALRIRIX.Business.Positions.Session
{
    /// <summary>
    /// State of a session we have with the positioning server
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// The usual path is Inactive, then RequestedSnapshot, then DownloadingSnapshot, then
        /// Streaming. Error is a separate state.
        /// </summary>
        Inactive,
        RequestedSnapshot,
        DownloadingSnapshot,
        Streaming,
        Error
    };

    /// <summary>
    /// Reports a move from s1 to s2, with free-text notes.
    /// </summary>
    public delegate void SessionStateTransitionDel(SessionState s1, SessionState s2, string notes);
}
