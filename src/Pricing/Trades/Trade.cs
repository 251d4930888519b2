/*
 * Describes one trade on a symbol, built from either a positional string array or a FidMessage.
 * Price, volume, bid and ask arrive as text and are parsed into numbers, so a missing or
 * unparsable value leaves zero. Most fields are readonly once constructed. Total traded volume,
 * mid price and net change on day are left at zero by every constructor and are filled in
 * afterwards through internal setters. ToString gives a comma-separated summary of the trade.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Trades
{
    public sealed class Trade
    {
        private readonly String _symbol;
        private readonly string _tradeId;
        private readonly double _price;
        private readonly long   _volume;
        private readonly String _date;
        private readonly String _time;
        private readonly String _type;
        private readonly double _touchBid;
        private readonly double _touchAsk;
        private readonly String _venue;
        private readonly String _currency;
        private long   _totalTradedVolume;
        private double _midPrice;
        private double _lastPriceNetChangeOnDay;

        internal Trade(String symbol, string tradeId, double price, long volume, String date, String time, String type, double touchBid, double touchAsk, String venue, String currency)
        {
            _symbol    = symbol;
            _tradeId   = tradeId;
            _price     = price;
            _volume    = volume;
            _date      = date;
            _time      = time;
            _type      = type;
            _touchBid  = touchBid;
            _touchAsk  = touchAsk;
            _venue     = venue;
            _currency  = currency;
        }

        /// <summary>
        /// Expects index 1 price, 2 volume, 3 date, 4 time, 5 type, 6 bid, 7 ask and 8 trade id,
        /// with 9 venue and 10 currency optional; an array shorter than nine elements throws on
        /// fields[8], and a ten-element array gets its venue from index 9 and a null currency.
        /// </summary>
        internal Trade(String strSymbol, string[] fields)
            : this(strSymbol, fields[8], 0, 0, fields[3], fields[4], fields[5], 0, 0, fields.Length>9 ? fields[9] : null, fields.Length>10 ? fields[10] : null)
        {
            // The chained constructor stores zero for these four fields, and TryParse also writes
            // zero when parsing fails, so "abc" as a price gives 0; parsing uses the current
            // culture's number format.
            Double.TryParse(fields[1], out _price);
            Int64.TryParse (fields[2], out _volume);
            Double.TryParse(fields[6], out _touchBid);
            Double.TryParse(fields[7], out _touchAsk);
        }

        /// <summary>
        /// Currency is never assigned here, so trades built from a FidMessage report a null
        /// Currency.
        /// </summary>
        internal Trade(String strSymbol, FidMessage msg)
        {
            // head
            _symbol = strSymbol;

            // mandatory fields
            _tradeId = msg.Get(FidTag.TR);
            // The results of these TryGet calls are ignored, so a missing date, time, type or
            // venue tag does not stop construction.
            msg.TryGet(FidTag.TD, out _date);
            msg.TryGet(FidTag.TM, out _time);
            msg.TryGet(FidTag.TP, out _type);
            msg.TryGet(FidTag.VN, out _venue);

            // optional fields
            string strValue;
            // Each numeric field is parsed only when its tag is present; an absent tag leaves the
            // default 0, and text that fails to parse also yields 0.
            if (msg.TryGet(FidTag.TRDPRC_1, out strValue))
            {
                Double.TryParse(strValue, out _price);
            }
            if (msg.TryGet(FidTag.TRDVOL_1, out strValue))
            {
                Int64.TryParse(strValue, out _volume);
            }
            if (msg.TryGet(FidTag.BID, out strValue))
            {
                Double.TryParse(strValue, out _touchBid);
            }
            if (msg.TryGet(FidTag.ASK, out strValue))
            {
                Double.TryParse(strValue, out _touchAsk);
            }
        }
        
        public String Symbol
        {
            get { return _symbol; }
        }
        
        public String Currency
        {
            get { return _currency; }
        }
        
        public string TradeId
        {
            get { return _tradeId; }
        }

        public double Price
        {
            get { return _price; }
        }

        public long Volume
        {
            get { return _volume; }
        }

        public String Date
        {
            get { return _date; }
        }

        public String Time
        {
            get { return _time; }
        }

        public String Type
        {
            get { return _type; }
        }

        public double TouchBid
        {
            get { return _touchBid; }
        }

        public double TouchAsk
        {
            get { return _touchAsk; }
        }

        /// <summary>
        /// No constructor sets this; it stays 0 until assembly code assigns it after the trade is
        /// built.
        /// </summary>
        public long TotalTradedVolume
        {
            get { return _totalTradedVolume; }
            internal set { _totalTradedVolume = value; }
        }

        public double MidPrice
        {
            get { return _midPrice; }
            internal set { _midPrice = value; }
        }

        public double LastPriceNetChangeOnDay
        {
            get { return _lastPriceNetChangeOnDay; }
            internal set { _lastPriceNetChangeOnDay = value; }
        }

        public String Venue
        {
            get { return _venue; }
        }

        /// <summary>
        /// Venue and Currency are left out, and numbers use the current culture's default
        /// formatting.
        /// </summary>
        public override string ToString()
        {
            return 
                "Symbol="+_symbol+
                ", TradeId="+_tradeId+
                ", Price=" + _price.ToString() +
                ", Volume=" + _volume.ToString() +
                ", Date="+_date +
                ", Time="+_time +
                ", Type="+_type+
                ", Bid="+_touchBid.ToString()+
                ", Ask="+_touchAsk.ToString()+
                ", TotalTradedVolume="+_totalTradedVolume.ToString()+
                ", MidPrice="+_midPrice.ToString()+
                ", LastPriceNetChangeOnDay="+_lastPriceNetChangeOnDay.ToString();
        }
    }
}
