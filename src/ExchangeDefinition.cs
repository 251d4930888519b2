/*
 * Holds one exchange's definition and builds it up from FIX messages. Process reads each entry,
 * and a message-text entry carries XML. That XML's attributes fill a string property bag, its
 * Alias children add aliases, and its Segment children create or delete ExchangeSegment objects.
 * Typed properties such as Tradable, FractionalSize and PermissionLevel are parsed from that bag
 * on every read. Each change is recorded as a tag in a pending ExchangeDefinitionUpdate, which
 * Process clones and clears before returning it. New segments are also registered in the
 * process-wide SegmentLookup and SegmentToExchangeLookup singletons, and order-type and
 * time-in-force data live in a nested orders table.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Business.OrderManager;

using CALRIRIX.Business.OrderManager.Internal;
using System.Linq;

// ReSharper disable ConvertToNullCoalescingCompoundAssignment

namespace CALRIRIX.Business
{
    public class ExchangeDefinition : IFixObject, IL2Object, IExchangeDefinition
    {
        #region Public Properties

        public string ExchangeID  {  get { return _strExchangeId; } }
        public string DisplayName {  get { return GetProperty("DisplayName"); } }
        public string ShortName   {  get { return GetProperty("ShortName");   } }

        public bool Tradable
        {
            get
            {
                // Only the exact value "Y" counts as tradable: a missing property gives null and
                // so false, and "y" or "Yes" are also false.
                var str = GetProperty("Tradable");
                return (str != null) && (str == "Y");
            }
        }

        public virtual double FractionalSize
        {
            get
            {
                // A missing, empty or unparsable value falls back to 1. double.TryParse here uses
                // the current culture, so text such as "0.5" can fail to parse under a culture
                // with a comma decimal separator and then yield 1.
                var fractionalSize = GetProperty("FractionalSize");
                if (!string.IsNullOrEmpty(fractionalSize))
                {
                    double result;
                    if (double.TryParse(fractionalSize, out result))
                    {
                        return result;
                    }
                }
                return 1;
            }
        }

        public bool VisibleInstruments
        {
            get { return (GetProperty("IsVisible") == "Y"); }
        }

        public bool ShortSellEnabled
        {
            get { return (GetProperty("ShortSell") == "Y"); }
        }

        public bool PublicHierarchy
        {
            // Unlike the "Y" flags above, this one matches only the lowercase text "true".
            get { return (GetProperty("PublicHierarchy") == "true"); }
        }

        public int PermissionLevel
        {
            get
            {
                string valStr = GetProperty("PermissionLevel");
                // A missing or non-numeric value leaves val at 0, so the level reads as 0.
                int.TryParse(valStr, out int val);
                return val;
            }
        }

        public bool CanViewInstruments
        {
            get
            {
                // A tradable exchange is viewable at any level; otherwise the level must be at
                // least 1, so "0" or a missing value gives false and "2" gives true.
                // ExchangeSegment.Initialise checks this before it requests any tick matrix.
                if (Tradable) return true;

                string valStr = GetProperty("PermissionLevel");
                int.TryParse(valStr, out int val);

                return (0 < val);
            }
        }

        /// <summary>
        /// Both level flags re-parse the property on every read and treat a missing value as 0, so
        /// both are false in that case.
        /// </summary>
        public bool PermissionLevel1
        {
            get
            {
                string valStr = GetProperty("PermissionLevel");
                int.TryParse(valStr, out int val);
                return (val >= 1);
            }
        }

        public bool PermissionLevel2
        {
            get
            {
                string valStr = GetProperty("PermissionLevel");
                int.TryParse(valStr, out int val);
                return (val >= 2);
            }
        }

        public bool Deleted
        {
            get { return _bDeleted; }
            private set { _bDeleted = value; }
        }

        #region Orders

        public bool SupportsAlgorithmicTrading => _orders.GetSupportsAlgorithmicTrading();

        public string DefaultOrderTypeID
        {
            get
            {
                // Reads like this one lock the table object itself, which is the same lock
                // OnOrderUpdate, ProcessOrderSnapshot and ClearOrders take while changing it.
                lock (_orders)
                {
                    return _orders.DefaultOrderType;
                }
            }
        }

        public string DefaultTimeInForceID(string orderTypeId)
        {
            lock (_orders)
            {
                return _orders.DefaultTimeInForce(orderTypeId);
            }
        }

        #endregion

        #endregion

        #region Public Methods

        public static readonly string HybridExchangeSuffix = ".ALL"; /* :SPEC-0x7da31ebb:Hybrid_Hierarchy. Used to identify spanning exchange (*.ALL) */

        public delegate void UpdateDelegate(IUpdate update);
        
        /// <summary>
        /// Returns null, not an empty string, for a key that has never been set; values arrive only
        /// through SetProperty from XML attributes.
        /// </summary>
        public string GetProperty(string strKey)
        {
            lock (_values)
                if (_values.ContainsKey(strKey))
                    return _values[strKey];
            return null;
        }

        public bool HasAlias(string strKey)
        {
            lock (_alias)
            {
                // For the exchange "L.ALL", a query for "INTERNATIONAL" adds that alias on the
                // spot, so the check below returns true. AddAlias takes the _alias lock again,
                // which a C# lock allows for the thread already holding it.
                if (( _strExchangeId == "L.ALL" ) )
                {
                    if (strKey == "INTERNATIONAL")
                    {
                        AddAlias("INTERNATIONAL");
                    }							
                }

                return (_alias.ContainsKey(strKey));
            }
        }

        public string[] GetAliases()
        {
            // Returns a snapshot array of alias names; later AddAlias calls do not change an array
            // already handed out.
            var result = new List<string>(_alias.Keys).ToArray();
            return result;
        }

        /* :SPEC-0xcdff5f94:List_Order_Types; :SPEC-0x4a3b7272:List_Time_In_Force */

        public DisplayList GetOrderTypes()
        {
            lock (_orders)
            {
                DisplayList list = new ListOrderTypes(_orders);
                // The list is filled at once. An empty result is logged as an error but still
                // returned, so callers must handle a zero count.
                list.UpdateData();

                if (list.Count == 0)
                {
                    Logger.LogError("No orders found for exchange " + ExchangeID);
                }

                return list;
            }
        }

        public string GetOrderTypeDisplayName(string id)
        {
	        var description = "";
            // An unknown order type id gives an empty string rather than null.
            if (_orders.GetOrderType(id) != null)
            {
                description = _orders.GetOrderType(id).DisplayName;
            }

            return description;
        }

        public string GetTimeInForceDisplayName(string otid, string tifid)
        {
	        var timeInForceDescription = string.Empty;
            // An empty string comes back when either the order type or its time-in-force id is
            // unknown.
            NestedOrder_Descriptor ot = _orders.GetOrderType(otid);
            if (ot != null)
            {
                if (ot.GetTimeInForce(tifid) != null)
                {
                    timeInForceDescription = ot.GetTimeInForce(tifid).DisplayName;
                }
            }
            return timeInForceDescription;
        }

        public DisplayList TimeInForceExpireSameDay(string strOrderTypeId)
        {
            lock (_orders)
            {
                DisplayList list = new ListTimeInForceExpiresSameDay(_orders, strOrderTypeId);
                return UpddateDisplayList(list);
            }
        }

        public DisplayList TimeInForce(string strOrderTypeId)
        {
            lock (_orders)
            {
                DisplayList list = new ListTimeInForce(_orders, strOrderTypeId);
                return UpddateDisplayList(list);
            }
        }

        /// <summary>
        /// Both time-in-force lists use this step: it fills the list, logs when it is empty, and
        /// returns it unchanged either way.
        /// </summary>
        private DisplayList UpddateDisplayList(DisplayList list)
        {
            list.UpdateData();

            if (list.Count == 0)
            {
                Logger.LogError("No time in force found for exchange " + ExchangeID);
            }

            return list;
        }

        /// <summary>
        /// Returns true when a segment was created or removed. It returns false when deleting an
        /// unknown id, or when the id already exists and is not being deleted, except that unitTest
        /// returns true in that last case too. Registration in both global lookups happens inside
        /// the _segments lock so the three maps agree, while Initialise runs after the lock is
        /// released.
        /// </summary>
        internal bool UpdateSegment(string strSegmentId, bool bDeleted, bool unitTest)
        {
            ExchangeSegment segment = null;
            lock(_segments)
            {
                if (!_segments.ContainsKey(strSegmentId))
                {
                    // A delete for a segment that was never added is ignored.
                    if (bDeleted) return false;

                    segment = new ExchangeSegment(strSegmentId, this);
                    _segments.Add(strSegmentId, segment);

                    SegmentLookup.Instance.AddSafe(strSegmentId, segment);
                    SegmentToExchangeLookup.Instance.AddSafe(strSegmentId, this);
                }
                else if (bDeleted)
                {
                    _segments.Remove(strSegmentId);
                    SegmentLookup.Instance.RemoveSafe(strSegmentId);
                    SegmentToExchangeLookup.Instance.RemoveSafe(strSegmentId);
                    return true;
                }
            }

            // With unitTest the new segment is stored and registered, but Initialise is not
            // called, so no tick-matrix request is made.
            if (unitTest) return true;

            if (null != segment)
            {
                segment.Initialise();
                return true;
            }

            return false;
        }

        internal bool HasSegment(string strSegmentId)
        {
            lock (_segments)
            {
                return _segments.ContainsKey(strSegmentId);
            }
        }

        internal ExchangeSegment GetSegment(string strSegmentId)
        {
            lock (_segments)
            {
                if (_segments.TryGetValue(strSegmentId, out var result))
                {
                    return result;
                }
            }

            return null;
        }

        internal List<string> GetSegmentIDs()
        {
            var list = new List<string>();
            lock (_segments)
            {
                foreach (var seg in _segments.Values)
                {
                    list.Add(seg.SegmentId);
                }
            }

            return list;
        }


        /// <summary>
        /// Feeds exchange XML straight in, bypassing Process; any tags it records stay in _update
        /// until the next Process call returns them.
        /// </summary>
        public void TESTING_processXML(string xml)
        {
            ProcessXML(xml, true);
        }
            
        public void TESTING_SetOrderFromExchangeOrder_DescriptorThing(ExchangeOrder_Descriptor desc)
        {
            _orders.UpdateOrders(desc);
        }
                
        #endregion
        
        #region Fix Methods
        
        public string GetPrimaryKey()
        {
            return ExchangeID;
        }
        
        /// <summary>
        /// Applies each entry of a FIX message and returns the changes as a fresh update, or null
        /// when nothing was recorded. A deletion marks the update final, so
        /// ExchangeDefinitionUpdate.Merge refuses later merges into it.
        /// </summary>
        public IUpdate Process(FixMessage message)
        {
            foreach (var entry in message.Entries)
            {
                switch (entry.Key)
                {
                    case FixTag.SHORTNAME: /* 20037 */
                        // Only the value "Y" marks the exchange deleted, and only then is every
                        // segment dropped from the global lookups.
                        Deleted = (entry.Value.Value == "Y");
                        if (!Deleted) break;

                        /*cleanup exchange segment's timer and lookup */
                        string[] segNames;
                        // Segment names are copied under the lock, then removed from the global
                        // lookups outside it. The exchange's own _segments map keeps its entries,
                        // so HasSegment and GetSegment still find them.
                        lock (_segments)
                        {
                            segNames = new string[_segments.Keys.Count];
                            _segments.Keys.CopyTo(segNames, 0);
                        }

                        foreach (string s in segNames)
                        {
                            SegmentLookup.Instance.RemoveSafe(s);
                            SegmentToExchangeLookup.Instance.RemoveSafe(s);
                        }

                        // MakeFinalObject sets the final flag, which is carried into the clone
                        // returned below.
                        _update.Add(ExchangeUpdate.Deleted);
                        _update.MakeFinalObject();

                        break;
                    case FixTag.USERMSG: /* 58 */
                        // An empty message text is skipped rather than parsed as XML.
                        if (entry.Value.Value.Length > 0)
                        {
                            ProcessXML(entry.Value.Value, false);
                        }
                        break;
                }
            }

            if (_update.Count > 0)
            {
                // The caller gets a clone and _update is cleared for the next message, so the same
                // tags are not reported twice. Clear also resets the final flag on _update.
                var merge = (IUpdate)_update.Clone();
                _update.Clear();
                return merge;
            }

            return null;
        }


        private void ProcessXML(string strXml, bool unitTest)
        {
            var xml = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external DTDs or entities while
            // parsing.
            xml.XmlResolver = null;
            try
            {
                // Any failure from here on, from bad XML to an exception while handling segments,
                // is caught below, and only its message is written to the console. Properties,
                // aliases and segments applied before the failure are kept.
                xml.LoadXml(strXml);

                XmlNode rootNode = xml.DocumentElement; // Gets the root node

                if (rootNode != null)
                {
                    foreach (XmlNode root in rootNode.ChildNodes)
                    {
                        // Attributes of a top-level ExchangeID element become properties; its
                        // children are then handled by the loop below like those of any other
                        // top-level element.
                        if (root.Name == "ExchangeID")
                        {
                            if (root.Attributes != null)
                            {
                                foreach (XmlAttribute attribute in root.Attributes)
                                {
                                    if (SetProperty(attribute.Name, attribute.Value))
                                    {
                                        SetUpdate(attribute.Name);
                                    }
                                }
                            }
                        }

                        foreach (XmlNode child in root.ChildNodes)
                        {
                            // Under each top-level element, ordinary children contribute their
                            // attributes as properties, and Alias children list elements whose
                            // attribute values become aliases. Segment children create or delete a
                            // segment. Elements are processed in document order, which matters
                            // because a new segment reads the OTC alias when it is built.
                            if (child.Name != "Alias" && child.Name != "Segment")
                            {
                                if (child.Attributes != null)
                                {
                                    foreach (XmlAttribute attribute in child.Attributes)
                                    {
                                        if (SetProperty(attribute.Name, attribute.Value))
                                        {
                                            SetUpdate(attribute.Name);
                                        }
                                    }
                                }
                            }
                            else if (child.Name == "Alias")
                            {
                                foreach (XmlNode alias in child)
                                {
                                    if (alias.Attributes != null)
                                    {
                                        foreach (XmlAttribute attribute in alias.Attributes)
                                        {
                                            if (AddAlias(attribute.Value))
                                            {
                                                // The tag recorded is named after the Alias element,
                                                // not after the alias value.
                                                SetUpdate(child.Name);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (child.Name == "Segment")
                            {
                                bool deleted = false;
                                string segment = string.Empty;

                                if (child.Attributes != null)
                                {
                                    foreach (XmlAttribute attribute in child.Attributes)
                                    {
                                        // Deleted is compared through ToUpper, so "y" also
                                        // deletes. A Segment with no Name attribute is passed on
                                        // with an empty id.
                                        if (("Deleted" == attribute.Name) && ("Y" == (attribute.Value).ToUpper()))
                                        {
                                            deleted = true;
                                        }
                                        else if ("Name" == attribute.Name)
                                        {
                                            segment = attribute.Value;
                                        }
                                    }
                                }

                                if (UpdateSegment(segment, deleted, unitTest))
                                {
                                    SetUpdate(child.Name);
                                }
                            }                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }


        private void SetUpdate(string strName)
        {
            // Finds the ExchangeUpdate member whose name equals strName by trying enum values 0 to
            // 99. A name with no matching member in that range records nothing.
            for (int i = 0; i < 100; i++)
            {
                var tag = (ExchangeUpdate)i;
                if (strName == tag.ToString())
                {
                    _update.Add(tag);
                    return;
                }
            }
        }

        /// <summary>
        /// Reports a change only when the key is new or its value differs. For example, setting
        /// Tradable to "Y" twice records an update only the first time.
        /// </summary>
        private bool SetProperty(string strKey, string strValue)
        {
            bool bChanged = false;
            lock (_values)
            {
                if (!_values.ContainsKey(strKey))
                {
                    bChanged = true;
                }
                else if (_values[strKey] != strValue)
                {
                    bChanged = true;
                }

                if (bChanged)
                {
                    _values[strKey] = strValue;
                }
            }
            return bChanged;
        }

        /// <summary>
        /// Each alias is stored as both key and value. A duplicate returns false, so no update is
        /// recorded for it.
        /// </summary>
        private bool AddAlias(string strAlias)
        {
            lock (_alias)
            {
                if (!_alias.ContainsKey(strAlias))
                {
                    _alias[strAlias] = strAlias;
                    return true;
                }
            }
            return false;
        }

        internal void UpdateVersionNumber(string strValue)
        {
            // Keeps the highest version seen: non-numeric text is ignored, and a lower number such
            // as 5 after 7 leaves 7 in place.
            if (long.TryParse(strValue, out var l))
            {
                if (l > _nVersionNumber)
                {
                    _nVersionNumber = l;
                }
            }
        }

        /// <summary>
        /// Unlike the string overload, this sets the version even when it is lower than the current
        /// one.
        /// </summary>
        internal void UpdateVersionNumber(long nVersion)
        {
            _nVersionNumber = nVersion;
        }

        internal long VersionNumber => _nVersionNumber;

        #endregion

        #region Private Methods
        
        public IEnumerable<DisplayItem<string, string>> GetAlgorithmicOrderTypes()
        {
            lock (_orders)
            {
                return _orders.AlgorithmicOrderTypes;
            }
        }

        public List<string> GetAlgorithmicGroupNames()
        {
            lock (_orders)
            {
                return _orders.GetAlgorithmicGroupNames();
            }
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// The pending update is bound to this exchange; ExchangeDefinitionUpdate.Merge uses that
        /// to refuse updates from other exchanges.
        /// </summary>
        public ExchangeDefinition(string strExchangeId)
        {
            _strExchangeId = strExchangeId;
            _update = new ExchangeDefinitionUpdate(this);            
        }

        internal void OnOrderUpdate(ExchangeOrder_Descriptor desc)
        {
            // A null descriptor is ignored.
            if (desc == null) return;
            
            lock (_orders)
            {
                _orders.UpdateOrders(desc);
            }
        }

        internal void ProcessOrderSnapshot(IEnumerable<ExchangeOrder_Descriptor> orders)
        {
            if (orders == null) return;
            
            // The whole snapshot is applied under one lock, so other readers that lock the table
            // see it either before or after all descriptors are applied.
            lock (_orders)
            {
                foreach (var order in orders)
                {
                    _orders.UpdateOrders(order);
                }
            }
        }

        internal void ClearOrders()
        {
            lock (_orders)
            {
                _orders.Clear();
            }
        }

        #endregion

        #region Member Variables

        private readonly string _strExchangeId;
        /// <summary>
        /// Alias set, with each alias text as both key and value, guarded by locking the dictionary
        /// itself.
        /// </summary>
        private readonly Dictionary<string, string> _alias = new Dictionary<string, string>();
        /// <summary>
        /// Segments owned by this exchange, keyed by segment id; UpdateSegment mirrors them in
        /// SegmentLookup and SegmentToExchangeLookup.
        /// </summary>
        private readonly Dictionary<string, ExchangeSegment> _segments = new Dictionary<string, ExchangeSegment>();
        /// <summary>
        /// Property bag filled from XML attributes; every typed property above reads from it.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly CALRIRIX.Business.OrderManager.Internal.NestedOrders_Table _orders = new CALRIRIX.Business.OrderManager.Internal.NestedOrders_Table();

        /// <summary>
        /// Change tags collected since the last Process call returned; Process hands out a clone
        /// and clears this one.
        /// </summary>
        private readonly ExchangeDefinitionUpdate _update;
        private bool _bDeleted = false;
        private long _nVersionNumber = 0;

        #endregion
    }
}
