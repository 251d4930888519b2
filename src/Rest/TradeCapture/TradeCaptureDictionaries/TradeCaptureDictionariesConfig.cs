namespace CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries
{
    /// <summary>
    /// Config of one trade capture dictionary on the trade capture REST server:
    /// "tradecapture/dictionaries/participants" or "tradecapture/dictionaries/trade-types", each
    /// answering a GET in JSON.
    /// </summary>
    public class TradeCaptureDictionariesConfig : RestConfigBase
    {
        public TradeCaptureDictionariesConfig(TradeCaptureService dictionary)
            : base(dictionary == TradeCaptureService.Participants ? "tradecapture/dictionaries/participants" : "tradecapture/dictionaries/trade-types",
                TradeCaptureServerUrlSetting)
        {
        }

        public override string GetReturnFormat()
        {
            return "application/json";
        }
    }
}
