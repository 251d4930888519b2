/*
 * Declares the abstract contract for scale factor lookups: callback-based requests, synchronous
 * lookups returning double or decimal, and an event raised when cached factors change.
 */
using System;

namespace CALRIRIX.Business.ScaleFactor
{
	public abstract class ScaleFactorServiceBase
	{
		/// <summary>
		/// Both overloads return void, so any result has to arrive through the supplied handler.
		/// </summary>
		public abstract void BeginGetScaleFactor(string symbol,
			EventHandler<ScalingFactorUpdatedEventArgs> onScalingFactorUpdated);

		public abstract void BeginGetScaleFactor(InstrumentDefinitionClass instrument,
			EventHandler<ScalingFactorUpdatedEventArgs> onScalingFactorUpdated);

		public abstract double GetScaleFactorForDMAInstrument(InstrumentDefinitionClass instrument);

		public abstract event EventHandler<ScalingFactorUpdatedEventArgs> ScaleFactorCacheUpdated;

		public abstract double GetScaleFactorForInstrument(string symbol, string symbolSfx, bool isShare);

		public abstract double GetScaledValueForInstrument(string symbol, string symbolSfx, double unscaledValue, bool isShare);

		public abstract decimal GetScaleFactor(InstrumentDefinitionClass instrument);
	}
}
