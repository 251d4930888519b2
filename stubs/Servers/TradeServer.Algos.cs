// Stand-in for the trade server (not available here), its algorithmic-order and RSP part: the
// strategies it runs from stubs/data/algoorders.xml, the RSP's quotes from stubs/data/rsp.xml and
// prices.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The trade server's algorithmic orders and retail-service-provider quotes, answered on the
    /// request's group:
    /// - Algo order (35=D with the strategy code in StrategyId): 35=8 OrdStatus=0 with an OrderID and
    ///   the strategy XML as AlgorithmicTradeParamsString; rejected (OrdStatus=8, reason in
    ///   OrdRejReason and Text) for a strategy not run, a size above its maximum or a closed symbol.
    /// - Algo amend (35=G with StrategyId, OrigClientOrderID): a working algo order takes the new
    ///   size, price and parameters under the new ClOrdID, 35=8 OrdStatus=5; otherwise 35=9 with
    ///   the reason in Text (or 35=8 OrdStatus=8 when the amend itself breaks a rule above).
    /// - Quote request (35=R to TargetCompID RSP, the instrument in the NoRelatedSym group): 35=S
    ///   with QuoteReqID, a QuoteID, the instrument's bid and ask from prices.xml for the size
    ///   asked, in the currency asked (else the instrument's in rsp.xml); 35=b with the reason in Text for an instrument the RSP does not quote.
    /// </summary>
    public partial class TradeServer
    {
        private XElement _algoData;
        private XElement _rspData;
        private Dictionary<string, XElement> _quotePrices;
        private readonly Dictionary<string, Dictionary<FixTag, string>> _algoOrders = new Dictionary<string, Dictionary<FixTag, string>>();
        private int _algoOrderIds;
        private int _quoteIds;

        partial void OnAlgoOrHedgeMessage(FixMessage request, string replyGroup)
        {
            switch (request.Get(FixTag.MsgType))
            {
                case "D":
                case "G":
                    if (request.Exists(FixTag.StrategyId))
                        AnswerAlgoOrder(request, replyGroup);
                    break;
                case "R":
                    if (request.Get(FixTag.TargetCompID) == "RSP")
                        AnswerQuoteRequest(request, replyGroup);
                    break;
            }
        }

        private void AnswerAlgoOrder(FixMessage request, string replyGroup)
        {
            if (_algoData == null)
                _algoData = XElement.Load(DataFile("algoorders.xml"));

            string id = request.Get(FixTag.ClOrdID);
            string original = request.Get(FixTag.OrigClientOrderID);
            bool amend = request.Get(FixTag.MsgType) == "G";
            FixMessage reply;
            lock (_sync)
            {
                Dictionary<FixTag, string> order = null;
                string unknown = null;
                if (amend)
                {
                    if (original == null || !_algoOrders.TryGetValue(original, out order))
                        unknown = "Unknown order";
                    else if (order[FixTag.OrdStatus] != "0")
                        unknown = "Order not working";
                }

                if (unknown != null)
                {
                    reply = new FixMessage();
                    reply.Set(FixTag.MsgType, "9");
                    reply.Set(FixTag.OrdStatus, order == null ? "8" : order[FixTag.OrdStatus]);
                    reply.Set(FixTag.Text, unknown);
                    reply.Set(FixTag.ClOrdID, id);
                    reply.Set(FixTag.OrigClientOrderID, original);
                }
                else
                {
                    var placed = new Dictionary<FixTag, string>();
                    foreach (FixTag tag in new[] { FixTag.Symbol, FixTag.SecurityExchange, FixTag.Side, FixTag.OrdType, FixTag.Price, FixTag.OrderQty, FixTag.Account, FixTag.StrategyId })
                        if (request.Exists(tag))
                            placed[tag] = request.Get(tag);
                    placed[FixTag.ClOrdID] = id;
                    placed[FixTag.OrderID] = order != null ? order[FixTag.OrderID] : "ALG" + (++_algoOrderIds).ToString(CultureInfo.InvariantCulture);
                    placed[FixTag.AlgorithmicTradeParamsString] = request.Get(FixTag.OriginalData);
                    placed[FixTag.CumQty] = "0";

                    string reason = AlgoRejectReason(request);
                    placed[FixTag.OrdStatus] = reason != null ? "8" : amend ? "5" : "0";
                    placed[FixTag.LeavesQty] = reason != null ? "0" : placed[FixTag.OrderQty];
                    reply = AlgoExecutionReport(placed);
                    if (reason != null)
                    {
                        reply.Set(FixTag.OrdRejReason, reason);
                        reply.Set(FixTag.Text, reason);
                    }
                    else
                    {
                        if (amend)
                        {
                            order[FixTag.OrdStatus] = "5";
                            reply.Set(FixTag.OrigClientOrderID, original);
                        }
                        placed[FixTag.OrdStatus] = "0";
                        _algoOrders[id] = placed;
                    }
                }
            }
            Reply(replyGroup, reply);
        }

        /// <summary>
        /// Why the data refuses an algo order, or null when it takes it.
        /// </summary>
        private string AlgoRejectReason(FixMessage request)
        {
            string code = request.Get(FixTag.StrategyId);
            XElement strategy = _algoData.Elements("Strategy").FirstOrDefault(s => (string)s.Attribute("Code") == code);
            if (strategy == null)
                return (string)_algoData.Attribute("UnknownStrategy") + ": " + code;
            decimal.TryParse(request.Get(FixTag.OrderQty), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal size);
            if (size > (decimal)strategy.Attribute("MaxSize"))
                return (string)_algoData.Attribute("AboveMaxSize") + " (" + (string)strategy.Attribute("MaxSize") + ")";
            XElement closed = _algoData.Elements("Closed").FirstOrDefault(c => (string)c.Attribute("Symbol") == request.Get(FixTag.Symbol));
            return closed != null ? (string)closed.Attribute("Reason") : null;
        }

        private FixMessage AlgoExecutionReport(Dictionary<FixTag, string> order)
        {
            var report = new FixMessage();
            report.Set(FixTag.MsgType, "8");
            foreach (var field in order)
                if (field.Value != null)
                    report.Set(field.Key, field.Value);
            report.Set(FixTag.ExecType, order[FixTag.OrdStatus]);
            report.Set(FixTag.ExecID, "X" + (++_execIds).ToString(CultureInfo.InvariantCulture));
            report.Set(FixTag.TransactTime, FixValueConvert.From(DateTime.UtcNow));
            return report;
        }

        private void AnswerQuoteRequest(FixMessage request, string replyGroup)
        {
            if (_rspData == null)
            {
                _rspData = XElement.Load(DataFile("rsp.xml"));
                _quotePrices = XElement.Load(DataFile("prices.xml")).Elements("Price")
                    .ToDictionary(p => (string)p.Attribute("Symbol"), StringComparer.Ordinal);
            }

            FixSimpleEntrySortedDictionary related = request.TryGetComplexEntry(FixTag.NoRelatedSym, out FixComplexEntry group) && group.Entries.Count > 0
                ? group.Entries[0] : new FixSimpleEntrySortedDictionary();
            string symbol = related.Get(FixTag.Symbol);
            decimal.TryParse(related.Get(FixTag.OrderQty), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal size);

            XElement instrument = _rspData.Elements("Instrument").FirstOrDefault(i => (string)i.Attribute("Symbol") == symbol);
            string reason = instrument == null || !_quotePrices.ContainsKey(symbol) ? (string)_rspData.Attribute("NotListed")
                : (string)instrument.Attribute("Quoted") == "N" ? (string)instrument.Attribute("Reason")
                : size > (decimal)instrument.Attribute("MaxSize") ? (string)_rspData.Attribute("AboveMaxSize")
                : null;

            var reply = new FixMessage();
            reply.Set(FixTag.SenderCompID, "RSP");
            reply.Set(FixTag.TargetCompID, request.Get(FixTag.SenderCompID));
            reply.Set(FixTag.QuoteReqId, request.Get(FixTag.QuoteReqId));
            reply.Set(FixTag.Symbol, symbol);
            if (reason != null)
            {
                reply.Set(FixTag.MsgType, "b");
                reply.Set(FixTag.Text, reason);
            }
            else
            {
                XElement price = _quotePrices[symbol];
                string quantity = size.ToString(CultureInfo.InvariantCulture);
                reply.Set(FixTag.MsgType, "S");
                lock (_sync)
                    reply.Set(FixTag.QuoteId, "RSPQ" + (++_quoteIds).ToString(CultureInfo.InvariantCulture));
                reply.Set(FixTag.Currency, related.Get(FixTag.Currency) ?? (string)instrument.Attribute("Currency"));
                reply.Set(FixTag.BidPx, (string)price.Attribute("Bid"));
                reply.Set(FixTag.BidSize, quantity);
                reply.Set(FixTag.OfferPx, (string)price.Attribute("Ask"));
                reply.Set(FixTag.OfferSize, quantity);
            }
            Reply(replyGroup, reply);
        }
    }
}
