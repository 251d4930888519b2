/*
 * Base for algorithmic orders whose strategy parameters live in a generated XML-serializable model
 * of type T. SerializeGeneratedAlgoModel and DeserializeAlgoModel move that model to and from XML,
 * checking it against the schema chosen for the strategy. GetFixMessage assembles a FIX new-order
 * message from the order's instrument, size, price, side and account selection, then embeds the
 * validated model XML. It returns null when that validation fails, so callers must check for null
 * before using the message.
 */
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.OrderManager.Public;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CALRIRIX.Business.Algos.Enumerations;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public abstract class L2AlgoOrder<T> : L2AlgoOrderBase
    {
        /// <summary>
        /// Taken from the singleton when the order object is built; supplies the sender comp ID and
        /// the client IP used in GetFixMessage.
        /// </summary>
        private readonly IUserManager _userManager = UserManager.Instance;

        protected L2AlgoOrder()
        {
        }

        /// <summary>
        /// The strategy parameters that GetFixMessage serializes into the message; subclasses set
        /// it, for example to an empty model in their constructor.
        /// </summary>
        public T GeneratedModel { get; set; }
        /// <summary>
        /// Serialize on a order
        /// </summary>
        /// <param name="algoModelBase">The <see cref="T"/></param>
        /// <returns>The <see cref="XmlDocument"/></returns>
        protected XmlDocument SerializeGeneratedAlgoModel(T algoModelBase)
        {
            var xmlDocument = new XmlDocument();
            using (var stream = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(stream, algoModelBase);
                // Serialize leaves the stream positioned at its end; without rewinding, Load would
                // find no content to read.
                stream.Seek(0, SeekOrigin.Begin);
                xmlDocument.Load(stream);
            }
            return xmlDocument;
        }

        /// <summary>
        /// Parses Xml data into stated type.
        /// </summary>
        /// <param name="xmlData">The <see cref="string"/>.</param>
        /// <param name="strategy">The <see cref="AlgorithmicStrategyType"/>.</param>
        /// <returns>Strongly typed order.</returns>
        public static T DeserializeAlgoModel(string xmlData, AlgorithmicStrategyType strategy)
        {
            T deserializedOrder = default(T);
            var xmlDocument = new XmlDocument();
            // LoadXml sits outside any try, so text that is not well-formed XML throws to the
            // caller rather than yielding a default result.
            xmlDocument.LoadXml(xmlData);

            if (ValidateXmlDoc(xmlDocument, GetSchemaForStrategyType(strategy)))
            {
                using (XmlReader reader = new XmlNodeReader(xmlDocument))
                {
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    deserializedOrder = (T)xmlSerializer.Deserialize(reader);
                }
            }
            else
            {
                // In this fallback the same serializer is tried anyway, guarded by CanDeserialize,
                // which is true only when the reader is on a root element the serializer for T
                // recognises. If it is not, or if deserializing throws, default(T) is returned,
                // which is null for a reference model.
                Logger.Log(LogLevel.Error, "ALGO xml document did not match Schema. Using backup deseralizer method.");
                try
                {
                    using (XmlReader reader = new XmlNodeReader(xmlDocument))
                    {
                        var xmlSerializer = new XmlSerializer(typeof(T));
                        if (xmlSerializer.CanDeserialize(reader))
                        {
                            deserializedOrder = (T)xmlSerializer.Deserialize(reader);
                        }
                    }
                }
                catch (Exception)
                {
                    Logger.Log(LogLevel.Error, "Backup deseralizer for ALGO xml doucment has failed.");
                }

            }
            return deserializedOrder;
        }

        public override FixMessage GetFixMessage(string clientOrderId)
        {
            var message = new FixMessage();

            // D is the FIX New Order Single type; the amend subclass overwrites it with G after
            // this method returns.
            message.Set(FixTag.MsgType, "D");
            message.Set(FixTag.SenderCompID, _userManager.L2UserName);
            if (MainSessionView.Instance.WasLoginLDAP) message.Set(FixTag.LDAPUsername, MainSessionView.Instance.LDAPUsername);
            message.Set(FixTag.TargetCompID, Instrument.Exchange.ExchangeID);

            // One UTC timestamp is used for both SendingTime and TransactTime, so the two always
            // agree.
            var timeStamp = FixValueConvert.From(DateTime.UtcNow);

            message.Set(FixTag.SendingTime, timeStamp);
            message.Set(FixTag.TransactTime, timeStamp);
            message.Set(FixTag.ClOrdID, clientOrderId);
            message.Set(FixTag.InitiatorUserID, "CALRIRIX Dealer");
            // HandlInst 1 in FIX means automated execution with no broker intervention.
            message.Set(FixTag.HandlInst, "1");


            // The populator is given the message and the instrument, and it is disposed as soon as
            // Populate returns.
            using (var orderPopulator = new OrderPopulator())
            {
                orderPopulator.Populate(message, Instrument);
            }

            message.Set(FixTag.OrderQty, Size.ToString(CultureInfo.InvariantCulture));
            // FIX OrdType 1 is Market and 2 is Limit; every non-market AlgorithmicOrderType is
            // sent as 2, and only those orders carry a Price.
            message.Set(FixTag.OrderType, OrderType == AlgorithmicOrderType.Market ? "1" : "2");

            if (!string.IsNullOrEmpty(OriginalClientOrderId))
            {
                message.Set(FixTag.OrigCOID, OriginalClientOrderId);
            }

            if (OrderType != AlgorithmicOrderType.Market)
            {
                message.Set(FixTag.Price, Price.ToString(CultureInfo.InvariantCulture));
            }

            // Side 1 is Buy and any other direction goes out as 2 (Sell); TimeInForce 0 below is
            // Day.
            message.Set(FixTag.Side, Direction == TradeDirection.Buy ? "1" : "2");
            message.Set(FixTag.Symbol, Instrument.Symbol);
            message.Set(FixTag.TimeInForce, "0");

            // siteType and account stay empty unless one of the branches below matches;
            // investmentAccount defaults to the session account.
            var siteType = string.Empty;
            var account = string.Empty;
            var investmentAccount = AccountManager.Instance.Account;
            // A profile supplies its own allocation entry, site type and account, but the FIX
            // Account stays the session account.
            if (SelectedIdentifier is ProfileDefinition)
            {
                var profile = SelectedIdentifier as ProfileDefinition;
                var field78 = profile.ToFixMessage(FixTag.ProfileAllocs);
                message.Set(field78);
                siteType = profile.SiteType;
                account = profile.Account;
            }
            else if (SelectedIdentifier is AccountDefinition &&
                     ((SelectedIdentifier as MasterAccountDefinition == null) || !AccountManager.Instance.IGUser))
            {
                // Reached for a plain account, or for a master account when IGUser is false. The
                // account goes out as a single allocation at 100 percent and also replaces the FIX
                // Account. A master account for an IGUser matches neither branch, so no allocation
                // is set.
                var single = SelectedIdentifier as AccountDefinition;
                var field78 = new FixComplexEntry(FixTag.ProfileAllocs);
                var entry = new FixSimpleEntrySortedDictionary();
                entry.Set(FixTag.AllocAccount, single.Account);
                entry.Set(FixTag.AllocPercent, "100");
                field78.Add(entry);
                message.Set(field78);
                siteType = single.SiteType;
                account = single.Account;
                investmentAccount = single.Account;
            }

            // Bulk settlement instruction 4 is added for every site type except the physical one.
            if (siteType != AccountSiteType.SiteTypePhysicalAbr)
            {
                message.Set(FixTag.BulkSettlInstruction, "4");
            }

            message.Set(FixTag.Account, investmentAccount);
            message.Set(FixTag.SyntheticInvestmentAccount, account);
            message.Set(FixTag.AllocAccountType, siteType);
            message.Set(FixTag.TraderID, AccountManager.Instance.UserName);
            message.Set(FixTag.BidPx, Bid.ToString(CultureInfo.InvariantCulture));
            message.Set(FixTag.OfferPx, Ask.ToString(CultureInfo.InvariantCulture));
            message.Set(FixTag.StrategyCode, Strategy.Name);
            message.Set(FixTag.StrategyId, Strategy.StrategyId);
            var ipAddress = _userManager.ClientsIPAddress;
            message.Set(FixTag.SenderLocationID, string.IsNullOrEmpty(ipAddress) ? "Not Set" : ipAddress);

            // Validation runs only after every other field is set; on failure the whole message is
            // discarded and null is returned, which SendOrder and the amend subclass both allow
            // for.
            var dataDocument = SerializeGeneratedAlgoModel(GeneratedModel);
            var algoXml = ValidateXmlDoc(dataDocument, GetSchemaForStrategyType(Strategy.Value));
            if (!algoXml)
            {
                Logger.Log(LogLevel.Error, "Invalid xml document");
                return null;
            }

            // The validated model travels as raw XML text in OriginalData.
            message.Set(FixTag.OriginalData, dataDocument.OuterXml);

            if (IsOpenOverride)
            {
                message.Set(FixTag.PositionEffect, "O");
            }

            if (!string.IsNullOrEmpty(POA)) message.Set(FixTag.POA, POA);

            return message;
        }
    }
}
