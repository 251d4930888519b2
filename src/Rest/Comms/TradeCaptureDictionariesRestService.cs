using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CALRIRIX.Business.PartyDetailsManagement;
using CALRIRIX.Business.Rest.TradeCapture;
using CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using Newtonsoft.Json;

namespace CALRIRIX.Business.Rest.Comms
{
    using TradeTypeDictionary = Dictionary<string, string>;
    using ParticipantDetailsDictionary = Dictionary<string, IPartyDetails>;
    using TradeCaptureService = CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries.TradeCaptureService;

    /// <summary>
    /// Reads the trade capture dictionaries over REST: the trade types, a JSON object of code and
    /// description, and the participants, a JSON list of TradeCaptureParticipantsResponse keyed
    /// by Id. A failed read gives an empty dictionary and is logged.
    /// </summary>
    public class TradeCaptureDictionariesRestService : ITradeCaptureDictionariesService
    {
        private readonly ILogger _logger = new Logger(typeof(TradeCaptureDictionariesRestService));
        private readonly IRestTradeCapture _restTradeCapture;

        public TradeCaptureDictionariesRestService()
        {
            _restTradeCapture = new RestTradeCapture(_logger, new RestApiGateway(_logger));
        }

        /// <summary>
        /// Reads through the given client, as TradeCaptureRestService(ILogger, IRestTradeCapture) does.
        /// </summary>
        public TradeCaptureDictionariesRestService(IRestTradeCapture restTradeCapture)
        {
            _restTradeCapture = restTradeCapture;
        }

        public TradeTypeDictionary GetTradeCaptureDictionariesTradeType()
        {
            return Read<TradeTypeDictionary>(TradeCaptureService.TradeTypes) ?? new TradeTypeDictionary();
        }

        public ParticipantDetailsDictionary GetTradeCaptureDictionariesParticipants()
        {
            var participants = new ParticipantDetailsDictionary();
            foreach (var participant in Read<List<TradeCaptureParticipantsResponse>>(TradeCaptureService.Participants) ?? new List<TradeCaptureParticipantsResponse>())
            {
                if (participant?.Id == null) continue;
                participants[participant.Id] = new PartyDetailsRest(participant.Id, participant.Details, participant.SettlesIn, participant.SettlementCode);
            }
            return participants;
        }

        /// <summary>
        /// Reads on the thread pool and hands the dictionary to populateFromCall there.
        /// </summary>
        public void GetTradeCaptureDictionariesParticipants(Action<ParticipantDetailsDictionary> populateFromCall)
        {
            Task.Run(() => populateFromCall(GetTradeCaptureDictionariesParticipants()));
        }

        /// <summary>
        /// Reads on the thread pool and hands the dictionary to populateFromCall there.
        /// </summary>
        public void GetTradeCaptureDictionariesTradeType(Action<TradeTypeDictionary> populateFromCall)
        {
            Task.Run(() => populateFromCall(GetTradeCaptureDictionariesTradeType()));
        }

        private T Read<T>(TradeCaptureService dictionary) where T : class
        {
            try
            {
                var response = _restTradeCapture.GetResponseFromTradeCaptureService<T>(new TradeCaptureDictionariesConfig(dictionary));
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logger.Error("Trade capture dictionary {0} not read: {1} {2}", dictionary, response.StatusCode, response.ErrorMessage);
                    return null;
                }
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
            catch (Exception ex)
            {
                _logger.Error("Trade capture dictionary " + dictionary + " not read.", ex);
                return null;
            }
        }

        /// <summary>
        /// One participant as the participants dictionary lists it; Details is its mnemonic.
        /// </summary>
        public class TradeCaptureParticipantsResponse
        {
            public string Id { get; set; }

            public string Details { get; set; }

            public string SettlesIn { get; set; }

            public string SettlementCode { get; set; }
        }
    }
}
