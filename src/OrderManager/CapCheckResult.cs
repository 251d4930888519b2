/*
 * Holds the outcome of one cap check: a status and id that callers may set, a dictionary of
 * entries, a list of failure descriptions, and the context it was built for. The constructor fixes
 * the context, creates both collections empty and starts the status at CAP_NOT_SENT.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.OrderManager
{
	public class CapCheckResult : ICapCheckResult
	{
		public CapStatus Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <summary>
		/// The setter is private, so callers fill the dictionary created in the constructor rather
		/// than replacing it; FailureDescriptionList works the same way.
		/// </summary>
		public Dictionary<String, String> CapCheckEntries
		{
			get { return _capCheckEntries; }
			private set { _capCheckEntries = value; }
		}

		public UInt32 CapId
		{
			get { return _capId; }
			set { _capId = value; }
		}

		public List<String> FailureDescriptionList
		{
			get { return _failureDescriptionList; }
			private set { _failureDescriptionList = value; }
		}

		public CapCheckContext Context
		{
			get { return _context; }
		}

		public CapCheckResult (CapCheckContext context)
		{
			_context = context;
			_capCheckEntries = new Dictionary<string, string>();
			_failureDescriptionList = new List<string>();
			_status = CapStatus.CAP_NOT_SENT;
		}

		private readonly CapCheckContext _context;
		private Dictionary<String, String> _capCheckEntries;
		private UInt32 _capId;
		private List<String> _failureDescriptionList;
		private CapStatus _status;
	}
}
