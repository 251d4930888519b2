/*
 * Fetches trade-capture lookup tables, with trade types as string-to-string pairs and participants
 * as string-to-IPartyDetails. Each table can be returned directly or handed to a callback.
 */
using CALRIRIX.Business.PartyDetailsManagement;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Messaging.Protobuf_Services.Interface;
using RestSharp;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest.Comms
{
    using TradeTypeDictionary = Dictionary<string, string>;
    using ParticipantDetailsDictionary = Dictionary<string, IPartyDetails>;

    public interface ITradeCaptureDictionariesService
    {
        TradeTypeDictionary GetTradeCaptureDictionariesTradeType();
        ParticipantDetailsDictionary GetTradeCaptureDictionariesParticipants();

        /// <summary>
        /// This overload differs only by its callback: it passes the dictionary to populateFromCall
        /// instead of returning it.
        /// </summary>
        void GetTradeCaptureDictionariesParticipants(
            Action<ParticipantDetailsDictionary> populateFromCall);

        void GetTradeCaptureDictionariesTradeType(Action<TradeTypeDictionary> populateFromCall);
    }

}
