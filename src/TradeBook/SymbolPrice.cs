/*
 * Handlers receive a whole batch of changed symbol prices in one list.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.TradeBook
{
    public delegate void SymbolPriceChangedDelegate(List<SymbolPrice> symbols);
}
