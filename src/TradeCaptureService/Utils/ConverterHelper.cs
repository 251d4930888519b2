/*
 * Converts between the order-manager representation and the protobuf trade-capture models: trade
 * direction to side and back, a booking-type code string to the booking-type enum and back, and an
 * account number to an account record. It also builds the sender location string that the
 * converters stamp on outgoing messages. The two booking-type methods are inverses for the two
 * known codes, so values survive a round trip.
 */
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Protobuf.Models;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace CALRIRIX.Business.TradeCaptureService.Utils
{
    public class ConverterHelper
    {
        /// <summary>
        /// Resolves the host entry for the machine name on every call and takes the first address
        /// in its list, so the result is "machine/address". Any exception from the DNS lookup
        /// reaches the caller unchanged.
        /// </summary>
        public String GetSenderLocationId()
        {
            // Get the machine name
            var machineName = Environment.MachineName;

            // Get the IP address (just for the first IP on the network)
            var ipAddress = Dns.GetHostEntry(machineName).AddressList[0];

            // Return the combination of machine name and IP address
            return machineName + "/" + ipAddress;
        }

        public Account GetAccountDetails(String accountNumber, String bookingType = null)
        {
            // A null or unknown booking type gives BookingType.Unspecified rather than failing, so
            // callers can omit the second argument.
            var accountdetails = new Account
            {
                AccountNumber = accountNumber,
                BookingType = ConvertBookingType(bookingType)
            };

            return accountdetails;
        }

        public Side ConvertTradeDirection(TradeDirection direction)
        {
            switch (direction)
            {
                case TradeDirection.bought:
                    return Side.Bought;

                case TradeDirection.sold:
                    return Side.Sold;

                default:
                    // Every direction other than bought or sold, blank included, becomes
                    // Unspecified.
                    return Side.Unspecified;
            }

        }

        public TradeDirection ConvertSide(Side side)
        {
            switch (side)
            {
                case Side.Bought:
                    return TradeDirection.bought;

                case Side.Sold:
                    return TradeDirection.sold;

                default:
                    // Unspecified and any other side become blank, so blank survives a round trip
                    // with ConvertTradeDirection.
                    return TradeDirection.blank;
            }
        }

        public BookingType ConvertBookingType(String bookingType)
        {
            // The match is exact and ordinal: "0" gives B2B, "1" gives B2C, and " 0", "B2B" or
            // null give Unspecified.
            switch (bookingType)
            {
                case "0":
                    return BookingType.B2B;

                case "1":
                    return BookingType.B2C;

                default:
                    return BookingType.Unspecified;
            }
        }

        public String GetBookingType(BookingType bookingType)
        {
            switch (bookingType)
            {
                case BookingType.B2B:
                    return "0";

                case BookingType.B2C:
                    return "1";

                default:
                    // Null for Unspecified means that converting the result back with
                    // ConvertBookingType gives Unspecified again.
                    return null;
            }
        }

    }
}
