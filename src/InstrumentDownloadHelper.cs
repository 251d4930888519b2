/*
 * Keeps a per-exchange instrument-definition request state, seeding every exchange whose
 * definition allows viewing instruments as Required once exchange definitions are available. The
 * constructor subscribes to both services' completion events, then seeds at once if exchanges are
 * already downloaded; otherwise seeding runs from the exchange completion event. Instrument
 * completion is relayed unchanged through OnDownloadComplete. m_Events is guarded by locking
 * itself and m_Service by _serviceLock.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace CALRIRIX.Business
{
	public class InstrumentDownloadHelper : IDisposable
	{
		private InstrumentDefinitionService m_Service = InstrumentDefinitionService.Instance;
		private ExchangeDefinition_Handler m_ExchangeService = new ExchangeDefinition_Handler();
		/// <summary>
		/// Keyed by ExchangeID.
		/// </summary>
		private Dictionary<string, InstrumentDefinitionRequest> m_Events = new Dictionary<string, InstrumentDefinitionRequest>();
		private readonly object _serviceLock = new object();
		private bool m_processedExchangeDownload;
		private bool m_disposed;

		public delegate void InstrumentDownloadHelperDelegate(string s, InstrumentDefinitionRequest r);

		public event MethodInvoker OnDownloadComplete;
		public event MethodInvoker ExchangeDownloadComplete;
		public event InstrumentDownloadHelperDelegate InstrumentDownloadEvent;

		public InstrumentDownloadHelper()
		{
			m_ExchangeService.OnDownloadComplete += OnExchangesDownloadComplete;
			m_Service.OnDownloadComplete += OnInstrumentDownloadComplete;
			// Subscribing before this check means a completion after it still seeds; seeding twice
			// adds nothing new because existing keys are skipped.
			if (m_ExchangeService.DownloadComplete)
			{
				ExchangesComplete();
			}
		}

		private void OnInstrumentDownloadComplete()
		{
			OnDownloadComplete?.Invoke();
		}

		public bool DownloadComplete
		{
			get
			{
				lock (_serviceLock)
				{
					// Reports false after Dispose, since m_Service is then null.
					return m_Service != null && m_Service.DownloadComplete;
				}
			}
		}

		private void OnExchangesDownloadComplete()
		{
			ExchangesComplete();
		}

		private void ExchangesComplete()
		{
			var exchangeDefs = m_ExchangeService.GetExchanges();
			if (exchangeDefs != null)
			{
				foreach (KeyValuePair<string, ExchangeDefinition> kvp in exchangeDefs)
				{
					ExchangeDefinition ed = kvp.Value;

					if (!ed.CanViewInstruments) continue;
					lock (m_Events)
					{
						// Existing entries keep their current state, so a later seeding never
						// resets an exchange back to Required.
						if (!m_Events.ContainsKey(ed.ExchangeID))
						{
							m_Events.Add(ed.ExchangeID, InstrumentDefinitionRequest.Required);
						}
					}
				}
			}

			m_processedExchangeDownload = true;
			ExchangeDownloadComplete?.Invoke();
		}

		private void OnDownload(string strExchangeID, InstrumentDefinitionRequest re)
		{
			lock (m_Events)
			{
				m_Events[strExchangeID] = re;
			}

			// Before seeding finishes, states are stored but not announced.
			if (m_processedExchangeDownload)
			{
				InstrumentDownloadEvent?.Invoke(strExchangeID, re);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					lock (_serviceLock)
					{
						if (m_Service != null)
						{
							// The shared singleton is only unhooked, while the exchange handler
							// below is disposed.
							m_Service.OnDownloadComplete -= OnInstrumentDownloadComplete;
							m_Service = null;
						}
					}
					if (m_ExchangeService != null)
					{
						m_ExchangeService.OnDownloadComplete -= OnExchangesDownloadComplete;
						m_ExchangeService.Dispose();
					}
					m_Events?.Clear();
					OnDownloadComplete = null;
					ExchangeDownloadComplete = null;
					InstrumentDownloadEvent = null;
				}

				m_disposed = true;
			}
		}

		public Dictionary<string, InstrumentDefinitionRequest> GetInfo()
		{
			lock (m_Events)
			{
				// Returns a copy so callers can enumerate it without holding the lock.
				var retVal = new Dictionary<string, InstrumentDefinitionRequest>(m_Events);
				return retVal;
			}
		}
	}
}
