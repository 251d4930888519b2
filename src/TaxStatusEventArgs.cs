/*
 * Turns a tax-service reply into a list of ClearingAccount objects, one per entry of its
 * ClearingAccount repeating group, built from each entry's ClearingAccount and Text values. A null
 * reply leaves ClearingAccounts null. A reply without the group, or with an empty group, gives an
 * empty list.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    public class TaxStatusEventArgs : EventArgs
    {
        public TaxStatusEventArgs(FixMessage reply)
        {
            if (reply != null)
            {
                ClearingAccounts = new List<ClearingAccount>();
                FixComplexEntry returnEntries = null;
                if (reply.TryGetComplexEntry(FixTag.ClearingAccount, ref returnEntries))
                {
                    if (returnEntries != null && returnEntries.Entries.Count > 0)
                    {
                        foreach (FixSimpleEntrySortedDictionary entry in returnEntries.Entries)
                        {
                            string myStg1 = entry.Dictionary[FixTag.ClearingAccount].Value,
                                myStg2 = entry.Dictionary[FixTag.Text].Value;

                            ClearingAccounts.Add(new ClearingAccount(myStg1, myStg2));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public IList<ClearingAccount> ClearingAccounts { get; private set; }
    }
}
