namespace CALRIRIX.Business.Positions.Session
{
    /// <summary>
    /// Values of PosKeeperEntry.PosKeeperOperation. Open positions and working orders take the
    /// names of their elements in a PositionKeeper "Pos" message.
    /// </summary>
    public static class PosKeeperConstants
    {
        public const string OPENPOSITION = "Op";
        public const string WORKINGORDER = "Wk";
        public const string PHYSICALHOLDING = "Ph";
        public const string DELETE = "Del";
    }
}
