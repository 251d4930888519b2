/*
 * Sends instrument-definition download requests for an exchange and turns the replies into
 * OnFixUpdate events. Each request first takes one of 30 semaphore permits and is then sent
 * through _InstrumentData, so a 31st caller blocks until a reply batch ends. With _bulkMessage
 * set, replies arrive through _BulkInstrumentData, whose handler splits bulk payloads, frees a
 * permit on each end-of-batch marker and raises the event for each "d" message.
 * DownloadInstruments also joins a broadcast group for the exchange, whose updates reach a third
 * handler that forwards "d" and "ISUp" messages.
 */
using System;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Handles downloading of instrument definitions from Market Express
	/// </summary>
	public class BusinessProxyInstrumentDefinition_Requester
	{
		#region Public events
		
		/// <summary>
		/// Raised once per accepted FIX message by whichever handler received it; each of the three
		/// handlers returns at once while this has no subscriber.
		/// </summary>
		public event EventHandler<System.EventArgs<FixMessage>> OnFixUpdate;
		#endregion
		#region Constant Fields
		/// <summary>
		/// Initial and maximum count of _requestSem are both 30, so at most 30 requests can be
		/// waiting for their end-of-batch marker at one time.
		/// </summary>
		private const int _semaphoreInitialMin = 30;
		private const int _semaphoreInitialMax = 30;
		#endregion
		#region Private Members
		private readonly IUserManager _userManager;
		/// <summary>
		/// Its UpdateEvent receives the bulk replies when _bulkMessage is set; requests never go
		/// out through this handler.
		/// </summary>
		private InterestHandler _BulkInstrumentData = new InterestHandler(InterestGroup.InstrumentData2);
		private InterestHandler _InstrumentData = new InterestHandler(InterestGroup.InstrumentData);
		private Semaphore _requestSem = new Semaphore(_semaphoreInitialMin, _semaphoreInitialMax);
		/// <summary>
		/// Decides which handler's UpdateEvent the constructor subscribes and whether requests
		/// carry BulkSize; Dispose unsubscribes by the same test, so the value must not change
		/// during the object's lifetime.
		/// </summary>
		private bool _bulkMessage = true;
		private ILogger _logger = new Logger(typeof(BusinessProxyInstrumentDefinition_Requester) );
		#endregion

		#region Constructor
		public BusinessProxyInstrumentDefinition_Requester(IUserManager userManager)
		{
			_userManager = userManager;
			if (_bulkMessage)
			{
				_BulkInstrumentData.UpdateEvent += new InterestHandler.OnUpdate(BulkInstrumentData_UpdateEvent);
			}
			else
			{
				_InstrumentData.UpdateEvent += new InterestHandler.OnUpdate(InstrumentData_UpdateEvent);
			}
		}

		/// <summary>
		/// Runs Dispose(false) only if Dispose was never called, because Dispose suppresses
		/// finalization after cleaning up.
		/// </summary>
		~BusinessProxyInstrumentDefinition_Requester()
		{
			Dispose(false);
		}
		#endregion

		#region Public Functions
		public void RequestData()
		{
		}
		public void CancelRequest()
		{
		}
		/// <summary>
		/// Asks for a full download from version "0", tagged with SenderSubID "SnapshotDownload";
		/// unlike DownloadInstruments it does not join the exchange's broadcast group.
		/// </summary>
		public void DownloadInstrumentsSnapshot(string strExchangeID)
		{
			// The permit is released when an end-of-batch "Y" arrives in the bulk handler.
			_requestSem.WaitOne();
			if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, "Requesting instrument download for Exchange " + strExchangeID + " version no 0");
			FixMessage fixMessage = new FixMessage();
			fixMessage.Set(FixTag.MsgType, "c");
			fixMessage.Set(FixTag.SymbolSfx, strExchangeID);
			fixMessage.Set(FixTag.VersionNo, "0");
			fixMessage.Set(FixTag.SenderCompID, _userManager.UserName);
			fixMessage.Set(FixTag.DefinitionGroup2, InterestGroup.InstrumentData.Name);
			fixMessage.Set(FixTag.SenderSubID, "SnapshotDownload");
			fixMessage.Set(FixTag.ReliableDelivery, "Y");

			// The bulk size of 200 is requested only when replies are read through the bulk
			// handler, which splits them apart again.
			if (_bulkMessage)
				fixMessage.Set(FixTag.BulkSize, "200");
			
			_InstrumentData.SendMessage(fixMessage, _userManager.InstrumentServerName, 1);
		}

		/// <summary>
		/// Same request as the snapshot but with the caller's VersionNo and no SenderSubID; it
		/// blocks in WaitOne while 30 requests are outstanding and joins the broadcast group before
		/// sending.
		/// </summary>
		public void DownloadInstruments(string strExchangeID, string strVersion)
		{
			_requestSem.WaitOne();
			if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, "Requesting instrument download for Exchange " + strExchangeID + " version no " + strVersion);
			FixMessage fixMessage = new FixMessage();
			fixMessage.Set(FixTag.MsgType, "c");
			fixMessage.Set(FixTag.SymbolSfx, strExchangeID);
			fixMessage.Set(FixTag.VersionNo, strVersion);
			fixMessage.Set(FixTag.SenderCompID, _userManager.UserName);
			fixMessage.Set(FixTag.DefinitionGroup2, InterestGroup.InstrumentData.Name);
			fixMessage.Set(FixTag.ReliableDelivery, "Y");

			if (_bulkMessage) 
				fixMessage.Set(FixTag.BulkSize, "200");

			AddUpdateGroup(strExchangeID);
			_InstrumentData.SendMessage(fixMessage, _userManager.InstrumentServerName, 1);
		}

		private void AddUpdateGroup(string strExchangeID)
		{
			// Joins group "Instrument" plus the exchange id, e.g. "InstrumentXYZ" for "XYZ"; each
			// DownloadInstruments call for the same exchange calls AddInterest again.
			SecomConnection.Instance.AddInterest("Instrument" + strExchangeID, "", new DataMessageDelegate(BroadcastBulkInstrumentData_UpdateEvent), "InstrumentUpdatesSharedBox");
		}
		#endregion

		#region Private Functions
		private void InstrumentData_UpdateEvent(IL2Message Args)
		{
			if (OnFixUpdate == null)
				return;
			try
			{
				FixMessage fixMessage = Args as FixMessage;
				if (fixMessage!=null)
				{
					string messageType;
					if (fixMessage.TryGet(FixTag.MsgType, out messageType))
					{
						if(messageType == "d")
						{
							OnFixUpdate(this, new System.EventArgs<FixMessage>(fixMessage));
						}
					}
				}
			}
			catch(Exception ex)
			{
				_logger.Error("Error parsing Instrument Data", ex);
				if (Args!=null) _logger.Error("Input message : " + Args.ToString());
			}
		}

		private void BulkInstrumentData_UpdateEvent(IL2Message Args)
		{
			// Returning here also skips the end-of-batch check below, so no permit is freed while
			// OnFixUpdate has no subscriber.
			if (OnFixUpdate == null)
				return;
			// One try covers the whole loop, so an exception on one entry abandons the rest of
			// that bulk, including any end-of-batch marker not yet reached.
			try
			{
				string strXML = Args.ToString();
				if (!string.IsNullOrEmpty(strXML))
				{
					if (Utils.IsBulkMessage(strXML))
					{
						string[] msgs = Utils.GetMessagesFromBulk(strXML);
						// Entries 0 to 2 of the split bulk are never parsed as messages; a bulk
						// that splits into three or fewer entries raises no event.
						for (int i = 3; i < msgs.Length; i++)
						{
							if (msgs[i] != string.Empty)
							{
								FixMessage fixMessage = new FixMessage(msgs[i]);
								if (fixMessage != null)
								{
									string messageType;
									if (fixMessage.TryGet(FixTag.MsgType, out messageType))
									{
										if (messageType == "d")
										{
											string endOfBatchIndicator = string.Empty;
											if (fixMessage.TryGet(FixTag.DownloadComplete,out endOfBatchIndicator))
											{
												if (endOfBatchIndicator == "Y")
												{
													// Counts one completed exchange per end-of-batch
													// marker of the first download; every marker
													// frees its request's permit.
													if (!InstrumentDefinitionService.Instance.DownloadComplete) ExchangeCounter.Instance.Recieved++;
													_requestSem.TrySemaphoreRelease(null);
												}
											}
											// The marker message is still forwarded, after its
											// permit has been released.
											OnFixUpdate(this, new System.EventArgs<FixMessage>(fixMessage));
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				_logger.Error("Error parsing Instrument Data", ex);
				if (Args!=null) _logger.Error("Input message : " + Args.ToString());
			}
		}

		/// <summary>
		/// Callback for the per-exchange broadcast group joined in AddUpdateGroup; it never touches
		/// the semaphore.
		/// </summary>
		private void BroadcastBulkInstrumentData_UpdateEvent(String theMessage, String theGroup, int messageId, String theServer)
		{
			if (OnFixUpdate == null)
				return;
			try
			{

				string strXML = theMessage;
				if (strXML != null)
				{
					// A payload containing MsgType ISUp anywhere (tag 35 is the FIX MsgType) is
					// parsed as one message and never split, even if it is a bulk.
					if (theMessage.Contains("35=ISUp"))
					{
						FixMessage newMessage = new FixMessage(theMessage);
						OnFixUpdate(this, new System.EventArgs<FixMessage>(newMessage));
					}
					else
					{
						if (Utils.IsBulkMessage(strXML))
						{
							string[] msgs = Utils.GetMessagesFromBulk(strXML);
							for (int i = 3; i < msgs.Length; i++)
							{
								if (msgs[i] != string.Empty)
								{
									FixMessage fixMessage = new FixMessage(msgs[i]);
									if (fixMessage != null)
									{
										string messageType;
										if (fixMessage.TryGet(FixTag.MsgType, out messageType))
										{
											if (messageType == "d" || messageType == "ISUp")
											{
												OnFixUpdate(this, new System.EventArgs<FixMessage>(fixMessage));
											}
										}
									}
								}
							}
						}
					}

				}
			}
			catch (Exception ex)
			{
				// Unlike the other two handlers, the failing input is not logged.
				_logger.Error("Error parsing Instrument Data", ex);
			}
		}

		#endregion

		#region IDisposable Members
		private bool _disposed = false;

		/// <summary>
		/// The _disposed flag makes repeat calls do nothing; once the semaphore is disposed, any
		/// later download call throws ObjectDisposedException from WaitOne.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
				if (_bulkMessage)
				{
					_BulkInstrumentData.UpdateEvent -= new InterestHandler.OnUpdate(BulkInstrumentData_UpdateEvent);
				}
				else
				{
					_InstrumentData.UpdateEvent -= new InterestHandler.OnUpdate(InstrumentData_UpdateEvent);
				}
				_InstrumentData.Dispose();
				_BulkInstrumentData.Dispose();
				_requestSem.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		
		#region IInstrumentDefinition_Requester Members
		public bool DownloadComplete
		{
			get {
				return false;
			}
		}
		#endregion
	}
}
