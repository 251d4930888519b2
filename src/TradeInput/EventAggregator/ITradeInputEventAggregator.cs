/*
 * Holds the current account details and instrument definition as settable properties, and declares
 * a change event for each of them.
 */
using CALRIRIX.Business.AccountManagement;
using System;

namespace CALRIRIX.Business.TradeInput.EventAggregator
{
    public interface ITradeInputEventAggregator
    {
        event EventHandler AccountDetailsChanged;
        event EventHandler InstrumentChanged;

        IAccountDetails AccountDetails { get; set; }
        InstrumentDefinitionClass InstrumentDefinition { get; set; }
    }
}
