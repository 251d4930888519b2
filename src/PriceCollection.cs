/*
 * Declares two string-keyed dictionary types, one of InstrumentDefinitionClass and one of
 * InstrumentDefinitionEx, with no added members.
 */
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
	#region Instrument definition collection classes

	/// <summary>
	/// Collection of Instruments
	/// </summary>

	public class InstrumentDefinitionCollection : Dictionary<string, InstrumentDefinitionClass>
	{
	};

	public class InstrumentDefinitionCollectionEx : Dictionary<string, InstrumentDefinitionEx>
	{
	};
	#endregion
}
