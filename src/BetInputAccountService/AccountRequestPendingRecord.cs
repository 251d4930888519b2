/*
 * Tracks outstanding account-detail requests by account. Each record holds a found callback, a
 * not-found callback and a countdown. Every collection method locks the dictionary's SyncRoot, so
 * merging, removal and aging are atomic with respect to one another. A repeat request for the same
 * account merges its callbacks into the existing record, and AddSafe tells the caller whether a
 * fresh request must be sent.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class AccountRequestPendingRecord
    {
        private AccountRequesterResultDelegate accountFoundDel;
        private AccountRequesterFailedResultDelegate accountNotFoundDel;

        /// <summary>
        /// Countdown consumed by AgeRecords; it starts at 10.
        /// </summary>
        private int lifeTime;

        public AccountRequesterResultDelegate AccountFoundDel { get { return accountFoundDel; } set { accountFoundDel = value; } }

        public AccountRequesterFailedResultDelegate AccountNotFoundDel { get { return accountNotFoundDel; } set { accountNotFoundDel = value; } }

        public int LifeTime { get { return lifeTime; } set { lifeTime = value; } }

        public AccountRequestPendingRecord(AccountRequesterResultDelegate accountFoundDel, AccountRequesterFailedResultDelegate accountNotFoundDel) {
            this.accountFoundDel = accountFoundDel;
            this.accountNotFoundDel = accountNotFoundDel;
            lifeTime = 10;
        }
    }

    public class AccountRequestPendingRecords : Dictionary<string, AccountRequestPendingRecord> {
        public enum AddResult { ACCOUNT_ALREADY_PRESENT, ACCOUNT_NOT_ALREADY_PRESENT };

        /// <summary>
        /// Returns ACCOUNT_NOT_ALREADY_PRESENT only when it created the record, which is the
        /// caller's cue to send a request. Otherwise the callbacks join the existing record.
        /// </summary>
        internal AddResult AddSafe(string account, AccountRequesterResultDelegate accountFoundDel, AccountRequesterFailedResultDelegate accountNotFoundDel) {
            AddResult retval = AddResult.ACCOUNT_ALREADY_PRESENT;
            lock (((System.Collections.ICollection)this).SyncRoot) {
                AccountRequestPendingRecord rec;
                if (!TryGetValue(account, out rec)) {
                    Add(account, new AccountRequestPendingRecord(accountFoundDel, accountNotFoundDel));
                    retval = AddResult.ACCOUNT_NOT_ALREADY_PRESENT;
                } else {
                    rec.AccountFoundDel += accountFoundDel;
                    // Adding a not-found callback to a record that had none makes that record
                    // subject to aging from then on.
                    if (accountNotFoundDel != null) {
                        rec.AccountNotFoundDel += accountNotFoundDel;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Lookup and removal happen under one lock, so a given record is handed to one caller
        /// only.
        /// </summary>
        internal bool TryGetRemoveValueSafe(string account, out AccountRequestPendingRecord outRec) {
            bool retVal = false;
            lock (((System.Collections.ICollection)this).SyncRoot) {
                if (TryGetValue(account, out outRec)) {
                    Remove(account);
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Only records with a not-found callback count down, one step per call. A record that
        /// reaches 1 is removed and returned. Starting from 10, that happens on the ninth call
        /// after the record is created.
        /// </summary>
        internal Dictionary<string, AccountRequestPendingRecord> AgeRecords() {
            lock (((System.Collections.ICollection)this).SyncRoot) {
                List<string> agedKeys = new List<string>();
                Dictionary<string, AccountRequestPendingRecord> agedRecords = new Dictionary<string, AccountRequestPendingRecord>();
                foreach (KeyValuePair<string, AccountRequestPendingRecord> keyValuePr in this) {
                    AccountRequestPendingRecord rec = keyValuePr.Value;
                    if (rec.AccountNotFoundDel != null) {  // Only invoke timeout if this request has a callback.
                        rec.LifeTime--;
                        if (rec.LifeTime == 1) {
                            agedKeys.Add(keyValuePr.Key);                       // Need to remaining tocleanup
                            agedRecords.Add(keyValuePr.Key, keyValuePr.Value);  // Need to remove because the find isn't in sync while we foreach over results.
                        }
                    }
                }
                // Removal waits until after the loop, because changing the dictionary during
                // foreach would invalidate the enumerator.
                foreach (string key in agedKeys) {
                    Remove(key);
                }

                return agedRecords;
            }
        }

        /// <summary>
        /// Unsubscribes the given callbacks. The record is dropped only once both delegates are
        /// empty, so other callers' callbacks keep it alive.
        /// </summary>
        internal void RemoveCallbacks(string account, AccountRequesterResultDelegate accountFoundDel, AccountRequesterFailedResultDelegate accountNotFoundDel) {
            lock (((System.Collections.ICollection)this).SyncRoot) {
                AccountRequestPendingRecord pendingRec;
                if (TryGetValue(account, out pendingRec)) {
                    pendingRec.AccountFoundDel -= accountFoundDel;
                    pendingRec.AccountNotFoundDel -= accountNotFoundDel;
                    if ((pendingRec.AccountFoundDel == null) && (pendingRec.AccountNotFoundDel == null)) {
                        Remove(account);
                    }
                }
            }
        }
    }
}
