/*
 * Translates order-manager trade-report orders into protobuf trade-capture messages (new internal,
 * amended internal and new client reports) and turns an incoming protobuf trade-capture report
 * back into a new order. It also builds client accept and reject messages. Enum and account
 * conversions go through one shared ConverterHelper, counterparty details go through an AutoMapper
 * mapper built in the constructor, and the instrument provider is used only on the inbound path to
 * resolve the symbol. The username on outgoing reports comes from the UserManager singleton.
 */
using AutoMapper;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.CommissionOverride;
using CALRIRIX.Business.PartyDetailsManagement;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.Protobuf.Models;
using System;
using System.Globalization;
using CommissionType = CALRIRIX.Business.OrderManager.CommissionOverride.CommissionType;

namespace CALRIRIX.Business.TradeCaptureService.Utils
{
    public class OrderModelConverter : IOrderModelConverter
    {
        private InstrumentProviderService.Interface.IInstrumentProvider _instrumentProvider;
        /// <summary>
        /// One helper instance is shared by every conversion; it holds no state, so sharing it is
        /// harmless.
        /// </summary>
        private ConverterHelper _helper = new ConverterHelper();

        private IMapper _partyDetailsMapper;

        public OrderModelConverter(InstrumentProviderService.Interface.IInstrumentProvider provider)
        {
            _instrumentProvider = provider;
            // The mapper is built once per converter from the PartyDetailsMapper profile and
            // reused for every counterparty mapping.
            _partyDetailsMapper = new PartyDetailsMapper().GetMapper();
        }

        public Protobuf.Models.CommissionType ConvertCommissionType(CommissionType commission)
        {
            // Each override kind maps to one protobuf kind; any enum value not listed here falls
            // through to Unspecified.
            if (commission == CommissionType.NoCommissionOverride) return Protobuf.Models.CommissionType.No;
            else if (commission == CommissionType.CommissionAmount) return Protobuf.Models.CommissionType.Monetary;
            else if (commission == CommissionType.BasisPoints) return Protobuf.Models.CommissionType.Bp;
            else if (commission == CommissionType.ElectronicTemplate) return Protobuf.Models.CommissionType.ElectronicTemplate;
            else if (commission == CommissionType.OverrideCommission) return Protobuf.Models.CommissionType.OverrideCommission;
            else if (commission == CommissionType.OverrideCommissionAndCharges) return Protobuf.Models.CommissionType.OverrideCommissionAndCharges;
            else return Protobuf.Models.CommissionType.Unspecified;
        }

