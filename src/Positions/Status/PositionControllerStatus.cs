namespace CALRIRIX.Business.Positions.Status
{
    /// <summary>
    /// Where a positions controller stands with the PositionKeeper, summed up from its sessions
    /// (SessionState): nothing requested, a snapshot on its way, streaming, or failed.
    /// </summary>
    public enum PositionControllerStatus
    {
        Inactive,
        Loading,
        Streaming,
        Error
    }
}
