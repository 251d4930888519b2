/*
 * Chooses how order size is expressed for an OTC instrument. An instrument that is both betting
 * and CFD depends on the account currently held by BetInputIdentityCoordinator. Every other
 * instrument uses its own SizeUnitType, and a null instrument gives None.
 */
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.AccountManagement.Coordination;

namespace CALRIRIX.Business.OrderManager
{
    public class SizeUnitTypeResolver : ISizeUnitTypeResolver
    {
        public SizeUnitType Resolve(InstrumentDefinitionOTC instrumentDefinitionOtc)
        {
            if (instrumentDefinitionOtc == null) return SizeUnitType.None;

            // Example for a share instrument that is both betting and CFD: a loaded betting
            // account gives AmountPerPoint, a loaded CFD account gives Pieces, no account gives
            // Size, and an unloaded account or an account of neither kind gives None. Betting is
            // checked first, so an account flagged as both gets AmountPerPoint.
            if (instrumentDefinitionOtc.IsBetting && instrumentDefinitionOtc.IsCFD)
            {
                IAbstractIdentifier<IAccountDetails> account = BetInputIdentityCoordinator.Instance.AccountIdentifier;
                if (account == null)
                {
                    return SizeUnitType.Size;
                }
                if (account.IsLoaded && account.Details.IsBettingAccount)
                {
                    return SizeUnitType.AmountPerPoint;
                }
                if (account.IsLoaded && account.Details.IsCFDAccount)
                {
                    SizeUnitType result = instrumentDefinitionOtc.IsShare ? SizeUnitType.Pieces : SizeUnitType.ContractSize;
                    return result;
                }
            }
            else
            {
                SizeUnitType result = instrumentDefinitionOtc.SizeUnitType;
                return result;
            }
            return SizeUnitType.None;
        }
    }
}