        public TradeCaptureReport ConvertL2Order_FixToTradeCaptureAmend(L2Order_Fix l2Order_Fix, String amendOrderId)
        {
            // The order's Type must be an OrderType_InternalTradeReport; with any other type the
            // cast gives null and the next line throws.
            OrderType_InternalTradeReport orderType = l2Order_Fix.Type as OrderType_InternalTradeReport;
            Protobuf.Models.TradeCaptureReport request = new Protobuf.Models.TradeCaptureReport();

            request.AccountDetails = _helper.GetAccountDetails(l2Order_Fix.AccountProfile.Account, orderType.BookingType);

            var baseOrder = l2Order_Fix.BaseOrder as TradeBook.DataModel.BaseOrder;
            // The report keeps the id passed in by the caller rather than the deal id, so the
            // amendment refers to the report being amended.
            request.TradeReportId = amendOrderId;

            // Counterparty, locality, trade type, swap and bed-and-ISA flags are copied only for
            // off-book orders; on-book amendments leave these fields at their protobuf defaults.
            if (baseOrder.IsOffBook)
            {
                // Local is set only when it holds a Boolean, so an unset value leaves IsLocal at
                // its default of false.
                if (orderType.Local is Boolean)
                {
                    request.IsLocal = (Boolean)orderType.Local;
                }

                request.Counterparty = _partyDetailsMapper.Map<IPartyDetails, Protobuf.Models.Counterparty>(orderType.PartyDetails);
                request.TradeType = orderType.TradeType;
                request.IsSwap = orderType.IsSwap;
                request.IsBedIsa = orderType.IsBedAndIsa;
            }

            // IsMaster compares the account numbers ignoring case, for example "abc1" against
            // "ABC1" gives true; if any link in the master-account chain is null, the right side
            // is null and the result is false.
            request.IsMaster = String.Equals(request.AccountDetails.AccountNumber, l2Order_Fix.OrderManager?.AccountMan?.MasterAccount?.Account, StringComparison.OrdinalIgnoreCase);
            // Dates are sent as eight digits, year then month then day;
            // ConvertTradeCaptureToL2Order_Fix parses this exact format first.
            request.TradeDate = orderType.TradeDate.ToString("yyyyMMdd");
            request.Price = orderType.Price.ToString();
            // Casting the size to uint is unchecked by default, so a negative size wraps to a
            // large quantity.
            request.Quantity = ((uint)orderType.Size);
            request.Side = (_helper.ConvertTradeDirection(orderType.Side));
            request.L2Username = UserManager.Instance.UserName; //have to use this so local username or np domain is used
            request.SenderLocationId = _helper.GetSenderLocationId();
            request.SettlementOffsetDays = ((int)orderType.SettlementOffsetDays);
            request.Symbol = orderType.Instrument.Symbol;
            request.NotContributingToPriceDiscovery = l2Order_Fix.NotContributingToPriceDiscovery;
            return request;
        }

        public TradeCaptureReport ConvertL2Order_FixToTradeCaptureNew(L2Order_Fix l2Order_Fix)
        {
            // Unlike the amend path, a new report always carries counterparty, swap and
            // bed-and-ISA details and also includes commission, whether or not the order is
            // off-book.
            OrderType_InternalTradeReport order = l2Order_Fix.Type as CALRIRIX.Business.OrderManager.OrderType_InternalTradeReport;
            var report = new Protobuf.Models.TradeCaptureReport();

            // A new report is identified by the base order's deal id.
            report.TradeReportId = l2Order_Fix.BaseOrder.DealID;
            report.AccountDetails = _helper.GetAccountDetails(l2Order_Fix.AccountProfile.Account, order.BookingType);
            report.Symbol = order.Instrument.Symbol;
            report.Price = order.Price.ToString();
            report.Quantity = (uint)order.Size;
            report.Counterparty = _partyDetailsMapper.Map<IPartyDetails, Protobuf.Models.Counterparty>(order.PartyDetails);
            report.Side = _helper.ConvertTradeDirection(order.Side);
            report.TradeType = order.TradeType;
            report.TradeDate = order.TradeDate.ToString("yyyyMMdd");
            report.SettlementOffsetDays = (int)order.SettlementOffsetDays;

            report.Commission = new Protobuf.Models.Commission();
            report.Commission.Type = (this.ConvertCommissionType(order.CommissionType));
            // The commission amount is sent as text produced by Convert.ToString with the current
            // culture.
            report.Commission.Amount = Convert.ToString(order.CommissionAmount);
            report.Commission.Comment = order.CommissionComment;

            if (order.Local is Boolean)
            {
                report.IsLocal = (Boolean)order.Local;
            }

            report.IsMaster = String.Equals(report.AccountDetails.AccountNumber, l2Order_Fix.OrderManager?.AccountMan?.MasterAccount?.Account, StringComparison.OrdinalIgnoreCase);

            report.IsSwap = order.IsSwap;
            report.IsBedIsa = order.IsBedAndIsa;

            report.NotContributingToPriceDiscovery = l2Order_Fix.NotContributingToPriceDiscovery;
            report.L2Username = UserManager.Instance.UserName;
            report.SenderLocationId = _helper.GetSenderLocationId();
            return report;
        }

