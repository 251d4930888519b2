/*
 * Declares how requests reach a trade capture service. One overload pair posts a protobuf report
 * together with a protobuf config. The other pair sends a request built from a plain config alone.
 * Each pair has a blocking form and a Task form, and InitialiseREST takes a config.
 */
using CALRIRIX.Business.Rest.TradeCapture;
using CALRIRIX.Protobuf.Models;
using OneOf;
using RestSharp;
using System.Net.Http;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries
{
    public interface IRestTradeCapture
    {
        /// <summary>
        /// The OneOf argument holds one of four report models. The method defaults to POST here,
        /// while the overloads that take only a config default to GET.
        /// </summary>
        IRestResponse GetResponseFromTradeCaptureService<T>(IProtobufRestConfig<T> restConfig, OneOf<TradeCaptureReport, ClientTradeCaptureReport, ClientTradeCaptureReject, ClientTradeCaptureAccept> protobufModelData, Method method = Method.POST);

        IRestResponse GetResponseFromTradeCaptureService<T>(IRestConfig restConfig, Method method = Method.GET);

        Task<IRestResponse> GetResponseFromTradeCaptureServiceAsync<T>(IProtobufRestConfig<T> restConfig, OneOf<TradeCaptureReport, ClientTradeCaptureReport, ClientTradeCaptureReject, ClientTradeCaptureAccept> protobufModelData, Method method = Method.POST);

        Task<IRestResponse> GetResponseFromTradeCaptureServiceAsync<T>(IRestConfig restConfig, Method method = Method.GET);

        void InitialiseREST(IRestConfig restConfig);
    }

    /// <summary>
    /// The values are explicit: Participants is 0 and the default.
    /// </summary>
    public enum TradeCaptureService
    {
        Participants = 0,
        TradeTypes = 1,
    }
}
