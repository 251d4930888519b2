/*
 * Carries out trade capture report operations: fetch, create, amend and delete, plus client
 * create, approve and reject. Orders or ids go through an IOrderModelConverter into protobuf
 * messages, which IRestTradeCapture sends together with a per-operation config object and an HTTP
 * method. Every operation has a synchronous and an async form that differ only in awaiting the
 * REST call. Create, approve and reject share SendNewOrder with POST, amend uses PUT, delete uses
 * DELETE and fetch uses GET. Every reply is reduced to a bool by CheckResponse, which logs the
 * reply content on failure; the fetch path then also deserializes the raw bytes into a
 * TradeCaptureReport.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CALRIRIX.Business.Rest.TradeCapture;
using CALRIRIX.Business.Rest.TradeCapture.TradeCaptureClient;
using CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries;
using CALRIRIX.Business.TradeCaptureService.Utils;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Protobuf.Models;
using OneOf;
using RestSharp;

namespace CALRIRIX.Business.Rest.Comms
{
    public class TradeCaptureRestService : ITradeCaptureService
    {
        private readonly ILogger _logger = new Logger(typeof(TradeCaptureRestService));
        /// <summary>
        /// Assigned only by the parameterless constructor, where it is handed to RestTradeCapture;
        /// the other constructors leave it null, and nothing else in this class reads it.
        /// </summary>
        private IRestApiClient _restApiClient;
        private IRestTradeCapture _restTradeCapture;

        private IOrderModelConverter _orderModelConverter;

        /// <summary>
        /// Builds the REST gateway and RestTradeCapture on the class's own logger. The converter
        /// reads InstrumentProvider from the InstrumentDefinitionService singleton, so that
        /// singleton must be reachable when this runs.
        /// </summary>
        public TradeCaptureRestService()
        {
            _restApiClient = new RestApiGateway(_logger);
            _restTradeCapture = new RestTradeCapture(_logger, _restApiClient);
            _orderModelConverter = new OrderModelConverter(CALRIRIX.Business.InstrumentDefinitionService.Instance
                .InstrumentProvider);
        }

        /// <summary>
        /// Replaces the field-initialised logger with the injected one; the converter still depends
        /// on the InstrumentDefinitionService singleton.
        /// </summary>
        public TradeCaptureRestService(ILogger logger, IRestTradeCapture restTradeCapture)
        {
            _logger = logger;
            _restTradeCapture = restTradeCapture;
            _orderModelConverter = new OrderModelConverter(CALRIRIX.Business.InstrumentDefinitionService.Instance
                .InstrumentProvider);
        }

        /// <summary>
        /// Takes every collaborator from the caller, so it touches no global state.
        /// </summary>
        public TradeCaptureRestService(ILogger logger, IRestTradeCapture restTradeCapture,
            IOrderModelConverter converter)
        {
            _logger = logger;
            _restTradeCapture = restTradeCapture;
            _orderModelConverter = converter;
        }

        /// <summary>
        /// Gives null when the fetch fails or returns no bytes; otherwise the converter turns the
        /// report into an L2Order_Fix.
        /// </summary>
        public L2Order_Fix GetOrderTradeReport(string tradeReportOrderId)
        {
            var trade = GetOrderTradeReportRaw(tradeReportOrderId);
            return trade == null ? null : _orderModelConverter.ConvertTradeCaptureToL2Order_Fix(trade);
        }

        public bool AmendOrderTradeReport(L2Order_Fix order, string deleteOrderID, string newAmendedOrderID)
        {
            // The amend message carries newAmendedOrderID. The config pairs the order's deal ID
            // with deleteOrderID, and the deal ID becomes null when BaseOrder is null. The message
            // is then sent as a PUT.
            var tradeCorrectionAmend = _orderModelConverter.ConvertL2Order_FixToTradeCaptureAmend(order, newAmendedOrderID);
            var config = new TradeCaptureReportConfig(order.BaseOrder?.DealID, deleteOrderID);
            var response =
                _restTradeCapture.GetResponseFromTradeCaptureService(config, tradeCorrectionAmend, Method.PUT);
            return CheckResponse(response);
        }

        public async Task<bool> AmendOrderTradeReportAsync(L2Order_Fix order, string deleteOrderID, string newAmendedOrderID)
        {
            // Same steps as AmendOrderTradeReport, with the REST call awaited.
            var tradeCorrectionAmend = _orderModelConverter.ConvertL2Order_FixToTradeCaptureAmend(order, newAmendedOrderID);
            var config = new TradeCaptureReportConfig(order.BaseOrder?.DealID, deleteOrderID);
            var response =
                await _restTradeCapture.GetResponseFromTradeCaptureServiceAsync(config, tradeCorrectionAmend, Method.PUT);
            return CheckResponse(response);
        }

        public bool DeleteOrderTradeReport(string oldReportOrderId, string deleteReportOrderId)
        {
            // Deletion sends no message body: the config built from both report ids is all the
            // DELETE request carries.
            var config = new TradeCaptureReportConfig(oldReportOrderId, deleteReportOrderId);
            var response = _restTradeCapture.GetResponseFromTradeCaptureService<TradeCaptureReport>(config, Method.DELETE);
            return CheckResponse(response);
        }

        public async Task<bool> DeleteOrderTradeReportAsync(string oldReportOrderId, string deleteReportOrderId)
        {
            var config = new TradeCaptureReportConfig(oldReportOrderId, deleteReportOrderId);
            var response = await _restTradeCapture.GetResponseFromTradeCaptureServiceAsync<TradeCaptureReport>(config, Method.DELETE);
            return CheckResponse(response);
        }

        public bool CreateOrderTradeReport(L2Order_Fix order)
        {
            // A new report uses a TradeCaptureReportConfig built without ids, unlike amend and
            // delete, and goes out as a POST.
            var tradeCorrectionCreate = _orderModelConverter.ConvertL2Order_FixToTradeCaptureNew(order);
            var config = new TradeCaptureReportConfig();
            return SendNewOrder(tradeCorrectionCreate, config);
        }

        public async Task<bool> CreateOrderTradeReportAsync(L2Order_Fix order)
        {
            var tradeCorrectionCreate = _orderModelConverter.ConvertL2Order_FixToTradeCaptureNew(order);
            var config = new TradeCaptureReportConfig();
            return await SendNewOrderAsync(tradeCorrectionCreate, config);
        }

        public bool CreateClientOrderTradeReport(L2Order_Fix order)
        {
            var tradeClient = _orderModelConverter.ConvertL2Order_FixToClientTradeCaptureNew(order);
            // Client reports use their own config type in place of TradeCaptureReportConfig; the
            // rest of the path matches CreateOrderTradeReport.
            var config = new TradeCaptureReportClientConfig();
            return SendNewOrder(tradeClient, config);
        }

        public async Task<bool> CreateClientOrderTradeReportAsync(L2Order_Fix order)
        {
            var tradeClient = _orderModelConverter.ConvertL2Order_FixToClientTradeCaptureNew(order);
            var config = new TradeCaptureReportClientConfig();
            var result = await SendNewOrderAsync(tradeClient, config);
            return result;
        }

        public bool ApproveClientOrderTradeReport(string orderID, char fillTyp, string userName = null)
        {
            // userName defaults to null and is passed unchanged to the converter together with the
            // order id and fill type.
            var tradeClientAccept = _orderModelConverter.GetClientTCAccept(orderID, fillTyp, userName);
            var config = new ClientTradeCaptureAcceptConfig();
            return SendNewOrder(tradeClientAccept, config);
        }

        public async Task<bool> ApproveClientOrderTradeReportAsync(string orderID, char fillTyp, string userName = null)
        {
            var tradeClientAccept = _orderModelConverter.GetClientTCAccept(orderID, fillTyp, userName);
            var config = new ClientTradeCaptureAcceptConfig();
            var result = await SendNewOrderAsync(tradeClientAccept, config);
            return result;
        }

        public bool RejectClientOrderTradeReport(string orderID, string rejectOrderId, string reason, string userName = null)
        {
            // Builds the reject message from the original order id, the reject order id, the
            // reason and the optional user name.
            var tradeClientReject = _orderModelConverter.GetClientTCReject(orderID, rejectOrderId, reason, userName);
            var config = new ClientTradeCaptureRejectConfig();
            return SendNewOrder(tradeClientReject, config);
        }

        public async Task<bool> RejectClientOrderTradeReportAsync(string orderID, string rejectOrderId, string reason, string userName = null)
        {
            var tradeClientReject = _orderModelConverter.GetClientTCReject(orderID, rejectOrderId, reason, userName);
            var config = new ClientTradeCaptureRejectConfig();
            var result = await SendNewOrderAsync(tradeClientReject, config);
            return result;
        }

        /// <summary>
        ///     Send new order via Trade capture service
        /// </summary>
        private bool SendNewOrder<T>(
            OneOf<TradeCaptureReport, ClientTradeCaptureReport, ClientTradeCaptureReject, ClientTradeCaptureAccept> trade,
            IProtobufRestConfig<T> protobufResponseConfig)
        {
            // The OneOf parameter lets this single helper post any of the four message types. The
            // config's type argument T is only passed through to IRestTradeCapture.
            var response =
                _restTradeCapture.GetResponseFromTradeCaptureService(protobufResponseConfig, trade, Method.POST);
            return CheckResponse(response);
        }
        private async Task<bool> SendNewOrderAsync<T>(
            OneOf<TradeCaptureReport, ClientTradeCaptureReport, ClientTradeCaptureReject, ClientTradeCaptureAccept> trade,
            IProtobufRestConfig<T> protobufResponseConfig)
        {
            var response =
                await _restTradeCapture.GetResponseFromTradeCaptureServiceAsync(protobufResponseConfig, trade, Method.POST);
            return CheckResponse(response);
        }

        /// <summary>
        ///     Get trade capture order
        /// </summary>
        private TradeCaptureReport GetOrderTradeReportRaw(string tradeReportOrderId)
        {
            // The config holds only the report id, so the GET request targets that single report.
            var config = new TradeCaptureReportConfig(tradeReportOrderId);
            var response = _restTradeCapture.GetResponseFromTradeCaptureService<TradeCaptureReport>(config, Method.GET);
            // The reply is checked with CheckResponse first, so a failed request is logged and
            // gives null instead of reaching the deserializer.
            if (!CheckResponse(response) || response.RawBytes == null)
                return null;
            // The bytes are read through the config's own serializer, so the config type decides
            // how the report is decoded.
            var tradeCaptureReport = config.GetDefSearchSerializer.DeserializeItem(new MemoryStream(response.RawBytes));
            return tradeCaptureReport;
        }

        /// <summary>
        ///     Check response for positive response
        /// </summary>
        private bool CheckResponse(IRestResponse response)
        {
            // Success rules differ by method. A GET only needs status 200, while any other method
            // also needs ResponseStatus.Completed. For example, a POST that returns 201 Created,
            // or returns 200 with ResponseStatus.Error, counts as a failure.
            var result = response.Request?.Method == Method.GET
                ? response?.StatusCode == HttpStatusCode.OK
                : response != null && response.StatusCode == HttpStatusCode.OK && response.ResponseStatus == ResponseStatus.Completed;
            // A failure is logged with whatever body the server sent, so the caller gets only
            // false while the details go to the log.
            if (!result)
                _logger.Error("Error in response: " + response?.Content);

            return result;
        }
    }
}