        public ClientTradeCaptureReport ConvertL2Order_FixToClientTradeCaptureNew(L2Order_Fix l2Order_Fix)
        {
            // Client reports need an OrderType_ClientTradeReport; they send bid and ask prices and
            // a free-text comment, but no counterparty, commission or master-account flag.
            OrderType_ClientTradeReport order = l2Order_Fix.Type as CALRIRIX.Business.OrderManager.OrderType_ClientTradeReport;
            var report = new Protobuf.Models.ClientTradeCaptureReport();

            report.AccountDetails = _helper.GetAccountDetails(l2Order_Fix.AccountProfile.Account, order.BookingType);
            report.TradeReportId = l2Order_Fix.BaseOrder.DealID;
            report.TradeDate = order.TradeDate.ToString("yyyyMMdd");
            report.Price = order.Price.ToString();
            report.AskPrice = order.AskPrice.ToString();
            report.BidPrice = order.BidPrice.ToString();
            report.Quantity = (uint)order.Size;

            report.Side = (_helper.ConvertTradeDirection(order.Side));
            report.L2Username = UserManager.Instance.UserName;
            report.SenderLocationId = _helper.GetSenderLocationId();
            report.SettlementOffsetDays = (int)order.SettlementOffsetDays;
            report.Symbol = order.Instrument.Symbol;
            report.Comment = order.Comments;

            return report;
        }

