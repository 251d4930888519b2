/*
 * Gives decimal scale factors for an instrument, found by definition or by symbol and suffix, with
 * a flag for shares. GetScaledValueForInstrument turns an unscaled double into a scaled one.
 * BeginGetScaleFactor returns its result through a handler, ScaleFactorCacheUpdated reports
 * changes to the cache, and GetSFFromCache looks up by symbol alone.
 */
using System;

namespace CALRIRIX.Business.ScaleFactor
{
    public interface IScaleFactorService
    {
        event EventHandler<ScalingFactorUpdatedEventArgs> ScaleFactorCacheUpdated;

        void BeginGetScaleFactor(string symbol, EventHandler<ScalingFactorUpdatedEventArgs> onScalingFactorUpdated);
        void BeginGetScaleFactor(InstrumentDefinitionClass instrument, EventHandler<ScalingFactorUpdatedEventArgs> onScalingFactorUpdated);
        decimal GetScaleFactorForDMAInstrument(InstrumentDefinitionClass instrument);
        decimal GetScaleFactorForInstrument(InstrumentDefinitionClass instrument, bool isShare);
        decimal GetScaleFactorForInstrument(string symbol, string symbolSfx, bool isShare);
        double GetScaledValueForInstrument(string symbol, string symbolSfx, double unscaledValue, bool isShare);
        decimal GetSFFromCache(string symbol);
    }
}
