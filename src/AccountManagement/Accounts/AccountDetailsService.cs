/*
 * Resolves account IDs into AccountDetails by sending a UUAD FIX request to the UsrManager server
 * and completing the waiting callers when the matching reply arrives through the interest handler.
 * BeginAccountLookup runs each lookup on its own background thread. AccountLookupInternal groups
 * concurrent callers for one ID under a single list, so only the first caller sends a message.
 * InterestHandlerOnUpdateEvent then completes the whole list with details or an
 * IdentifierNotFoundException. Pending requests and the result cache are static, so every instance
 * shares them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Generics;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.AccountManagement.Accounts
{	
	public sealed class AccountDetailsService : IAccountDetailsService
	{
		/// <summary>
		/// Holds the ReqIds that were sent and not yet answered; only the key matters, and the
		/// value stays null. A reply whose ReqId is missing here is ignored, so a duplicate reply
		/// to one request is dropped.
		/// </summary>
		private static readonly Dictionary<string, string> _outstandingRequests = new Dictionary<string, string>();
		/// <summary>
		/// Holds the callers waiting on each ReqId. While a key is present a request is in flight,
		/// so new lookups for that ID join the list instead of sending again. The reply handler
		/// removes the key and completes every entry.
		/// </summary>
		private static readonly Dictionary<string, List<AsyncResult<AccountDetails>>> _requests = new Dictionary<string, List<AsyncResult<AccountDetails>>>();
		private static readonly object _requestsLock = new object();

		private const string ServerName = "UsrManager";
		private const string AccountServiceMessageType = "UUAD";
		private InterestHandler _interestHandler;
		private IUserManager _userManager;
		private bool _isDisposed;

		public AccountDetailsService() : this(UserManager.Instance) { }

		public AccountDetailsService(IUserManager userManager)
		{
			_userManager = userManager;
			_interestHandler = new InterestHandler(InterestGroup.AccountDetails);
			_interestHandler.UpdateEvent += InterestHandlerOnUpdateEvent;
		}

		/// <summary>
		/// Drops non-FIX messages, other MsgTypes and messages without a ReqId before taking any
		/// lock.
		/// </summary>
		private void InterestHandlerOnUpdateEvent(IL2Message l2Message)
		{
			if (_isDisposed) return;
			var fixMessage = l2Message as FixMessage;
			if (fixMessage == null) return;

			string strMessageType;
			if (!fixMessage.TryGet(FixTag.MsgType, out strMessageType)) return;
			if (!string.Equals(AccountServiceMessageType, strMessageType)) return;

			string strReqId;
			if (!fixMessage.TryGet(FixTag.ReqId, out strReqId)) return;

			// Taking the ReqId out of the outstanding set first means each request is handled at
			// most once.
			lock (_requestsLock)
			{
				if (_outstandingRequests.ContainsKey(strReqId))
					_outstandingRequests.Remove(strReqId);
				else
					return;
			}
			
			string strXmlData;
            if (fixMessage.TryGet(FixTag.XmlData, out strXmlData) && !string.IsNullOrEmpty(strXmlData))
            {
                Logger.LogDebug("FixTag.XmlData present.");
                var accountDetails = new AccountDetails(strXmlData, null);
                lock (_resultsLock)
                {
                    if (!_results.ContainsKey(strReqId.ToLower()))
                    {
                        _results.Add(strReqId.ToLower(), accountDetails);
                    }
                }

                string exchanges = string.Empty;

                List<string> validExchange = new List<string>();

                // Tag 11010 carries comma-separated exchange names. Each name is matched by
                // display name first, and every segment ID of every matching exchange is added to
                // validExchange.
                if (fixMessage.TryGet((FixTag)11010, out exchanges))
                {
                    foreach (var name in exchanges.Split(','))
					{
                        ExchangeDefinitionCollection col = ExchangeDefinitionService.Instance(false).GetExchangesByName(name);

                        if (col.Count > 0)
                        {
                            foreach (ExchangeDefinition val in col.Values)
                            {
                                foreach (string s in val.GetSegmentIDs())
                                {
                                    // validExchange stays sorted and free of duplicates.
                                    // BinarySearch returns the complement of the insertion point
                                    // when the value is absent. Example: for [A, C], searching B
                                    // gives ~1 = -2, and ~(-2) = 1, so B goes in at index 1,
                                    // giving [A, B, C]. Searching C gives 2, which is not
                                    // negative, so nothing is added.
                                    var idx = validExchange.BinarySearch(s);

                                    if (idx < 0)
                                        validExchange.Insert(~idx, s);
                                }
                            }
						}
						else
						{
							// When no display name matches, the name is retried as a segment ID
							// with "OTC: " removed, so "OTC: XYZ" becomes "XYZ". A name that
							// matches neither adds nothing.
							string exchangename = name;
							if (exchangename.StartsWith("OTC: "))
								exchangename = exchangename.Replace("OTC: ", "");

							ExchangeDefinition ed = ExchangeDefinitionService.Instance(false).GetExchangeBySegmentID(exchangename);
							if (ed != null)
							{
								foreach (string s in ed.GetSegmentIDs())
								{
									var idx = validExchange.BinarySearch(s);

									if (idx < 0)
										validExchange.Insert(~idx, s);
								}
							}
						}
                    }

				}

                // Tag 11011 is handled the same way and feeds the same list, so IDs repeated
                // across the two tags collapse.
                if (fixMessage.TryGet((FixTag)11011, out exchanges))
                {
                    foreach (var name in exchanges.Split(','))
                    {
                        ExchangeDefinitionCollection col = ExchangeDefinitionService.Instance(false).GetExchangesByName(name);

						if (col.Count > 0)
						{
							foreach (ExchangeDefinition val in col.Values)
							{
								foreach (string s in val.GetSegmentIDs())
								{
									var idx = validExchange.BinarySearch(s);

									if (idx < 0)
										validExchange.Insert(~idx, s);
								}
							}
						}
						else
						{
							string exchangename = name;
							if (exchangename.StartsWith("OTC: "))
								exchangename = exchangename.Replace("OTC: ", "");

							ExchangeDefinition ed = ExchangeDefinitionService.Instance(false).GetExchangeBySegmentID(exchangename);
							if (ed != null)
							{
								foreach (string s in ed.GetSegmentIDs())
								{
									var idx = validExchange.BinarySearch(s);

									if (idx < 0)
										validExchange.Insert(~idx, s);
								}
							}
						}
					}

                }

                accountDetails.Exchanges = validExchange;

                lock (_requestsLock)
                {
                    if (_requests.TryGetValue(strReqId, out var requests))
                    {
						_requests.Remove(strReqId);
                        PerformanceTracker.Instance.AddUUADResponse();
                        Logger.LogDebug($"Account {strReqId} removed from request list");
                        foreach (var request in requests)
						{
							request.SetOperationResult(accountDetails, false);
						}
					}
				}
			}
			else if (fixMessage.TryGet(FixTag.OrdRejReason, out var rejectReason))
			{
                // A rejection completes every waiter with an exception carrying the reject reason,
                // and nothing is cached.
                Logger.LogDebug($"FixTag.OrdRejReason present. {rejectReason} - {fixMessage}");
                lock (_requestsLock)
				{
                    if (_requests.TryGetValue(strReqId, out var requests))
                    {
                        if (_outstandingRequests.ContainsKey(strReqId))
                            _outstandingRequests.Remove(strReqId);

                        _requests.Remove(strReqId);
                        
						Logger.LogDebug($"Rejected. Account {strReqId} removed from request list");

						var exception = new IdentifierNotFoundException(strReqId, rejectReason);

						foreach (var request in requests)
						{
							request.SetOperationResult(exception, false);
						}
					}
				}
			}
			else
			{
				// With neither XmlData nor OrdRejReason, waiters still complete, with a fixed
				// no-data message.
				lock (_requestsLock)
				{
					if (_requests.TryGetValue(strReqId, out var requests))
					{
						_requests.Remove(strReqId);

						var exception = new IdentifierNotFoundException(strReqId, "No account data returned");

						foreach (var request in requests)
						{
							request.SetOperationResult(exception, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns at once. The lookup runs on a background thread named after the account. Pass
		/// the returned object to EndAccountLookup.
		/// </summary>
		public IAsyncResult BeginAccountLookup(string account, AsyncCallback asyncCallback, object state)
		{
            Logger.LogDebug("AccountDetailsService.BeginAccountLookup");

            var asyncResult = new AsyncResult<AccountDetails>(asyncCallback, state);
			var accountLookupThread = new Thread(() =>
			{
				// This thread consults the cache only when a callback is supplied. With no
				// callback it goes straight to AccountLookupInternal, which is why AccountLookup
				// checks the cache itself first.
				if (asyncCallback != null)
				{
                    IAccountDetails rt = null;

					lock (AccountDetailsService._resultsLock)
					{
                        if (AccountDetailsService._results.TryGetValue(account.ToLower(), out rt))
                        {
                            asyncResult.SetOperationResult(rt as AccountDetails, false);
                            return;
                        }
                    }
                }

				AccountLookupInternal(account, asyncResult);
			});
			accountLookupThread.Name = account;
			accountLookupThread.IsBackground = true;
			accountLookupThread.Start();

            Logger.LogInfo("AccountDetailsService.BeginAccountLookup - Queue Account lookup");
            return asyncResult;
		}

        private void AccountLookupInternal(string account, AsyncResult<AccountDetails> asyncResult)
        {
            Logger.LogInfo("AccountDetailsService.AccountLookupInternal");

            lock (_requestsLock)
            {
                // A request for this ID is already pending, so this caller joins its list and
                // returns, and one reply completes both callers.
                if (_requests.ContainsKey(account))
                {
                    var requestList = _requests[account];
                    requestList.Add(asyncResult);

                    return;
                }

                var newRequestList = new List<AsyncResult<AccountDetails>>();
                _requests.Add(account, newRequestList);

				// The ID is marked outstanding before the message goes out, because the reply
				// handler drops any reply whose ReqId is not in this set.
				if (!_outstandingRequests.ContainsKey(account))
					_outstandingRequests.Add(account, null);

                newRequestList.Add(asyncResult);
            }
            // The ReqId is the account ID exactly as passed, and the reply is matched back to
            // _requests by this value.
            var message = new FixMessage();
            message.Set(FixTag.MsgType, AccountServiceMessageType);
            message.Set(FixTag.ReqId, account);
            message.Set(FixTag.UserName, _userManager.UserName);
            message.Set(FixTag.Side, "1");

            Logger.LogDebug("AccountDetailsService.AccountLookupInternal - Send fix message");
            _interestHandler.SendMessage(message, ServerName, 0);
            Logger.LogDebug($"AccountDetailsService.AccountLookupInternal - FixMessage: {message} - Server: {ServerName}");
                                         
            PerformanceTracker.Instance.AddUUADRequest();
        }

		public IAccountDetails EndAccountLookup(IAsyncResult asyncResult)
		{
            Logger.LogDebug("AccountDetailsService.EndAccountLookup");

            // Only objects returned by BeginAccountLookup pass this cast; any other IAsyncResult
            // throws InvalidCastException.
            var accountLookupAsyncResult = (AsyncResult<AccountDetails>)asyncResult;
			var result = accountLookupAsyncResult.GetOperationResult();
			return result;
		}

        /// <summary>
        /// Caches successful replies under the lowercased ReqId, and an existing entry is never
        /// replaced, so the first reply wins. IDs differing only in case share one entry but keep
        /// separate waiter lists.
        /// </summary>
        private static Dictionary<string, IAccountDetails> _results = new Dictionary<string, IAccountDetails>();
        private static object _resultsLock = new object();

		/// <summary>
		/// Works synchronously: a cache hit returns directly. Otherwise it calls BeginAccountLookup
		/// with no callback and passes the result straight to EndAccountLookup.
		/// </summary>
		public IAccountDetails AccountLookup(string account)
		{
            Logger.LogDebug("AccountDetailsService.AccountLookup");

            IAccountDetails rt = null;

            lock (AccountDetailsService._resultsLock)
            {
                if (AccountDetailsService._results.TryGetValue(account.ToLower(), out rt))
                {
                    return rt;
                }
            }

            var asyncResult = BeginAccountLookup(account, null, null);
            rt = EndAccountLookup(asyncResult);

			return rt;
		}

        public void Dispose()
        {
			if (_isDisposed) return;
			if (null != _interestHandler)
			{
				_interestHandler.UpdateEvent -= InterestHandlerOnUpdateEvent;
				_interestHandler.Dispose();
			}
			_isDisposed = true;
        }
    }	
}