        /// <summary>
        /// Builds a fresh order from an incoming report: the symbol is resolved through the
        /// instrument provider, a new order is created through the L2OrderManager instance, and its
        /// Type is replaced with an internal trade-report type that is then filled field by field.
        /// </summary>
        public L2Order_Fix ConvertTradeCaptureToL2Order_Fix(Protobuf.Models.TradeCaptureReport tradeCapture)
        {
            InstrumentDefinitionClass instrumentDefinition;
            // The lookup result is not checked, so an unknown symbol leaves instrumentDefinition
            // null and passes null into NewOrder and the order type.
            _instrumentProvider.TryGetInstrument(tradeCapture.Symbol, out instrumentDefinition);

            L2Order_Fix l2Order_Fix = L2OrderManager.GetInstance(false).NewOrder(instrumentDefinition) as L2Order_Fix;

            l2Order_Fix.Type = new OrderType_InternalTradeReport(instrumentDefinition);
            var order = l2Order_Fix.Type as OrderType_InternalTradeReport;
            var baseOrder = l2Order_Fix.BaseOrder as TradeBook.DataModel.BaseOrder;

            order.Account = tradeCapture.AccountDetails.AccountNumber;
            order.Local = tradeCapture.IsLocal;
            // The exact eight-digit format is tried first, then a culture-dependent parse; if both
            // fail, date stays DateTime.MinValue.
            if (!DateTime.TryParseExact(tradeCapture.TradeDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                DateTime.TryParse(tradeCapture.TradeDate, out date);
            order.TradeDate = date;
            // A price that cannot be parsed leaves price at 0; parsing uses the current culture.
            Double.TryParse(tradeCapture.Price, out Double price);
            order.Price = price;
            order.TradeType = tradeCapture.TradeType;
            order.SettlementOffsetDays = tradeCapture.SettlementOffsetDays;
            order.IsSwap = tradeCapture.IsSwap;
            order.IsBedAndIsa = tradeCapture.IsBedIsa;
            l2Order_Fix.NotContributingToPriceDiscovery = tradeCapture.NotContributingToPriceDiscovery;

            // The report id becomes the first party-details argument and String.Empty the third;
            // Counterparty must not be null or this line throws.
            order.PartyDetails = new PartyDetails(tradeCapture.TradeReportId, tradeCapture.Counterparty.Id, String.Empty, tradeCapture.Counterparty.SettlesIn, tradeCapture.Counterparty.SettlementCode);
            // The unchecked cast makes quantities above Int32.MaxValue wrap to negative sizes.
            order.Size = (int)tradeCapture.Quantity;
            order.Side = (_helper.ConvertSide(tradeCapture.Side));
            // The booking enum is turned back into its code string, for example B2C gives "1" and
            // Unspecified gives null.
            order.BookingType = (_helper.GetBookingType(tradeCapture.AccountDetails.BookingType));

            l2Order_Fix.Type = order;

            return l2Order_Fix;
        }

        public CALRIRIX.Protobuf.Models.ClientTradeCaptureAccept GetClientTCAccept(String orderID, Char fillType, String userName = null)
        {
            // Only fill types 'M' and 'A' are accepted, and a null order id is refused; in both
            // cases the method returns null and builds nothing.
            if ((fillType == 'M' || fillType == 'A') == false || orderID == null)
            {
                return null;
            }
            else
            {
                // An empty or null username falls back to the logged-in user from the UserManager
                // singleton.
                if (String.IsNullOrEmpty(userName))
                    userName = UserManager.Instance.UserName;
                var accept = new CALRIRIX.Protobuf.Models.ClientTradeCaptureAccept()
                {
                    TradeReportId = orderID,
                    L2Username = userName,
                    FillType = fillType == 'M' ? Protobuf.Models.FillType.Manual : Protobuf.Models.FillType.Electronic,
                    senderLocationId = _helper.GetSenderLocationId()
                };
                return accept;
            }
        }

        public CALRIRIX.Protobuf.Models.ClientTradeCaptureReject GetClientTCReject(String orderId, String rejectOrderId, String reason, String userName = null)
        {
            // An empty order id or reason gives null; rejectOrderId is copied as given and may be
            // null or empty.
            if (String.IsNullOrEmpty(orderId) || String.IsNullOrEmpty(reason))
            {
                return null;
            }
            else
            {
                if (String.IsNullOrEmpty(userName))
                    userName = UserManager.Instance.UserName;
                var reject = new CALRIRIX.Protobuf.Models.ClientTradeCaptureReject()
                {
                    L2Username = userName,
                    Reason = reason,
                    TradeReportId = orderId,
                    RejectTradeReportId = rejectOrderId
                };

                return reject;
            }
        }
    }

    // Exposing the profiles as internal will allow us to be able to only test the automapper for the profiles we want to test in the corresponding test project
    // Create a new Profile class for each mapping
    internal class PartyDetailsMapper : Profile
    {
        /// <summary>
        /// Mappings from IPartyDetails to the trade capture participant response and to CALRIRIX.Protobuf.Models.Counterparty
        /// </summary>
        public PartyDetailsMapper()
        {
            // Declares two maps from the read-only party details: the participants response takes
            // the mnemonic as its details, while the protobuf counterparty takes only the id and
            // settlement fields.
            CreateMap<IPartyDetails, Business.Rest.Comms.TradeCaptureDictionariesRestService.TradeCaptureParticipantsResponse>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.PartyId))
                .ForMember(dest => dest.Details, opt => opt.MapFrom(src => src.Mnemonic))
                .ForMember(dest => dest.SettlesIn, opt => opt.MapFrom(src => src.SettlesIn))
                .ForMember(dest => dest.SettlementCode, opt => opt.MapFrom(src => src.SettlementCode));

            // do not reverse map back to IPartyDetails, because the interface only exposes a Getter, no setter
            CreateMap<IPartyDetails, Protobuf.Models.Counterparty>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.PartyId))
                .ForMember(dest => dest.SettlesIn, opt => opt.MapFrom(src => src.SettlesIn))
                .ForMember(dest => dest.SettlementCode, opt => opt.MapFrom(src => src.SettlementCode));
        }

        /// <summary>
        /// Returns a mapper containing all the mapping configurations
        /// </summary>
        /// <returns>an instance of <see cref="IMapper"/></returns>
        public IMapper GetMapper()
        {
            // Each call builds a new configuration and registers a new instance of this profile,
            // so the maps declared in the constructor are the ones the returned mapper uses.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<PartyDetailsMapper>();
            });

            var mapper = config.CreateMapper();

            return mapper;
        }
    }
}
