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
		AllowedTrailingStops
	}
}
