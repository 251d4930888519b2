/*
 * Gives UI code a disposable view of the shared ExchangeDefinitionService. Lookups pass straight
 * through to the service, and update events are forwarded only when they are
 * ExchangeDefinitionUpdate objects. The download-complete notification is relayed to this
 * handler's own event. Subscriptions to the service are made in the constructor and removed on
 * disposal or finalisation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.Business.OrderManager;

namespace CALRIRIX.Business
{
    public class ExchangeDefinition_Handler : IDisposable
    {
        public delegate void ExchangeUpdateDelegate(IUpdate Update);
        public event ExchangeUpdateDelegate ExchangeUpdateEvent;
        public event MethodInvoker OnDownloadComplete;

        /// <summary>
        /// Like every lookup below, this needs the handler to be undisposed, since disposal sets
        /// m_Service to null.
        /// </summary>
        public bool DownloadComplete
        {
            get { return m_Service.DownloadComplete; }
        }

        public ExchangeDefinition_Handler()
        {
            m_Service = ExchangeDefinitionService.Instance(false);
            m_Service.UpdateEvent += OnExchangeUpdate;
            m_Service.OnDownloadComplete += m_Service_OnDownloadComplete;

        }

        /// <summary>
        /// Runs the same cleanup when Dispose was never called; Dispose suppresses this finaliser
        /// otherwise.
        /// </summary>
        ~ExchangeDefinition_Handler()
        {
            Dispose(false);
        }

        public ExchangeDefinition GetExchange(string strExchangeID)
        {
            // The service result is cast, so null comes back as null, while an object of another
            // type would throw InvalidCastException.
            return (ExchangeDefinition)m_Service.GetExchange( strExchangeID );
        }

        public ExchangeDefinitionCollection GetExchanges()
        {
            return m_Service.GetExchanges();
        }

        public ExchangeDefinitionCollection GetPermissionedExchanges()
        {
            return m_Service.GetPermissionedExchanges();
        }

        public ExchangeDefinitionCollection GetExchangesByName(string strDisplayName)
        {
            return m_Service.GetExchangesByName(strDisplayName);
        }

        public ExchangeDefinitionCollection GetExchangesByAlias(string strAlias)
        {
            return m_Service.GetExchangesByAlias(strAlias);
        }

        /// <summary>
        /// Gets the parent exchange definition for segment id supplied
        /// </summary>
        /// <param name="strSegmentID">segment id</param>
        /// <returns></returns>
        public ExchangeDefinition GetExchangeBySegmentID(string strSegmentID)
        {
            return m_Service.GetExchangeBySegmentID(strSegmentID);
        }

        public List<string> GetDeletedExchanges()
        {
            return m_Service.GetDeletedExchanges();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing; the disposing argument does not change
        /// what is cleaned up.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (m_Service != null)
                {
                    // Both subscriptions are removed here, so the service no longer holds this
                    // handler after disposal.
                    m_Service.UpdateEvent -= OnExchangeUpdate;
                    m_Service.OnDownloadComplete -= m_Service_OnDownloadComplete;
                    m_Service = null;
                }
            }            
        }

        #endregion

        #region Private Members

        private void OnExchangeUpdate(IUpdate Update)
        {
            // Other update types raised by the service are dropped here, and an update with no
            // listeners is simply ignored.
            if (Update is ExchangeDefinitionUpdate)
            {
                if (ExchangeUpdateEvent != null)
                {
                    ExchangeUpdateEvent(Update);
                }
            }
        }

        void m_Service_OnDownloadComplete()
        {
            if (OnDownloadComplete != null)
                OnDownloadComplete();
        }

        #endregion

        #region Private Variables

        private bool disposed = false;
        private IExchangeDefinitionService m_Service;

        #endregion
    }
}
