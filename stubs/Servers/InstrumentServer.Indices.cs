// Stand-in for the instrument server (not available here), its stock indices: answers from
// stubs/data/indices.xml, with each constituent's suffix from stubs/data/instruments.xml.
using System;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    public partial class InstrumentServer
    {
        private readonly Lazy<XElement> _indices = new Lazy<XElement>(() => XElement.Load(DataFile("indices.xml")));

        /// <summary>
        /// The index list (Ui: one Ui whose tag 58 holds Collections/Collection, one per index) and
        /// an index's constituents (UI with the index id in tag 65: one UI with that id and, in tag
        /// 58, Stocks/Stock with Symbol and AddInfo1, the symbol's suffix; an unknown index gets an
        /// empty Stocks). Each reply carries the request's SenderSubID as its TargetSubID. True when
        /// the request was one of these.
        /// </summary>
        private bool AnswerIndexRequest(FixMessage request, string replyGroup)
        {
            XElement text;
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, request.Get(FixTag.MsgType));
            switch (request.Get(FixTag.MsgType))
            {
                case "Ui":
                    text = new XElement("Collections", _indices.Value.Elements("Index").Select(index =>
                        new XElement("Collection", index.Attributes().Select(a => new XElement(a.Name, a.Value)))));
                    break;
                case "UI":
                    string id = request.Get(FixTag.SymbolSfx) ?? string.Empty;
                    XElement found = _indices.Value.Elements("Index").FirstOrDefault(i => (string)i.Attribute("Id") == id);
                    text = new XElement("Stocks", found?.Elements("Stock").Select(stock => new XElement("Stock",
                        new XElement("Symbol", (string)stock.Attribute("Symbol")),
                        new XElement("AddInfo1", SuffixOf((string)stock.Attribute("Symbol"))))));
                    reply.Set(FixTag.SymbolSfx, id);
                    break;
                default:
                    return false;
            }

            reply.Set(FixTag.TargetCompID, request.Get(FixTag.SenderCompID));
            reply.Set(FixTag.TargetSubID, request.Get(FixTag.SenderSubID) ?? string.Empty);
            reply.Set(FixTag.Text, text.ToString(SaveOptions.DisableFormatting));
            Reply(replyGroup, reply);
            return true;
        }

        private string SuffixOf(string symbol)
        {
            return (string)_instruments.Descendants("Instrument")
                .FirstOrDefault(i => (string)i.Attribute("Symbol") == symbol)?.Attribute("SymbolSfx") ?? string.Empty;
        }
    }
}
