using System;
using System.Globalization;
using System.Text.RegularExpressions;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Hedging
{
	public class ExposureHedgeMsgBuilder
    {
		//incoming

		protected const string MessageTypeHedgingOrdersListRequest = "UXHH";
		protected const string MessageTypeHedgingOrderListReject = "UXHR";

		protected const string OrderStatusReject = "8";

		protected const string MessageTypeAdvisedHedgeTradeSnapshotResponse = "UXHLR";
		protected const string MessageTypeAdvisedHedgeOrderUpdateBroadcast = "UXHOUB";
		protected const string ExecutionTypeNew = "0";

		//outgoing

		protected const string MessageTypeAdvisedHedgeOrderStateChange = "UXHOSC";
		protected const string MsgtypePlacetrade = "UXHPT";
		protected const string MessageTypeStopExposureFlow = "UXHSEF";

		protected const string MessageTypeAdvisedHedgeOrderStateChangeReject = "UXHOSCR";

		/// <summary>
		/// Splits the text on ';'. A segment that matches GeneratingGroup= followed by at least one
		/// character sets exposureBar to the rest of that segment, and a later match overwrites it.
		/// Every other segment is appended to reason with no separator. For example, "Too
		/// late;GeneratingGroup=G1;retry" gives reason "Too lateretry" and exposureBar "G1". Null
		/// text leaves both null; empty text gives reason "" because null + "" is "".
		/// </summary>
		private static void ParseTextTag(string text, out string reason, out string exposureBar)
		{
			reason = null;
			exposureBar = null;

			if (text is not null)
			{
				var splitted = text.Split(';');

				// The pattern is not anchored, so it matches GeneratingGroup= anywhere inside a
				// segment; a bare "GeneratingGroup=" with nothing after it fails .+ and goes into
				// reason.
				Regex regex = new("GeneratingGroup=(?<bar>.+)");

				foreach (var e in splitted)
				{
					var match = regex.Match(e);

					if (match.Success)
					{
						exposureBar = match.Groups["bar"].Value;
					}
					else
					{ 
						reason += e;
					}
				}
			}
		}

		/// <summary>
		/// Here Price is parsed to decimal and Size is passed on as raw text, the opposite of the
		/// broadcast parser below. Malformed values in Locked, Finished, Price, Side or UpdateIndex
		/// throw, while an unreadable SendingTime just becomes null.
		/// </summary>
		public static AdvisedHedgeTradeSnapshotResponseEventArgs ParseAdvisedHedgeTradeSnapshotResponse(FixMessage fixMessage)
		{
			ParseTextTag(GetFixValue(fixMessage, FixTag.Text2), out var reason, out var exposureBar);

			var e = new AdvisedHedgeTradeSnapshotResponseEventArgs(
				  GetFixValue(fixMessage, FixTag.ExposureId)
				, FixToBool(fixMessage, FixTag.Locked)
				, GetFixValue(fixMessage, FixTag.LockedOrRejectedBy)
				, GetFixValue(fixMessage, FixTag.MsgType2)
				, FixToDecimal(fixMessage, FixTag.Price)
				, GetFixValue(fixMessage, FixTag.OrdStatus)
				, GetFixValue(fixMessage, FixTag.OrdType)
				, GetFixValue(fixMessage, FixTag.Size)
				, GetFixValue(fixMessage, FixTag.SenderCompId)
				, FixToDateTime(fixMessage, FixTag.SendingTime)
				, FixToEnum<TradeDirection>(fixMessage, FixTag.Side)
				, GetFixValue(fixMessage, FixTag.Symbol)
				, GetFixValue(fixMessage, FixTag.TargetCompId)
				, GetFixValue(fixMessage, FixTag.TimeInForce)
				, FixToBool(fixMessage, FixTag.Finished)
				, FixToInt(fixMessage, FixTag.UpdateIndex_17403)
				, reason
				, GetFixValue(fixMessage, FixTag.OrderId)
				, exposureBar
                );

			return e;
		}

		/// <summary>
		/// Passes every field on as raw text, so nothing here can fail on format; the Text2 value
		/// goes through whole, without ParseTextTag.
		/// </summary>
		public static HedgingOrderListRejectEventArgs ParseHedgingOrderListReject(FixMessage fixMessage)
		{
			var e = new HedgingOrderListRejectEventArgs(
				GetFixValue(fixMessage, FixTag.MsgType2),
				GetFixValue(fixMessage, FixTag.OrdStatus),
				GetFixValue(fixMessage, FixTag.RefSeqNum),
				GetFixValue(fixMessage, FixTag.Text2),
				GetFixValue(fixMessage, FixTag.ExposureId)
				);

			return e;
		}

		public static AdvisedHedgeOrderStateChangeRejectionEventArgs ParseAdvisedHedgeOrderStateChangeRejection(FixMessage fixMessge)
		{
			var e = new AdvisedHedgeOrderStateChangeRejectionEventArgs(
				GetFixValue(fixMessge, FixTag.MsgType2),
				GetFixValue(fixMessge, FixTag.ExposureId),
				GetFixValue(fixMessge, FixTag.Text2));

			return e;
		} 

		/// <summary>
		/// Unlike the snapshot parser, Price stays text and Size is parsed to decimal; UpdateType
		/// is parsed into UpdateType2 by name or number.
		/// </summary>
		public static AdvisedHedgeOrderUpdateBroadcastEventArgs ParseAdvisedHedgeOrderUpdateBroadcast(FixMessage fixMessage)
		{
			ParseTextTag(GetFixValue(fixMessage, FixTag.Text2), out var reason, out var exposureBar);

			var e = new AdvisedHedgeOrderUpdateBroadcastEventArgs(
				  GetFixValue(fixMessage, FixTag.ExposureId)
				, GetFixValue(fixMessage, FixTag.OrderId)
				, GetFixValue(fixMessage, FixTag.Symbol)
				, GetFixValue(fixMessage, FixTag.Price)
				, GetFixValue(fixMessage, FixTag.ExecId)
				, FixToEnum<TradeDirection>(fixMessage, FixTag.Side)
				, FixToDecimal(fixMessage, FixTag.Size)
				, GetFixValue(fixMessage, FixTag.OrdType)
				, GetFixValue(fixMessage, FixTag.TimeInForce)
				, GetFixValue(fixMessage, FixTag.OrdStatus)
				, GetFixValue(fixMessage, FixTag.SenderCompId)
				, GetFixValue(fixMessage, FixTag.TargetCompId)
				, FixToDateTime(fixMessage, FixTag.SendingTime)
				, FixToEnum<UpdateType2>(fixMessage, FixTag.UpdateType)
				, GetFixValue(fixMessage, FixTag.LockedOrRejectedBy)
				, FixToBool(fixMessage, FixTag.Locked)
				, GetFixValue(fixMessage, FixTag.MsgType2)
				, GetFixValue(fixMessage, FixTag.ExecType)
				, reason
				, exposureBar
				);

			return e;
		}

		/// <summary>
		/// Accepts "true"/"false" in any case through bool.TryParse, "y"/"n" in any case, and
		/// "1"/"0"; a missing or empty value gives null, and anything else, such as "yes", throws
		/// InvalidOperationException.
		/// </summary>
		private static bool? FixToBool(FixMessage fixMessage, FixTag fixTag)
		{
			string val = GetFixValue(fixMessage, fixTag);

			if (String.IsNullOrEmpty(val)) 
				return null;

            if (bool.TryParse(val, out bool b))
                return b;
            else if (val.ToLowerInvariant() == "y" || val == "1")
                return true;
            else if (val.ToLowerInvariant() == "n" || val == "0")
                return false;
            else
                throw new InvalidOperationException(String.Format("Could not parse {0} as bool", val));
        }

        /// <summary>
        /// The "null" check is case-sensitive, so "NULL" or "Null" is returned as text.
        /// </summary>
        private static string GetFixValue(FixMessage fixMessage, FixTag fixTag)
		{
			string val;

			if (fixMessage.TryGet(fixTag, out val))
			{
				if (val == "null")
					return null;
				else
					return val;
			}
			else
				return null;
		}

        /// <summary>
        /// Parses with the current thread culture, unlike FixToDecimal below, so the accepted
        /// decimal separator depends on the thread.
        /// </summary>
        private static double? FixToDouble(FixMessage fixMessage, FixTag fixTag)
        {
			string val = GetFixValue(fixMessage, fixTag);

			if (val == null)
				return null;

			return Double.Parse(GetFixValue(fixMessage, fixTag));
        }

		private static decimal? FixToDecimal(FixMessage fixMessage, FixTag fixTag)
		{
			string val = GetFixValue(fixMessage, fixTag);

			if (val == null)
				return null;

			// Uses the invariant culture, so the decimal separator does not depend on the thread
			// culture.
			return Decimal.Parse(val, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Tries the millisecond, second and minute layouts in turn, and a value matching none of
		/// them gives null rather than an exception. AssumeUniversal reads the text as UTC; without
		/// AdjustToUniversal, .NET returns the result converted to local time with Kind Local.
		/// </summary>
		private static DateTime? FixToDateTime(FixMessage fixMessage, FixTag fixTag)
		{
			string val = GetFixValue(fixMessage, fixTag);

			if (val == null)
				return null;

			string[] formats = new string[]
            {
				"yyyyMMdd-HH:mm:ss.fff",
				"yyyyMMdd-HH:mm:ss",
				"yyyyMMdd-HH:mm"
			};

			DateTime resultDate;
			if (DateTime.TryParseExact(val, formats, null, DateTimeStyles.AssumeUniversal, out resultDate))
			{
				return resultDate;
			}
			else
            {
				return null;
			}
		}

		/// <summary>
		/// Enum.Parse is case-sensitive and accepts member names or numeric strings, and a number
		/// with no matching member still parses; an unknown name throws ArgumentException.
		/// </summary>
		private static T? FixToEnum<T>(FixMessage fixMessage, FixTag fixTag) where T : struct
        {
			string val = GetFixValue(fixMessage, fixTag);

			if (val == null)
				return null;

			return (T) Enum.Parse(typeof(T), val);
		}


		/// <summary>
		/// Uses the current culture and throws FormatException on non-integer text and
		/// OverflowException outside the int range.
		/// </summary>
		private static int? FixToInt(FixMessage fixMessage, FixTag fixTag)
		{
			string val = GetFixValue(fixMessage, fixTag);

			if (val == null)
				return null;

			return int.Parse(val);
		}

		/// <summary>
		/// Enums are written as their integer value, and DateTime in the millisecond FIX layout
		/// with no time zone conversion, so a local time is sent as it is. Any other value uses its
		/// own ToString, which for numbers follows the current culture.
		/// </summary>
		protected static string ConvertToString<T>(T tval)
		{
			string val;

			if (tval is Enum)
			{
				val = Convert.ToInt32(tval).ToString(NumberFormatInfo.InvariantInfo);
			}
			else if (tval is DateTime)
			{
				val = Convert.ToDateTime((object)tval).ToString("yyyyMMdd-HH:mm:ss.fff");
			}
			else
			{
				val = tval.ToString();
			}

			return val;
		}

		protected static void SetIfNotNull<TNull>(FixMessage msg, FixTag tag, TNull? value)
            where TNull : struct
        {
			SetIfNotNull<TNull>(msg, tag, value, false);
		}

		/// <summary>
		/// Overload for nullable structs: with no value the tag is left unset, or, when throwIfNull
		/// is set, an ArgumentException naming the tag is thrown. Strings resolve to the class
		/// overload below instead.
		/// </summary>
		protected static void SetIfNotNull<TNull>(FixMessage msg, FixTag tag, TNull? value, bool throwIfNull)
			where TNull : struct
		{
			if (value.HasValue)
			{
				msg.Set(tag, ConvertToString<TNull>(value.Value));
			}
			else
			{
				if (throwIfNull)
					throw new ArgumentException(String.Format("Null value for FIX tag {0}", tag));
			}
		}

		protected static void SetIfNotNull<T>(FixMessage msg, FixTag tag, T value)
			where T : class
		{
			SetIfNotNull<T>(msg, tag, value, false);
		}

		/// <summary>
		/// Overload for reference types such as strings, with the same skip-or-throw rule for null
		/// as the struct overload.
		/// </summary>
		protected static void SetIfNotNull<T>(FixMessage msg, FixTag tag, T value, bool throwIfNull)
			where T : class
		{
			if (value is not null)
			{
				msg.Set(tag, ConvertToString<T>(value));
			}
			else
			{
				if (throwIfNull)
					throw new ArgumentException(String.Format("Null value for FIX tag {0}", tag));
			}
		}

		//outgoing

		protected FixMessage AdvisedHedgeOrderStateChangeMsg(
			  string exposureId
			, string originalClientOrderId
			, string senderCompId
			, string targetCompId
			, DateTime? transactTime
			, UpdateType1? updateType
			, string lockedOrRejectedBy
			)
		{
			// Only the exposure id is required and throws when null; every other field is simply
			// left out when null. The message type is always the state-change code.
			var msg = new FixMessage();

			SetIfNotNull(msg, FixTag.ExposureId, exposureId, true);

			SetIfNotNull(msg, FixTag.OriginalClientOrderId, originalClientOrderId);
			SetIfNotNull(msg, FixTag.SenderCompId, senderCompId);
			SetIfNotNull(msg, FixTag.TargetCompId, targetCompId);

			SetIfNotNull(msg, FixTag.TransactTime, transactTime);

			SetIfNotNull(msg, FixTag.MsgType2,                              MessageTypeAdvisedHedgeOrderStateChange);
			SetIfNotNull(msg, FixTag.UpdateType,                            updateType);
			SetIfNotNull(msg, FixTag.LockedOrRejectedBy,                    lockedOrRejectedBy);

			return msg;
		}

		protected FixMessage AdvisedHedgeOrderStateChangeMsg(
			  string exposureId
			, string originalClientOrderId
			, string senderCompId
			, string targetCompId
			, DateTime? transactTime
			, UpdateType1? updateType
			, string lockedOrRejectedBy
			, string rejectReason
			)
		{
			// Same as the overload above, with the reject reason added in the Text tag; the
			// message type is still the state-change code.
			var msg = new FixMessage();

			SetIfNotNull(msg, FixTag.ExposureId, exposureId, true);

			SetIfNotNull(msg, FixTag.OriginalClientOrderId, originalClientOrderId);
			SetIfNotNull(msg, FixTag.SenderCompId, senderCompId);
			SetIfNotNull(msg, FixTag.TargetCompId, targetCompId);

			SetIfNotNull(msg, FixTag.TransactTime, transactTime);

			SetIfNotNull(msg, FixTag.MsgType2,                              MessageTypeAdvisedHedgeOrderStateChange);
			SetIfNotNull(msg, FixTag.UpdateType,                            updateType);
			SetIfNotNull(msg, FixTag.LockedOrRejectedBy,                    lockedOrRejectedBy);
			SetIfNotNull(msg, FixTag.Text,                                  rejectReason);

			return msg;
		}

		protected FixMessage HedgingOrdersListRequestMsg(
			  string exposureId
			, string senderCompId
			, string targetCompId
			)
		{
			// Every field is required, so a null argument throws ArgumentException and no message
			// is returned.
			var msg = new FixMessage();

			SetIfNotNull(msg, FixTag.MsgType2,                              MessageTypeHedgingOrdersListRequest, true);
			SetIfNotNull(msg, FixTag.ExposureId,                            exposureId, true);
			SetIfNotNull(msg, FixTag.SenderCompId,                          senderCompId, true);
			SetIfNotNull(msg, FixTag.TargetCompId,                          targetCompId, true);

			return msg;
		}

		protected FixMessage StopExposureFlowMsg(
			  string symbol
			, string senderCompId
			, string targetCompId
			)
		{ 
			// No field is required; a null symbol or comp id gives a message without that tag.
			var msg = new FixMessage();

			SetIfNotNull(msg, FixTag.MsgType2,  MessageTypeStopExposureFlow);			
			SetIfNotNull(msg, FixTag.Symbol,    symbol);
			SetIfNotNull(msg, FixTag.SenderCompId, senderCompId);
			SetIfNotNull(msg, FixTag.TargetCompId, targetCompId);

			return msg;
		}

	}
}
