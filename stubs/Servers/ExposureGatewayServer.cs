// Stand-in for the exposure gateway (not available here): the advised hedge orders of
// stubs/data/hedges.xml, for the users in stubs/data/users.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The exposure gateway (ExposureGateway). Requests carry their type in MsgType; replies go to
    /// the request's group, order updates are broadcast on ExposureBroadcast.
    /// - Hedge order list (UXHH, the request's id in ExposureId, SenderCompID a user): one UXHLR
    ///   per live hedge order (ExposureId, OrderId, Symbol, Side, Price, Size, OrdType, TimeInForce,
    ///   OrdStatus, Locked Y/N, LockedOrRejectedBy, Text "reason;GeneratingGroup=group"), numbered
    ///   in UpdateIndex, the last with Finished=Y (one UXHLR with only Finished=Y for none); an
    ///   unknown user gets UXHR (OrdStatus 8, RefSeqNum and ExposureId the request's id, Text).
    /// - State change (UXHOSC: ExposureId, UpdateType 1 delete / 2 lock / 3 unlock,
    ///   LockedOrRejectedBy): the order changes and its UXHOUB is broadcast (UpdateType 2 update or
    ///   3 delete, ExecType 5 or 4); an unknown or finished exposure, or one locked by another
    ///   user, gets UXHOSCR with the reason in Text.
    /// - Stop exposure flow (UXHSEF, Symbol): every live hedge order of the symbol is deleted and
    ///   its UXHOUB broadcast.
    /// </summary>
    public class ExposureGatewayServer : StandInServer
    {
        public const string Name = "ExposureGateway";
        public const string BroadcastGroup = "ExposureBroadcast";

        private readonly XElement _users;
        private readonly List<Dictionary<string, string>> _hedges;
        private readonly object _sync = new object();
        private int _execIds;

        public ExposureGatewayServer() : base(Name)
        {
            _users = XElement.Load(DataFile("users.xml"));
            _hedges = XElement.Load(DataFile("hedges.xml")).Elements("Hedge")
                .Select(h => h.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value)).ToList();
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            switch (request.Get(FixTag.MsgType))
            {
                case "UXHH":
                    AnswerList(request, replyGroup);
                    break;
                case "UXHOSC":
                    AnswerStateChange(request, replyGroup);
                    break;
                case "UXHSEF":
                    StopFlow(request);
                    break;
            }
        }

        private void AnswerList(FixMessage request, string replyGroup)
        {
            string user = request.Get(FixTag.SenderCompID);
            if (!_users.Elements("User").Any(u => (string)u.Attribute("Name") == user))
            {
                var reject = new FixMessage();
                reject.Set(FixTag.MsgType, "UXHR");
                reject.Set(FixTag.OrdStatus, "8");
                reject.Set(FixTag.RefSeqNum, request.Get(FixTag.ExposureId));
                reject.Set(FixTag.ExposureId, request.Get(FixTag.ExposureId));
                reject.Set(FixTag.Text, "Unknown user " + user);
                Reply(replyGroup, reject);
                return;
            }

            List<FixMessage> replies;
            lock (_sync)
                replies = _hedges.Where(IsLive).Select(h => Order(h, "UXHLR", user)).ToList();
            if (replies.Count == 0)
            {
                var none = new FixMessage();
                none.Set(FixTag.MsgType, "UXHLR");
                replies.Add(none);
            }
            for (int i = 0; i < replies.Count; i++)
            {
                replies[i].Set(FixTag.UpdateIndex_17403, (i + 1).ToString(CultureInfo.InvariantCulture));
                if (i == replies.Count - 1)
                    replies[i].Set(FixTag.Finished, "Y");
                Reply(replyGroup, replies[i]);
            }
        }

        private void AnswerStateChange(FixMessage request, string replyGroup)
        {
            string id = request.Get(FixTag.ExposureId);
            string user = request.Get(FixTag.LockedOrRejectedBy) ?? request.Get(FixTag.SenderCompID);
            string type = request.Get(FixTag.UpdateType);
            FixMessage update = null;
            string reason;
            lock (_sync)
            {
                var hedge = _hedges.FirstOrDefault(h => h["ExposureId"] == id);
                string lockedBy = hedge != null && hedge["Locked"] == "Y" ? hedge["LockedBy"] : null;
                reason = hedge == null || !IsLive(hedge) ? "Unknown exposure " + id
                    : lockedBy != null && lockedBy != user ? "Locked by " + lockedBy
                    : type != "1" && type != "2" && type != "3" ? "Unknown update type " + type
                    : null;
                if (reason == null)
                {
                    if (type == "1")
                    {
                        hedge["OrdStatus"] = "4";
                    }
                    else
                    {
                        hedge["Locked"] = type == "2" ? "Y" : "N";
                        hedge["LockedBy"] = type == "2" ? user : null;
                    }
                    update = Update(hedge, request.Get(FixTag.SenderCompID));
                }
            }

            if (update != null)
            {
                Broadcast(BroadcastGroup, update.ToString());
                return;
            }
            var reject = new FixMessage();
            reject.Set(FixTag.MsgType, "UXHOSCR");
            reject.Set(FixTag.ExposureId, id);
            reject.Set(FixTag.Text, reason);
            Reply(replyGroup, reject);
        }

        private void StopFlow(FixMessage request)
        {
            string symbol = request.Get(FixTag.Symbol);
            List<FixMessage> updates;
            lock (_sync)
                updates = _hedges.Where(h => IsLive(h) && h["Symbol"] == symbol).Select(h =>
                {
                    h["OrdStatus"] = "4";
                    return Update(h, request.Get(FixTag.SenderCompID));
                }).ToList();
            foreach (var update in updates)
                Broadcast(BroadcastGroup, update.ToString());
        }

        private static bool IsLive(Dictionary<string, string> hedge)
        {
            return hedge["OrdStatus"] != "4";
        }

        /// <summary>
        /// An order update (UXHOUB) of the hedge as it now stands: an update, or a delete once
        /// finished.
        /// </summary>
        private FixMessage Update(Dictionary<string, string> hedge, string user)
        {
            var update = Order(hedge, "UXHOUB", user);
            bool deleted = !IsLive(hedge);
            update.Set(FixTag.UpdateType, deleted ? "3" : "2");
            update.Set(FixTag.ExecType, deleted ? "4" : "5");
            update.Set(FixTag.ExecID, "HX" + (++_execIds).ToString(CultureInfo.InvariantCulture));
            return update;
        }

        private FixMessage Order(Dictionary<string, string> hedge, string type, string user)
        {
            var message = new FixMessage();
            message.Set(FixTag.MsgType, type);
            message.Set(FixTag.ExposureId, hedge["ExposureId"]);
            message.Set(FixTag.OrderID, hedge["OrderId"]);
            message.Set(FixTag.Symbol, hedge["Symbol"]);
            message.Set(FixTag.Side, hedge["Side"]);
            message.Set(FixTag.Price, hedge["Price"]);
            message.Set(FixTag.Size, hedge["Size"]);
            message.Set(FixTag.OrdType, hedge["OrdType"]);
            message.Set(FixTag.TimeInForce, hedge["TimeInForce"]);
            message.Set(FixTag.OrdStatus, hedge["OrdStatus"]);
            message.Set(FixTag.Locked, hedge["Locked"]);
            hedge.TryGetValue("LockedBy", out string lockedBy);
            message.Set(FixTag.LockedOrRejectedBy, lockedBy);
            message.Set(FixTag.Text, hedge["Reason"] + ";GeneratingGroup=" + hedge["Group"]);
            message.Set(FixTag.SenderCompID, Name);
            message.Set(FixTag.TargetCompID, user);
            message.Set(FixTag.SendingTime, FixValueConvert.From(DateTime.UtcNow));
            return message;
        }
    }
}
