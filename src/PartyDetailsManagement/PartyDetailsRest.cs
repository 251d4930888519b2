/*
 * PartyDetails without a supplied report id: each instance gets a fresh GUID string, so separately
 * built instances don't compare equal.
 */
using System;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    public class PartyDetailsRest : PartyDetails
    {
        public PartyDetailsRest(string partyId, string mnemonic, string settlesIn, string settlementCode) :
            base(Guid.NewGuid().ToString(), partyId, mnemonic, settlesIn, settlementCode)
        {

        }
    }
}
