/*
 * Ten values naming exchange attributes, from symbol suffix through visibility.
 */
namespace CALRIRIX.Business
{
	public enum ExchangeUpdate
	{
		SymbolSfx,
		DisplayName,
		OpenTime,
		CloseTime,
		TimeZone,
		Deleted,
		Alias,
		Tradable,
		PermissionLevel,
		IsVisible
	}
}
