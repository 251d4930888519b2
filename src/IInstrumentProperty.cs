/*
 * Redeclares Instrument with a setter over the read-only view, and adds an internal requester that
 * downloads instruments by exchange and version.
 */
namespace CALRIRIX.Business
{
	public interface IInstrumentProperty: IInstrumentGetProperty
	{
		new InstrumentDefinitionClass Instrument { get; set; }
	}

	internal interface IInstrumentDefinitionRequester
	{
		void DownloadInstruments(string strExchangeID, string strVersion);
	}
}
