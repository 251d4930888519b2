/*
 * Converts party details to and from FIX repeating groups. FromFixMessage reads the group under
 * NumberOfPartyDetails and maps each entry's role and source pair onto one PartyDetails field.
 * ToFixMessage writes a group under NumberOfRootPartyIds with three fixed role and source entries.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    internal static class PartyDetailsFactory
    {
        public static PartyDetails FromFixMessage(string reportId, FixMessage fixMessage)
        {
            FixComplexEntry fixComplexEntry = null;

            // Both a missing group and a null group stop the parse with PartyDetailsException, so
            // callers never receive details built from no entries.
            if (!fixMessage.TryGetComplexEntry(FixTag.NumberOfPartyDetails, out fixComplexEntry))
                throw new PartyDetailsException("Number of party details is mandatory");

            if (fixComplexEntry == null)
                throw new PartyDetailsException("Expected complex entry for number of party details.");

            // Fields with no matching entry stay as empty strings instead of null.
            string fixMemberId = string.Empty;
            string fixMnemonic = string.Empty;
            string settlesIn = string.Empty;
            string settlementCode = string.Empty;

            // Each entry must carry an id, a source and a role, otherwise the whole parse fails.
            // Only an entry that has all three is matched.
            foreach (FixSimpleEntrySortedDictionary entry in fixComplexEntry.Entries)
            {
                if (!entry.Dictionary.ContainsKey(FixTag.PartyDetailId))
                    throw new PartyDetailsException("Party detail id is mandatory");

                if (!entry.Dictionary.ContainsKey(FixTag.PartyDetailIdSource))
                    throw new PartyDetailsException("Party detail id source is mandatory");

                if (!entry.Dictionary.ContainsKey(FixTag.PartyDetailRole))
                    throw new PartyDetailsException("Party detail role is mandatory");

                string value = ((FixEntry)entry.Dictionary[FixTag.PartyDetailId]).Value;
                string partyIdSource = ((FixEntry)entry.Dictionary[FixTag.PartyDetailIdSource]).Value;
                string partyRole = ((FixEntry)entry.Dictionary[FixTag.PartyDetailRole]).Value;

                // Role 17 with source B fills the member id, 17 with C the mnemonic, 10 with C
                // settles-in, and 30 with H the settlement code. Any other pair is skipped. A
                // repeated pair overwrites the earlier value, so the last one wins.
                if (partyRole == "17" && partyIdSource == "B")
                {
                    fixMemberId = value;
                }
                else if (partyRole == "17" && partyIdSource == "C")
                {
                    fixMnemonic = value;
                }
                else if (partyRole == "10" && partyIdSource == "C")
                {
                    settlesIn = value;
                }
                else if (partyRole == "30" && partyIdSource == "H")
                {
                    settlementCode = value;
                }
            }

            return new PartyDetails(reportId, fixMemberId, fixMnemonic, settlesIn, settlementCode);
        }

        public static FixComplexEntry ToFixMessage(PartyDetails partyDetails)
        {
            if (partyDetails == null)
                throw new ArgumentNullException(nameof(partyDetails));

            // Output uses the RootParty tags, not the PartyDetail tags that FromFixMessage reads.
            // The mnemonic is not emitted.
            FixComplexEntry fixComplexEntry =  new FixComplexEntry(FixTag.NumberOfRootPartyIds);

            FixSimpleEntrySortedDictionary dictionary = new FixSimpleEntrySortedDictionary();
            dictionary.Set(FixTag.RootPartyId, partyDetails.PartyId);
            // These role and source pairs match the ones the parse maps for party id, settles-in
            // and settlement code.
            dictionary.Set(FixTag.RootPartyIdSource, "B");
            dictionary.Set(FixTag.RootPartyRole, "17");
            fixComplexEntry.Add(dictionary);

            dictionary = new FixSimpleEntrySortedDictionary();
            dictionary.Set(FixTag.RootPartyId, partyDetails.SettlesIn);
            dictionary.Set(FixTag.RootPartyIdSource, "C");
            dictionary.Set(FixTag.RootPartyRole, "10");
            fixComplexEntry.Add(dictionary);

            dictionary = new FixSimpleEntrySortedDictionary();
            dictionary.Set(FixTag.RootPartyId, partyDetails.SettlementCode);
            dictionary.Set(FixTag.RootPartyIdSource, "H");
            dictionary.Set(FixTag.RootPartyRole, "30");
            fixComplexEntry.Add(dictionary);

            return fixComplexEntry;
        }
    }
}
