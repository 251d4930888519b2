/*
 * Looks up client details with message type UUCD on the ClientDetails interest group. Each lookup
 * runs on its own background thread, joins or creates a static waiter list keyed by client ID,
 * marks the ID outstanding and sends a request. The reply handler completes the whole list. A
 * reply yields client details, or an IdentifierNotFoundException when the payload is empty, the
 * parsed identifier type is Unknown, or the request was rejected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Generics;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.AccountManagement.Clients
{
	public sealed class ClientDetailsService : IClientDetailsService
	{
        /// <summary>
        /// Holds the client IDs awaiting a reply. It is locked on itself rather than on
        /// _requestsLock, so it is updated separately from the waiter lists.
        /// </summary>
        private static Dictionary<string, string> _outstandingRequests = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<AsyncResult<IClientDetails>>> _requests = new Dictionary<string, List<AsyncResult<IClientDetails>>>();
        private static readonly object _requestsLock = new object();

		private const string ServerName = "UsrManager";
		private const string AccountServiceMessageType = "UUCD";
		private readonly InterestHandler _interestHandler;
		private readonly IUserManager _userManager;
		private bool _isDisposed;

		public ClientDetailsService() : this(UserManager.Instance) { }

		public ClientDetailsService(IUserManager userManager)
		{
			_userManager = userManager;
			_interestHandler = new InterestHandler(InterestGroup.ClientDetails);
			_interestHandler.UpdateEvent += InterestHandlerOnUpdateEvent;
		}

		private void InterestHandlerOnUpdateEvent(IL2Message l2Message)
		{
			var fixMessage = l2Message as FixMessage;
			if (fixMessage == null) return;

			string strMessageType;
			if (!fixMessage.TryGet(FixTag.MsgType, out strMessageType)) return;
			if (!String.Equals(AccountServiceMessageType, strMessageType)) return;

			string strReqId;
			if (!fixMessage.TryGet(FixTag.ReqId, out strReqId)) return;

			// A reply is acted on only if its ReqId is still outstanding. Removing it here means
			// later replies for that ID are ignored until a new request marks it again.
			lock (_outstandingRequests)
			{
				if (_outstandingRequests.ContainsKey(strReqId))
					_outstandingRequests.Remove(strReqId);
				else
					return;
			}
			string strXmlData;
			if (fixMessage.TryGet(FixTag.XmlData, out strXmlData))
			{
				// An empty payload completes every waiter with IdentifierNotFoundException.
				if (string.IsNullOrEmpty(strXmlData))
				{
					lock (_requestsLock)
					{
						if (!_requests.TryGetValue(strReqId, out var emptyRequests)) return;
						_requests.Remove(strReqId);
						foreach (var emptyRequest in emptyRequests)
						{
							emptyRequest.SetOperationResult(new IdentifierNotFoundException(strReqId), false);
						}
					}
					return;
				}

				var clientDetails = ClientDetails.Factory.Create(strXmlData);
				lock (_requestsLock)
				{				
                    List<AsyncResult<IClientDetails>> requests;
					if (!_requests.TryGetValue(strReqId, out requests)) return;
					_requests.Remove(strReqId);
					// A payload that parses with IdentifierType Unknown is reported to every
					// waiter as not found.
					if (clientDetails.IdentifierType == ClientIdentifierType.Unknown)
					{
						foreach (var request in requests)
						{
							request.SetOperationResult(new IdentifierNotFoundException(strReqId), false);
						}
					}
					else
					{
						foreach (var request in requests)
						{
							request.SetOperationResult(clientDetails, false);
						}						
					}
				}
			}			
			else if (fixMessage.TryGet(FixTag.OrdRejReason, out var rejectReason))
			{
				// A rejection passes its reason into the exception given to every waiter.
				lock (_requestsLock)
				{
                    if (!_requests.TryGetValue(strReqId, out var requests)) return;
					_requests.Remove(strReqId);
					foreach (var request in requests)
					{
						request.SetOperationResult(new IdentifierNotFoundException(strReqId, rejectReason), false);
					}
				}
			}
		}

		/// <summary>
		/// Returns at once with the object to pass to EndClientLookup. No cache is consulted, so
		/// every call reaches ClientLookupInternal.
		/// </summary>
		public IAsyncResult BeginClientLookup(string client, AsyncCallback asyncCallback, object state)
		{
			var asyncResult = new AsyncResult<IClientDetails>(asyncCallback, state);
			var instrumentLookupThread = new Thread(() => ClientLookupInternal(client, asyncResult));
			instrumentLookupThread.Name = client;
			instrumentLookupThread.IsBackground = true;
			instrumentLookupThread.Start();
			return asyncResult;
		}

		private void ClientLookupInternal(string client, AsyncResult<IClientDetails> asyncResult)
		{
			lock (_requestsLock)
			{
				// A caller joining an existing list still builds and sends its own request. The
				// first accepted reply completes the whole list.
				if (_requests.ContainsKey(client))
				{
					var requestList = _requests[client];
					requestList.Add(asyncResult);
				}
				else
				{
					var newRequestList = new List<AsyncResult<IClientDetails>>();
					_requests.Add(client, newRequestList);
					newRequestList.Add(asyncResult);
				}
			}
			var message = new FixMessage();
			message.Set(FixTag.MsgType, AccountServiceMessageType);
			message.Set(FixTag.ReqId, client);
			message.Set(FixTag.UserName, _userManager.UserName);
			message.Set(FixTag.Side, "1");

			// A null, empty or whitespace user name is reported to the remote logger along with
			// the readable message; the request is still sent.
			if (string.IsNullOrEmpty(_userManager.UserName) || string.IsNullOrWhiteSpace(_userManager.UserName))
			{
				var remoteLogger = Messaging.RemoteLogging.RemoteLogger.Instance;
				remoteLogger.LogClientDetailsService(client, message.ToStringReadable(), "Client Details");
			}

			// The ID is marked outstanding before sending, because the handler ignores replies
			// whose ReqId is not in this set.
			lock (_outstandingRequests)
			{
				if (!_outstandingRequests.ContainsKey(client))
					_outstandingRequests.Add(client, string.Empty);
			}
			_interestHandler.SendMessage(message, ServerName, 0);
		}

		public IClientDetails EndClientLookup(IAsyncResult asyncResult)
		{
			// Only results from BeginClientLookup pass this cast; others throw
			// InvalidCastException.
			var instrumentLookupAsyncResult = (AsyncResult<IClientDetails>)asyncResult;
			var result = instrumentLookupAsyncResult.GetOperationResult();
			return result;
		}

		/// <summary>
		/// Works synchronously: calls BeginClientLookup with no callback, then EndClientLookup on
		/// the same result.
		/// </summary>
		public IClientDetails ClientLookup(string client)
		{
			var result = BeginClientLookup(client, null, null);
			return EndClientLookup(result);
		}

		/// <summary>
		/// Unsubscribes and disposes the handler only when called with true; the flag makes repeat
		/// calls do nothing.
		/// </summary>
		private void Dispose(bool isDisposing)
		{
			if (_isDisposed) return;
			if (isDisposing)
			{
				_interestHandler.UpdateEvent -= InterestHandlerOnUpdateEvent;
				_interestHandler.Dispose();
			}
			_isDisposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}	
}
