/*
 * Wraps each kind of account callback, together with its argument, into a parameterless delegate
 * and queues it on the given serializer. The callback then runs later on the serializer's worker,
 * in arrival order, rather than on the calling thread. A null callback queues nothing.
 */
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.BetInputAccountService {
    public static class AccountServiceMessageInvoker {
        public static void InvokeAccountRequesterResultDelegate(AccountRequesterResultDelegate theDel, AccountDetails theDeets, AccountDetailsMessageSerializer messageQueue) {
            if (theDel == null) return;
            // The lambda captures the callback and the details; nothing runs until the worker
            // dequeues it.
            AccountRequesterSequentialResponseDelegate invokeDelegate = () => theDel(theDeets);
            messageQueue.AddMessage(invokeDelegate);
        }

        public static void InvokeRequesterFailedResultDelegate(AccountRequesterFailedResultDelegate theDel, string theAccount, AccountDetailsMessageSerializer messageQueue) {
            if (theDel == null) return;
            AccountRequesterSequentialResponseDelegate invokeDelegate = () => theDel(theAccount);
            messageQueue.AddMessage(invokeDelegate);
        }

        public static void InvokeRequesterSearchInitiatedDelegate(AccountRequesterSearchInitiatedDelegate theDel, string accountAttempted, AccountDetailsMessageSerializer messageQueue) {
            if (theDel == null) return;
            AccountRequesterSequentialResponseDelegate invokeDelegate = () => theDel(accountAttempted);
            messageQueue.AddMessage(invokeDelegate);
        }
    }
}
