namespace CALRIRIX.Business
{
	/// <summary>
	/// Names the user fields that an update can carry.
	/// </summary>
	public enum UserManagerUpdateFields
	{
		L2UserName,
		AccountDescription,
		AvailabelBalance,
		AvailabelCash,
		BrokerFlag,
		CurrencySymbol,
		DefaultCurrencyId,
		ExchangeRateFid,
		PresentationSymbol,
		RiskType,
		TimeZoneOffset,
		WebsiteId,
		AllowedTrailingStops,

		// Logon fields that UserManager also reads as FIX tags, so each value is its tag number.
		SettingsTag = 9001,
		L1ViewNames = 9002,
		AllowTradeAudit = 9003,
		L2EmployeeTag = 9004,
		L1ResourceNamesTag = 9005,
		L1FeatureFlagTag = 9006
	}
}
