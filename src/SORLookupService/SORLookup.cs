using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.SORLookupService
{
    /// <summary>
    /// Process-wide tree of smart-routing venues: each instrument symbol (node) hangs under the
    /// symbol of its primary instrument (parent), as the instrument store registers them. The
    /// instruments themselves come from the instrument definition service set up with
    /// SetupInstrumentDefinitionService.
    /// </summary>
    public class SORLookup : ISorLookup
    {
        private static readonly SORLookup _instance = new SORLookup();

        private readonly object _padlock = new object();
        private readonly Dictionary<string, string> _parents = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> _children = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, VenueRemovedDel> _venueListeners = new Dictionary<string, VenueRemovedDel>();
        private readonly Dictionary<string, PrimaryVenueChangeDelegate> _primaryVenueListeners = new Dictionary<string, PrimaryVenueChangeDelegate>();
        private IInstrumentDefinitionService _instrumentDefinitionService;

        private SORLookup()
        {
        }

        public static ISorLookup Instance
        {
            get { return _instance; }
        }

        public void SetupInstrumentDefinitionService(IInstrumentDefinitionService instrumentDefinitionService)
        {
            _instrumentDefinitionService = instrumentDefinitionService;
        }

        #region Tree

        /// <summary>
        /// Hangs node under parent (moving it from an earlier parent) and tells the listeners of
        /// the parent its new list of nodes.
        /// </summary>
        public void Add(string node, string parent)
        {
            if (string.IsNullOrEmpty(node) || string.IsNullOrEmpty(parent) || node == parent) return;

            string oldParent = null;
            List<string> oldParentNodes = null;
            List<string> newNodes;
            lock (_padlock)
            {
                string current;
                if (_parents.TryGetValue(node, out current))
                {
                    if (current == parent) return;
                    oldParent = current;
                    oldParentNodes = DetachNode(node, current);
                }

                _parents[node] = parent;
                List<string> nodes;
                if (!_children.TryGetValue(parent, out nodes))
                {
                    nodes = new List<string>();
                    _children.Add(parent, nodes);
                }
                nodes.Add(node);
                newNodes = new List<string>(nodes);
            }

            if (oldParent != null)
                FirePrimaryVenueChange(oldParent, oldParentNodes);
            FirePrimaryVenueChange(parent, newNodes);
        }

        /// <summary>
        /// Takes node from under parent, tells the listeners of the node that it is gone and the
        /// listeners of the parent its new list of nodes.
        /// </summary>
        public void Remove(string node, string parent)
        {
            if (string.IsNullOrEmpty(node) || string.IsNullOrEmpty(parent)) return;

            List<string> newNodes;
            lock (_padlock)
            {
                string current;
                if (!_parents.TryGetValue(node, out current) || current != parent) return;
                newNodes = DetachNode(node, parent);
            }

            VenueRemovedDel removed;
            lock (_padlock)
            {
                _venueListeners.TryGetValue(node, out removed);
            }
            Fire(() => removed?.Invoke(node));
            FirePrimaryVenueChange(parent, newNodes);
        }

        /// <summary>
        /// The primary symbol at the top of the node's path: the node itself when it is a primary
        /// with nodes under it, null when the node is not in the tree.
        /// </summary>
        public string GetParent(string node)
        {
            if (string.IsNullOrEmpty(node)) return null;

            lock (_padlock)
            {
                string current = node;
                string parent;
                var seen = new HashSet<string> { current };
                while (_parents.TryGetValue(current, out parent) && seen.Add(parent))
                {
                    current = parent;
                }

                if (current != node) return current;
                return _children.ContainsKey(node) ? node : null;
            }
        }

        /// <summary>
        /// The nodes directly under parent (a copy; empty when there are none).
        /// </summary>
        public List<string> GetNodes(string parent)
        {
            if (string.IsNullOrEmpty(parent)) return new List<string>();

            lock (_padlock)
            {
                List<string> nodes;
                return _children.TryGetValue(parent, out nodes) ? new List<string>(nodes) : new List<string>();
            }
        }

        #endregion

        #region Instruments

        /// <summary>
        /// The instrument among the nodes under primaryID that trades on nodeSymbolSfx, or null.
        /// </summary>
        public InstrumentDefinitionClass GetInstrumentDefinitionForNodeWithSymbolSfx(string primaryID, string nodeSymbolSfx)
        {
            if (string.IsNullOrEmpty(nodeSymbolSfx)) return null;

            foreach (var node in GetNodes(primaryID))
            {
                var instrument = GetInstrument(node);
                if (instrument != null && string.Equals(instrument.SymbolSfx, nodeSymbolSfx, StringComparison.OrdinalIgnoreCase))
                    return instrument;
            }
            return null;
        }

        /// <summary>
        /// The hybrid (smart-routed) instrument among the nodes under primaryID, or null.
        /// </summary>
        public InstrumentDefinitionClass GetSmartInstrumentDefinition(string primaryID)
        {
            foreach (var node in GetNodes(primaryID))
            {
                var instrument = GetInstrument(node);
                if (instrument != null && !string.IsNullOrEmpty(instrument.SymbolSfx) && instrument.Hybrid)
                    return instrument;
            }
            return null;
        }

        /// <summary>
        /// The primary instrument at the top of the path of the symbol that o stands for (a
        /// symbol, an instrument or a search row), or null when the symbol has none.
        /// </summary>
        public InstrumentDefinitionClass SymbolObjectToParentInstrument(object o)
        {
            var parent = GetParent(SymbolOf(o));
            return parent == null ? null : GetInstrument(parent);
        }

        /// <summary>
        /// The RIC code (useRIC) or the symbol of the primary instrument of o, or null.
        /// </summary>
        public string SymbolObjectToParentRIC(object o, bool useRIC)
        {
            var instrument = SymbolObjectToParentInstrument(o);
            if (instrument == null) return null;
            return useRIC ? instrument.RICCode : instrument.Symbol;
        }

        /// <summary>
        /// The primary instrument of instrumentFrom (found through its SOR value, else its symbol)
        /// when that primary is an OTC instrument, else null.
        /// </summary>
        public InstrumentDefinitionOTC GetOTCParentInstrument(InstrumentDefinitionClass instrumentFrom)
        {
            if (instrumentFrom == null) return null;

            string path = string.IsNullOrEmpty(instrumentFrom.SOR_Value) ? instrumentFrom.Symbol : instrumentFrom.SOR_Value;
            return SymbolObjectToParentInstrument(path) as InstrumentDefinitionOTC;
        }

        #endregion

        #region Listeners

        public void ListenToChangesOnVenue(string venue, VenueRemovedDel callback)
        {
            if (string.IsNullOrEmpty(venue) || callback == null) return;
            lock (_padlock)
            {
                VenueRemovedDel existing;
                _venueListeners.TryGetValue(venue, out existing);
                _venueListeners[venue] = existing + callback;
            }
        }

        public void StopListeningToChangesOnVenue(string p, VenueRemovedDel del)
        {
            if (string.IsNullOrEmpty(p) || del == null) return;
            lock (_padlock)
            {
                VenueRemovedDel existing;
                if (_venueListeners.TryGetValue(p, out existing))
                {
                    existing -= del;
                    if (existing == null)
                        _venueListeners.Remove(p);
                    else
                        _venueListeners[p] = existing;
                }
            }
        }

        public void ListenToChangesOnPrimaryVenue(string primaryVenue, PrimaryVenueChangeDelegate callback)
        {
            if (string.IsNullOrEmpty(primaryVenue) || callback == null) return;
            lock (_padlock)
            {
                PrimaryVenueChangeDelegate existing;
                _primaryVenueListeners.TryGetValue(primaryVenue, out existing);
                _primaryVenueListeners[primaryVenue] = existing + callback;
            }
        }

        public void StopListeningToChangesOnPrimaryVenue(string p, PrimaryVenueChangeDelegate SORVenueChange)
        {
            if (string.IsNullOrEmpty(p) || SORVenueChange == null) return;
            lock (_padlock)
            {
                PrimaryVenueChangeDelegate existing;
                if (_primaryVenueListeners.TryGetValue(p, out existing))
                {
                    existing -= SORVenueChange;
                    if (existing == null)
                        _primaryVenueListeners.Remove(p);
                    else
                        _primaryVenueListeners[p] = existing;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Must be called under the lock; returns a copy of the parent's remaining nodes.
        /// </summary>
        private List<string> DetachNode(string node, string parent)
        {
            _parents.Remove(node);
            List<string> nodes;
            if (!_children.TryGetValue(parent, out nodes)) return new List<string>();

            nodes.Remove(node);
            if (nodes.Count == 0)
                _children.Remove(parent);
            return new List<string>(nodes);
        }

        private void FirePrimaryVenueChange(string parent, List<string> nodes)
        {
            PrimaryVenueChangeDelegate listeners;
            lock (_padlock)
            {
                _primaryVenueListeners.TryGetValue(parent, out listeners);
            }
            Fire(() => listeners?.Invoke(nodes));
        }

        private static void Fire(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.LogError("SORLookup listener failed: " + ex.Message, ex);
            }
        }

        private InstrumentDefinitionClass GetInstrument(string symbol)
        {
            var service = _instrumentDefinitionService;
            if (service == null || string.IsNullOrEmpty(symbol)) return null;

            InstrumentDefinitionClass instrument;
            return service.GetInstrument(symbol, out instrument) ? instrument : null;
        }

        private static string SymbolOf(object o)
        {
            switch (o)
            {
                case null:
                    return null;
                case string symbol:
                    return symbol;
                case InstrumentDefinitionClass instrument:
                    return instrument.Symbol;
                case Instruments.SymbolSearchResultElementBase element:
                    return element.Symbol;
                default:
                    return o.ToString();
            }
        }

        #endregion
    }
}
