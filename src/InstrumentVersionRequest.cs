/*
 * Holds one instrument's symbol, suffix and version number and, on SendRequest, sends them as a
 * "Ud" FIX message through the given InterestHandler to the user manager's instrument server. The
 * three-argument constructor uses UserManager.Instance.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
	public class InstrumentVersionRequest : IInstrumentVersionRequest
	{
		private readonly IUserManager _userManager;
		private string _symbol;
		private string _symbolSfx;
		private string _versionNo;
		public InstrumentVersionRequest(string symbol, string symbolSfx, string versionNo) :this(symbol, symbolSfx,versionNo, UserManager.Instance)	
		{		
		}
		public InstrumentVersionRequest(string symbol, string symbolSfx, string versionNo, IUserManager userManager)
		{
			_userManager = userManager;
			_symbol = symbol;
			_symbolSfx = symbolSfx;
			_versionNo = versionNo;
		}

		/// <summary>
		/// Stored values are sent as they are; none is checked for null or empty.
		/// </summary>
		public void SendRequest(InterestHandler instrumentData, string userName)
		{
			Logger.Log(LogLevel.Info, string.Format("Requesting instrument version  for Instrument: {0} SymbolSFX: {1} Version no: {2}" ,_symbol, _symbolSfx, _versionNo));

			FixMessage fixMessage = new FixMessage();
			fixMessage.Set(FixTag.MsgType, "Ud");
			fixMessage.Set(FixTag.Symbol, _symbol);
			fixMessage.Set(FixTag.SymbolSfx, _symbolSfx);
			fixMessage.Set(FixTag.VersionNo, _versionNo);
			// SenderCompID comes from the userName argument; _userManager supplies only the server
			// name.
			fixMessage.Set(FixTag.SenderCompID, userName);
			fixMessage.Set(FixTag.DefinitionGroup2, InterestGroup.InstrumentData2.Name);
			fixMessage.Set(FixTag.ReliableDelivery, "Y");

			instrumentData.SendMessage(fixMessage, _userManager.InstrumentServerName , 1);
		}
	}
}
