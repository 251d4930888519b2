/*
 * Holds an instrument's epic, banner text and a borrow status code, and turns that code into
 * display text when read.
 */
namespace CALRIRIX.Business.InstrumentBannerInfo
{
	public class InstrumentBannerInfo
	{
		private const string UnborrowableText = "Unborrowable";
		private const string OnlyShortDailiesText = "Only Short Dailies";
		private const string PleaseCheckBorrowText = "Please check borrow";

		private readonly string _unborrowable;
		private readonly string _banner;
		private readonly string _epic;

		public string Unborrowable
		{
			get
			{
				// Codes compare case-sensitively: "A", "F" and "U" each map to a fixed message,
				// and any other value, including null or a lowercase letter, yields an empty
				// string.
				if (_unborrowable == "A")
				{
					return UnborrowableText;
				} 
				else if (_unborrowable == "F")
				{
					return OnlyShortDailiesText;
				}
				else if (_unborrowable == "U")
				{
					return PleaseCheckBorrowText;
				}

				return string.Empty;
			}
		}
		public string Banner { get { return _banner; } }
		public string Epic { get { return _epic; } }

		public InstrumentBannerInfo(string epic, string unborrowable, string banner)
		{
			_unborrowable = unborrowable;
			_banner = banner;
			_epic = epic;
		}
	}
}
