/*
 * Static factory methods that return the REST implementations of the trade capture and trade
 * capture dictionaries service interfaces, each built by its parameterless constructor.
 */
using CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries;

namespace CALRIRIX.Business.Rest.Comms
{
    public class TradeReportServiceFactory
    {
        public static ITradeCaptureService CreateTradeCaptureRestService()
        {
            // Each call creates a new instance, so callers share no state through this factory.
            return new TradeCaptureRestService();
        }
        public static ITradeCaptureDictionariesService CreateTradeCaptureDictionariesRestService()
        {
            return new TradeCaptureDictionariesRestService();
        }
    }
}
