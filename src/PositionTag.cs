/*
 * Position field names with numeric values: implicit from 0, explicit jumps to 53, 78, 82, 90 and
 * 91, and -1 for an invalid tag.
 */
namespace CALRIRIX.Business
{
	public enum PositionTag
	{
		/// <summary>
		/// Members from here take implicit values 0 to 50, so inserting one shifts every later
		/// value up to ATTACHED_ORDER_INDICATOR.
		/// </summary>
		DELETED,
		ACCOUNT_ID,
		BASE_CURRENCY,
		BUSINESS_AREA,
		CFD_TYPE,
		CONTINGENT_LIMIT,
		CONTINGENT_STOP,
		CREATED_DATE,
        ORDER_TIME,
		CURRENCY_SYMBOL,
		DEAL_ID,
		DEAL_OPEN_DATE,
		DEPOSIT_AMOUNT,
		DIRECTION,
		DISPLAY_ORDER_LEVEL,
		DISPLAY_ORDER_SIZE,
		DISPLAY_PROMPT,
		EPIC,
		EXCHANGE_RATE_FID,
		GOOD_UNTIL,
		LOT_SIZE,
		MARKET_CLIENT_MISMATCH,
		MARKET_COMMODITY,
		MARKET_FLIPPED_FLAG,
		MARKET_NAME,
		MARKET_UNITS,
		NAME,
		OPEN_LEVEL,
		OPEN_SIZE,
		ORDER_CURRENCY,
		ORDER_LEVEL,
		ORDER_SIZE,
		ORDER_TYPE,
		PRESENTATION_CURRENCY_SYMBOL,
		PRESENTATION_PROMPT,
		PRESENTATION_SYMBOL,
		PRICE_TYPE,
		PROMPT,
		REQUEST_TYPE,
		CHANNEL,
		SITE_MISMATCH,
		STOP_LIMIT_STATUS,
		STOP_LOSS,
		TRANSACTION_TYPE,
		WORKING_ORDER_ID,
		LIMIT,
        MODIFIED_DATE,
		LOCALE,
		PRESENTATION_NAME,
        PRESENTATION_CREATED_DATE,
		ATTACHED_ORDER_INDICATOR,    
		/// <summary>
		/// 53 leaves 51 and 52 without a member; the next members count on to IS_DMA at 59.
		/// </summary>
		TRAILING_STOP_DISTANCE = 53, 
		TRAILING_STOP_INCREMENT,     
		TRAILING_TRIGGER_DISTANCENUMBER,
		TRAILING_TRIGGER_INCREMENTNUMBER,
		UNIT,
        STOPLIMIT_STATUS,
        IS_DMA,

        /// <summary>
        /// Restarts at 78, making BOOK_COST 79 and LAST_MODIFIED_DATE 80; ISIN_CODE then skips 81.
        /// </summary>
        LOCKING_ORDER_ID = 78,
        BOOK_COST,
        LAST_MODIFIED_DATE,
        ISIN_CODE = 82,

        LR_PREMIUM_FACTOR = 90,
        STOP_TYPE = 91,
        /// <summary>
        /// Negative, so it cannot match any numbered tag above.
        /// </summary>
        InvalidPositionTag = -1,
    }
}
