/*
 * Keeps a level-2 order book in base-class state alongside four pending-change maps, one per book
 * side, holding Create, Update and Delete entries. ProcessSnapshot picks a parser and rebuilds the
 * book, Update applies incremental messages, and Clear queues deletes for everything in the book;
 * each merges its changes into the pending maps. GetUpdate packages the fields and pending changes
 * into a PriceUpdateL2 and starts empty maps. Each entry point locks SyncRoot, and because that
 * lock is re-entrant, Clear can run inside Update and snapshot processing.
 */
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using System.Collections.Generic;

namespace CALRIRIX.Business.Pricing.Level2
{
    internal class PriceDataL2_Updater : PriceDataL2
    {
        private IDepthParser _parser;

        private Dictionary<string, PriceDepthItemUpdate> _updatesAsks;
        private Dictionary<string, PriceDepthItemUpdate> _updatesAsksAlt;
        private Dictionary<string, PriceDepthItemUpdate> _updatesBids;
        private Dictionary<string, PriceDepthItemUpdate> _updatesBidsAlt;

        public PriceDataL2_Updater()
        {
            CreateNewUpdates();
        }

        /// <summary>
        /// Every live item is queued as a Delete before base.Clear runs. If a Create for that order
        /// is still pending, the merge turns it into Destroy and removes it, so the pair drops out
        /// of the next update.
        /// </summary>
        public override void Clear()
        {
            lock (SyncRoot)
            {
                ApplyDepthChangesToUpdater(CreateDepthDeleteUpdate(Bids), _updatesBids);
                ApplyDepthChangesToUpdater(CreateDepthDeleteUpdate(Asks), _updatesAsks);
                ApplyDepthChangesToUpdater(CreateDepthDeleteUpdate(BidsAlt), _updatesBidsAlt);
                ApplyDepthChangesToUpdater(CreateDepthDeleteUpdate(AsksAlt), _updatesAsksAlt);
            }
            base.Clear();
        }

        /// <summary>
        /// The returned update holds copies of the pending values, and fresh maps are created
        /// afterwards, so later changes do not reach an update already handed out.
        /// </summary>
        internal PriceUpdateL2 GetUpdate(string strSymbol, ISubscriptionDetails details)
        {
            lock (SyncRoot)
            {
                PriceUpdateL2 Result = NewUpdate(strSymbol, details);
                CreateNewUpdates();

                return Result;
            }
        }

        /// <summary>
        /// The parser is chosen from the snapshot message and kept for later Update calls. Before
        /// any snapshot, Update has no parser and returns false.
        /// </summary>
        internal void ProcessSnapshot(FidMessage msg)
        {
            lock (SyncRoot)
            {
                _parser = DepthParserFactory.GetNewParser(msg);
                ProcessSnapshotMessage(msg);
            }
        }

        /// <summary>
        /// Apply update changes to the model.  Returns true if any change
        /// </summary>
        /// <param name="msg">Input message</param>
        /// <returns></returns>
        public bool Update(FidMessage msg)
        {
            lock (SyncRoot)
            {
                // fref "Y" restarts the book: every current item is queued as a Delete before the
                // message's changes are applied, even if no parser exists yet.
                if (msg.Get(FidMessage.StringToField("fref")) == "Y")
                {
                    Clear();
                }

                bool Result = false;
                if (_parser == null)
                {
                    GeneralFunctionLibrary.Logger.Logger.LogError("depth parser not found : " + msg);
                    return false;
                }
                // Result is or-ed over the fields and all four sides, so true means at least one
                // of them changed. Only the main ask and bid sides update the volume totals.
                Result |= _parser.UpdateLevel1Plus(msg, Fields);

                IDictionary<string, PriceDepthItemUpdate> LocalUpdates;
                LocalUpdates = _parser.UpdateAsks(msg, Asks, ref askVolTotal);
                Result |= ApplyDepthChangesToUpdater(LocalUpdates, _updatesAsks);

                LocalUpdates = _parser.UpdateBids(msg, Bids, ref bidVolTotal);
                Result |= ApplyDepthChangesToUpdater(LocalUpdates, _updatesBids);

                LocalUpdates = _parser.UpdateAsksAlt(msg, AsksAlt);
                Result |= ApplyDepthChangesToUpdater(LocalUpdates, _updatesAsksAlt);

                LocalUpdates = _parser.UpdateBidsAlt(msg, BidsAlt);
                Result |= ApplyDepthChangesToUpdater(LocalUpdates, _updatesBidsAlt);

                return Result;
            }
        }

