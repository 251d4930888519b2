/*
 * Immutable holder for one party's details, keyed by a report id and built through the constructor
 * only. Equals compares nothing but the report id, so two instances with different party fields
 * but the same report id count as equal.
 */
using System;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    public class PartyDetails : IEquatable<PartyDetails>, IPartyDetails
    {
        private readonly string _reportId;
        private readonly string _partyId;
        private readonly string _mnemonic;
        private readonly string _settlesIn;
        private readonly string _settlementCode;

        public PartyDetails(string reportId, string partyId, string mnemonic, string settlesIn, string settlementCode)
        {
            this._reportId = reportId;
            this._partyId = partyId;
            this._mnemonic = mnemonic;
            this._settlesIn = settlesIn;
            this._settlementCode = settlementCode;
        }

        public string ReportId
        {
            get
            {
                return this._reportId;
            }
        }

        public string PartyId
        {
            get
            {
                return this._partyId;
            }
        }

        public string Mnemonic
        {
            get
            {
                return this._mnemonic;
            }
        }

        public string SettlesIn
        {
            get
            {
                return this._settlesIn;
            }
        }

        public string SettlementCode
        {
            get
            {
                return this._settlementCode;
            }
        }

        /// <summary>
        /// A null argument returns false rather than throwing. The mnemonic, party id and
        /// settlement fields are ignored here.
        /// </summary>
        public bool Equals(PartyDetails other)
        {
            if (other == null)
                return false;

            return this._reportId == other.ReportId;
        }

        public override String ToString()
        {
            // Example: mnemonic "ABC", party id "123", settles-in "X" and code "Y" give "ABC -
            // 123: X Y".
            return $"{this._mnemonic} - {this._partyId}: {this._settlesIn} {this._settlementCode}";
        }
    }
}
