using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.ScaleFactor;

namespace CALRIRIX.Business
{
    /// <summary>
    /// device structure for physical holdings: an open position record that carries a book cost
    /// (attribute "BookCost"; the PositionKeeper sends both as "Op" elements). Prices and P&amp;L work
    /// as for open positions.
    /// </summary>
    public class PortfolioDefinition : OpenPositionDefinition
    {
        public PortfolioDefinition(string strDealID, string strAccount, PosKeeperEntry entry, IUserManager userManager,
                                   IScaleFactorService scaleFactorService) : base(strDealID, strAccount, entry, userManager, scaleFactorService)
        {
        }
    }
}