        /// <summary>
        /// Merges one batch from the parser into a pending map: a key already pending goes through
        /// MergeItems, a new key is added. A refused merge keeps the pending entry and drops the
        /// incoming change. It returns true if any entry was added or merged, and false for null
        /// input. Example: a pending Create for order A plus a Delete for A gives Destroy, A is
        /// removed, and the method returns true.
        /// </summary>
        private static bool ApplyDepthChangesToUpdater(IEnumerable<KeyValuePair<string, PriceDepthItemUpdate>> localUpdates, IDictionary<string, PriceDepthItemUpdate> updateStore)
        {
            bool Result = true;
            if (localUpdates == null) return false;

            bool oldResult = false;
            foreach (KeyValuePair<string, PriceDepthItemUpdate> localUpdate in localUpdates)
            {
                PriceDepthItemUpdate priceChange = null;
                if (updateStore.TryGetValue(localUpdate.Key, out priceChange))
                {
                    if (priceChange.MergeItems(localUpdate.Value))
                    {
                        if (priceChange.Action == PriceDepthItemUpdateAction.Destroy)
                        {
                            updateStore.Remove(localUpdate.Key);
                        }
                        oldResult = Result;
                    }
                }
                else
                {
                    updateStore.Add(localUpdate.Key, localUpdate.Value);
                    oldResult = Result;
                }
            }

            return oldResult;
        }

        private static void BuildSnapshotUpdate(IEnumerable<KeyValuePair<string, PriceDepthItem>> depth, IDictionary<string, PriceDepthItemUpdate> updates)
        {
            foreach (KeyValuePair<string, PriceDepthItem> item in depth)
            {
                // The item is cloned, so later edits to the live book do not alter the queued
                // Create. A pending entry for the same order id is merged with it, so a queued
                // Delete becomes an Update.
                PriceDepthItemUpdate create = new PriceDepthItemUpdate(item.Value.Clone() as PriceDepthItem, PriceDepthItemUpdateAction.Create);
                // With no pending entry, or a refused merge, the Create overwrites whatever is
                // stored under that key.
                PriceDepthItemUpdate pending;
                if (!updates.TryGetValue(item.Key, out pending) || !pending.MergeItems(create))
                {
                    updates[item.Key] = create;
                }
            }
        }

        /// <summary>
        /// Deletes are keyed by OrderId and refer to the live items themselves, not clones.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, PriceDepthItemUpdate>> CreateDepthDeleteUpdate(IDictionary<string, PriceDepthItem> depth)
        {
            IDictionary<string, PriceDepthItemUpdate> Result = new Dictionary<string, PriceDepthItemUpdate>();
            foreach (PriceDepthItem item in depth.Values)
            {
                Result.Add(item.OrderId, new PriceDepthItemUpdate(item, PriceDepthItemUpdateAction.Delete));
            }

            return Result;
        }

        private void CreateNewUpdates()
        {
            _updatesAsks = new Dictionary<string, PriceDepthItemUpdate>();
            _updatesAsksAlt = new Dictionary<string, PriceDepthItemUpdate>();
            _updatesBids = new Dictionary<string, PriceDepthItemUpdate>();
            _updatesBidsAlt = new Dictionary<string, PriceDepthItemUpdate>();
        }

        private PriceUpdateL2 NewUpdate(string strSymbol, ISubscriptionDetails details)
        {
            return new PriceUpdateL2(strSymbol, Fields.Clone() as FieldsL2,
                                     new List<PriceDepthItemUpdate>(_updatesBids.Values),
                                     new List<PriceDepthItemUpdate>(_updatesAsks.Values),
                                     new List<PriceDepthItemUpdate>(_updatesBidsAlt.Values),
                                     new List<PriceDepthItemUpdate>(_updatesAsksAlt.Values),
                                     details, askVolTotal, bidVolTotal);
        }

