// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Keeps a collection of FIX-fed objects by primary key. Each message from the requester is
    /// routed to its object (made through the factory when the key is new), the object processes it,
    /// and the resulting update is raised through UpdateEvent and then FinalUpdate. An update marked
    /// final (a deletion) removes the object. The requester's download-complete signal is passed on.
    /// </summary>
    public class FixObjectCollectionUpdateService : IDisposable
    {
        protected Dictionary<string, IFixObject> _fixObjects = new Dictionary<string, IFixObject>();

        private readonly IFixMessageClassFactory _factory;
        private readonly IFixMessageRequester _requester;
        private volatile bool _downloadComplete;
        private bool _disposed;

        public event SingleParamDelegate<IUpdate> UpdateEvent;

        public event MethodInvoker OnDownloadComplete;

        public FixObjectCollectionUpdateService(IFixMessageClassFactory factory, IFixMessageRequester requester)
        {
            _factory = factory;
            _requester = requester;

            if (_requester != null)
            {
                _requester.OnFixUpdate += OnRequesterUpdate;
                _requester.OnDownloadComplete += Requester_OnDownloadComplete;
                _downloadComplete = _requester.DownloadComplete;
            }
        }

        /// <summary>
        /// True once the requester has reported its download complete.
        /// </summary>
        public bool DownloadComplete
        {
            get { return _downloadComplete; }
        }

        /// <summary>
        /// A copy of the objects by primary key (a Dictionary&lt;string, IFixObject&gt;).
        /// </summary>
        public object GetCollection()
        {
            lock (_fixObjects)
            {
                return new Dictionary<string, IFixObject>(_fixObjects);
            }
        }

        /// <summary>
        /// Applies one message: finds or creates the object by primary key, lets it process the
        /// message, keeps the collection in step and raises the update. Returns the update, or null
        /// when the message changed nothing.
        /// </summary>
        public IUpdate ProcessFixMessge(FixMessage message)
        {
            if (message == null || _factory == null)
            {
                return null;
            }

            string key = _factory.GetPrimaryKey(message);
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            IFixObject fixObject;
            bool known;
            lock (_fixObjects)
            {
                known = _fixObjects.TryGetValue(key, out fixObject);
            }

            if (known && !_factory.ValidateUpdateMessage(message, fixObject))
            {
                // The stale object is dropped and rebuilt from the factory's message, if it gives one.
                FixMessage reinsert = _factory.ForceReinsert(message, fixObject);
                if (reinsert == null)
                {
                    return null;
                }
                RemoveItem(fixObject);
                return ProcessFixMessge(reinsert);
            }

            if (!known)
            {
                fixObject = _factory.CreateInstance(message);
                if (fixObject == null)
                {
                    return null;
                }
            }

            IUpdate update = fixObject.Process(message);
            bool final = update != null && update.SupportFinalObject() && update.FinalObject();

            if (!known)
            {
                if (!final)
                {
                    AddItem(fixObject);
                }
            }
            else if (final)
            {
                RemoveItem(fixObject);
            }
            else if (update != null)
            {
                UpdateItem(fixObject);
            }

            if (update != null)
            {
                RaiseUpdate(update);
                FinalUpdate(update);
            }
            return update;
        }

        /// <summary>
        /// Called after UpdateEvent for every update; derived services act on it here.
        /// </summary>
        public virtual void FinalUpdate(IUpdate update)
        {
        }

        /// <summary>
        /// Marks the download complete and raises OnDownloadComplete.
        /// </summary>
        public virtual void _OnDownloadComplete()
        {
            _downloadComplete = true;
            MethodInvoker handler = OnDownloadComplete;
            if (handler != null)
            {
                handler();
            }
        }

        protected virtual void OnRequesterUpdate(object sender, EventArgs<FixMessage> e)
        {
            if (e == null)
            {
                return;
            }
            try
            {
                ProcessFixMessge(e.Value);
            }
            catch (Exception ex)
            {
                Logger.Logger.LogError("Error processing FIX update: " + (e.Value == null ? string.Empty : e.Value.ToString()), ex);
            }
        }

        protected virtual void AddItem(IFixObject theObject)
        {
            if (theObject == null)
            {
                return;
            }
            lock (_fixObjects)
            {
                _fixObjects[theObject.GetPrimaryKey()] = theObject;
            }
        }

        protected virtual void RemoveItem(IFixObject theObject)
        {
            if (theObject == null)
            {
                return;
            }
            lock (_fixObjects)
            {
                _fixObjects.Remove(theObject.GetPrimaryKey());
            }
        }

        /// <summary>
        /// The object changed; it stays stored under its key.
        /// </summary>
        protected virtual void UpdateItem(IFixObject theObject)
        {
            if (theObject == null)
            {
                return;
            }
            lock (_fixObjects)
            {
                _fixObjects[theObject.GetPrimaryKey()] = theObject;
            }
        }

        private void RaiseUpdate(IUpdate update)
        {
            SingleParamDelegate<IUpdate> handler = UpdateEvent;
            if (handler != null)
            {
                handler(update);
            }
        }

        private void Requester_OnDownloadComplete()
        {
            if (!_disposed)
            {
                _OnDownloadComplete();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            if (disposing)
            {
                if (_requester != null)
                {
                    _requester.OnFixUpdate -= OnRequesterUpdate;
                    _requester.OnDownloadComplete -= Requester_OnDownloadComplete;
                    _requester.CancelRequest();
                    (_requester as IDisposable)?.Dispose();
                }
                (_factory as IDisposable)?.Dispose();

                lock (_fixObjects)
                {
                    _fixObjects.Clear();
                }
            }
        }
    }
}
