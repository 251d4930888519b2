/*
 * Exposes contents as a dictionary with generic key and value types.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business
{
	public interface ICompoundInstrument<TKeyType, TValueType>
	{
		Dictionary<TKeyType, TValueType> CompoundInstrumentDictionary { get; }
	}
}