        /// <summary>
        /// Process a snapshot record
        /// </summary>
        /// <param name="msg">msg</param>
        private void ProcessSnapshotMessage(FidMessage msg)
        {
            lock (SyncRoot)
            {
                // Clear queues Deletes for the old book. After BuildSnapshotUpdate merges the new
                // Creates, an order in both books becomes Update, an order only in the old book
                // stays Delete, and a new order is a Create.
                Clear();

                if (_parser != null)
                {
                    _parser.ProcessSnapshot(msg, Fields, Asks, Bids, AsksAlt, BidsAlt, ref askVolTotal, ref bidVolTotal);
                    BuildSnapshotUpdate(Asks, _updatesAsks);
                    BuildSnapshotUpdate(Bids, _updatesBids);
                    BuildSnapshotUpdate(AsksAlt, _updatesAsksAlt);
                    BuildSnapshotUpdate(BidsAlt, _updatesBidsAlt);
                }
                else
                {
                    GeneralFunctionLibrary.Logger.Logger.LogError("Error creating parser for message : " + msg);
                }
            }
        }
    }

    /// <summary>
    /// Price change event class
    /// </summary>
    public sealed class PriceDepthItemUpdate : System.IComparable<PriceDepthItemUpdate>
    {
        private PriceDepthItem _item;
        private PriceDepthItemUpdateAction _action;

        public PriceDepthItemUpdate(PriceDepthItem item, PriceDepthItemUpdateAction action)
        {
            _item = item;
            _action = action;
        }

        public PriceDepthItem Item
        {
            get
            {
                return _item;
            }
        }

        public PriceDepthItemUpdateAction Action
        {
            get
            {
                return _action;
            }
        }

        /// <summary>
        /// Folds a later change into this pending change for the same order and returns true if it
        /// did. It refuses when either item is null, this change is Destroy, or the order ids
        /// differ. Create then Delete becomes Destroy; Create then anything else stays Create with
        /// the newer item. Delete then Create becomes Update with the new item, and Delete then
        /// anything else is kept unchanged. Any other action takes over the later change's item and
        /// action.
        /// </summary>
        public bool MergeItems(PriceDepthItemUpdate other)
        {
            if (other.Item == null) return false;
            if (Item == null) return false;
            if (Action == PriceDepthItemUpdateAction.Destroy) return false;

            if (Item.OrderId == other.Item.OrderId)
            {
                switch (Action)
                {
                    case PriceDepthItemUpdateAction.Create:
                        if (other.Action == PriceDepthItemUpdateAction.Delete)
                        {
                            _action = PriceDepthItemUpdateAction.Destroy;
                        }
                        _item = other.Item;
                        return true;
                    case PriceDepthItemUpdateAction.Delete:
                        if (other.Action == PriceDepthItemUpdateAction.Create)
                        {
                            _item = other.Item;
                            _action = PriceDepthItemUpdateAction.Update;
                        }
                        return true;
                    default:
                        _item = other.Item;
                        _action = other.Action;
                        return true;
                }
            }
            return false;
        }

        internal bool RemoveUpdate
        {
            get
            {
                return _action == PriceDepthItemUpdateAction.Destroy;
            }
        }

        /// <summary>
        /// Compare method for the item
        /// </summary>
        /// <param name="other">other item</param>
        /// <returns>comparison result</returns>
        public int CompareTo(PriceDepthItemUpdate other)
        {
            // Updates without an item sort before all others.
            if (Item == null && other.Item == null) return 0;
            if (Item == null) return -1;
            if (other.Item == null) return 1;

            // This item's side picks the direction, and any side other than Ask sorts as bids.
            // Example: asks at 10.1 and 10.2 put 10.1 first, and bids at the same prices put 10.2
            // first; equal prices fall back to order id.
            int Result = 0;
            // asks ascending by price, bids descending by price.
            if (Item.Side == GeneralFunctionLibrary.EnumTypes.TradeDirection.Ask)
                Result = Item.Price.CompareTo(other.Item.Price);
            else
                Result = other.Item.Price.CompareTo(Item.Price);

            // then order by order id
            if (Result == 0)
                Result = Item.OrderId.CompareTo(other.Item.OrderId);

            return Result;
        }
    }
}
