using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.Positions.Session
{
	/// <summary>
	/// One account's session with the PositionKeeper. The request is MsgType "UPS" (Account,
	/// Username, SubscriptionRequestType 1 = snapshot and updates, 2 = stop) sent to "PositionKeeper".
	/// Everything comes back on the group POS_&lt;account&gt;: MsgType "UP" with XMLData holding a
	/// "Pos" element (A1 account, A2 base currency, remain = pages still to come, "Op" and "Wk"
	/// records; a record carrying the Deleted attribute leaves the store). The snapshot is the pages
	/// down to remain="0"; every later "UP" is a live change. A refusal is MsgType "j" with Text.
	/// </summary>
	public class PositionKeeperSession : SessionStateMachine, IDisposable
	{
		public const string TARGET_COMP_ID = "PositionKeeper";
		public const string SESSION_REQUEST = "UPS";
		public const string POSITION_UPDATE = "UP";
		public const string REJECT = "j";

		private static readonly XmlSerializer PosSerializer = new XmlSerializer(typeof(PosKeeperAccountBinding));

		private readonly string _account;
		private readonly PagedPositionStore _store;
		private readonly IUserManager _userManager;
		private InterestHandler _positions;
		private InterestHandler _transactional;
		private uint _msgId;

		public PositionKeeperSession(string account, PagedPositionStore store, IUserManager userManager)
		{
			_account = account;
			_store = store;
			_userManager = userManager;
		}

		public string Account
		{
			get { return _account; }
		}

		/// <summary>
		/// The refusal text after an Error.
		/// </summary>
		public string ErrorText { get; private set; }

		protected override void RequestSnapshot()
		{
			if (_positions == null)
			{
				_positions = new InterestHandler(new InterestGroup("POS_" + _account, InterestGroupType.Default, typeof(FixMessage)));
				_positions.UpdateEvent += OnPositionMessage;
			}
			SendRequest("1");
		}

		protected override void StopStreaming()
		{
			SendRequest("2");
			ReleaseGroup();
			_store.ResetAccount(_account, false);
		}

		protected override void Error()
		{
			ReleaseGroup();
		}

		private void SendRequest(string subscriptionType)
		{
			if (_transactional == null)
				_transactional = new InterestHandler(InterestGroup.Transactional);

			var request = new FixMessage();
			request.Set(FixTag.MsgType, SESSION_REQUEST);
			request.Set(FixTag.TargetCompID, TARGET_COMP_ID);
			request.Set(FixTag.Account, _account);
			request.Set(FixTag.Username, _userManager.UserName);
			request.Set(FixTag.SubscriptionRequestType, subscriptionType);
			_transactional.SendMessage(request, TARGET_COMP_ID, ++_msgId);
		}

		private void ReleaseGroup()
		{
			if (_positions != null)
			{
				_positions.UpdateEvent -= OnPositionMessage;
				_positions.Dispose();
				_positions = null;
			}
		}

		private void OnPositionMessage(IL2Message message)
		{
			var fix = message as FixMessage;
			if (fix == null)
				return;

			// Taken as MoveState takes it, so a reply that overtakes the request's own move waits
			// until the state is set.
			lock (StateLock)
			try
			{
				string msgType = fix.Get(FixTag.MsgType);
				if (msgType == REJECT)
				{
					ErrorText = fix.Get(FixTag.Text);
					if (CurrentState != SessionState.Inactive && CurrentState != SessionState.Error)
						MoveState(SessionState.Error);
					return;
				}
				if (msgType != POSITION_UPDATE || CurrentState == SessionState.Inactive || CurrentState == SessionState.Error)
					return;

				PosKeeperAccountBinding page;
				using (var reader = new StringReader(fix.Get(FixTag.XMLData) ?? string.Empty))
					page = (PosKeeperAccountBinding)PosSerializer.Deserialize(reader);

				if (CurrentState == SessionState.RequestedSnapshot)
					MoveState(SessionState.DownloadingSnapshot);

				var entries = new List<PosKeeperEntry>();
				AddEntries(entries, page.OpenPositions, PosKeeperConstants.OPENPOSITION);
				AddEntries(entries, page.WorkingOrders, PosKeeperConstants.WORKINGORDER);

				_store.UpdateAccount(_account, page);
				if (entries.Count > 0)
					_store.PositionsAdded(_account, entries);

				if (CurrentState == SessionState.DownloadingSnapshot && (string.IsNullOrEmpty(page.BatchRemaining) || page.BatchRemaining == "0"))
					MoveState(SessionState.Streaming);
			}
			catch (Exception ex)
			{
				Logger.LogError("PositionKeeper message failed on account " + _account + ": " + ex.Message, ex);
			}
		}

		private static void AddEntries(List<PosKeeperEntry> entries, List<PosKeeperEntry> records, string operation)
		{
			if (records == null)
				return;

			foreach (var record in records)
			{
				record.PosKeeperOperation = operation;
				entries.Add(record);
			}
		}

		public void Dispose()
		{
			ReleaseGroup();
			if (_transactional != null)
			{
				_transactional.Dispose();
				_transactional = null;
			}
		}
	}
}
