/*
 * Batches tiered margin and account location requests and fans the replies out to many
 * subscribers. Callers queue account/epic pairs with AddDetailsForRequest. PerformRequest then
 * sends one margin request per account listing its epics, plus a location request for those
 * accounts, while GetTieredMargins only subscribes and replays the last reply held for that
 * account and epic. Replies arrive through two InterestHandler events: margin XML is split per
 * epic, stored as the latest fragment and passed to every callback subscribed to that account and
 * epic, while location maps are cached and passed to callbacks waiting on the account. Margin
 * subscriptions last until CleanUp removes them, whereas location callbacks are used once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;
using Thread = System.Threading.Thread;

namespace CALRIRIX.Business.BetInputAccountService
{
  /// <summary>
  /// Used to request tiered margins data.
  /// </summary>
  public class AccountTieredMarginsRequesterBulk : IAccountMarginDataProvider, IDisposable
  {
    /// <summary>
    /// Supplies the sender names and server names used when requests are sent.
    /// </summary>
    private readonly IUserManager _userManager;

    #region Private Members

    /// <summary>
    /// Guards _deetsToRequest, _marginMessages and _subscribers; callbacks are gathered under it
    /// but invoked after it is released.
    /// </summary>
    private readonly object _dataLock = new object();
    /// <summary>
    /// Maps each account to a sorted, duplicate-free list of epics waiting for the next
    /// PerformRequest.
    /// </summary>
    private readonly Dictionary<string, List<string>> _deetsToRequest = new Dictionary<string, List<string>>();
    /// <summary>
    /// Maps account to epic to the OuterXml of the latest margin element for that epic, which is
    /// replayed to new subscribers.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _marginMessages = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Margin replies arrive through this handler's UpdateEvent, which the constructor subscribes
    /// to and Dispose removes.
    /// </summary>
    private InterestHandler _instrumentDataHandler = new InterestHandler(InterestGroup.InstrumentData, true);
    private InterestHandler _accountLocationDataHandler = new InterestHandler(InterestGroup.AccountLocation, true);
    // need to be able to update a dictionary listing subscribers for each account/ epic tiered margins result on update
    //  account/ epic/ notify callback
    private Dictionary<string, Dictionary<string, Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>>> _subscribers = new Dictionary<string, Dictionary<string, Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>>>();

    private readonly Dictionary<string, MelteRixMap> _accountLocationCache = new Dictionary<string, MelteRixMap>();
    /// <summary>
    /// Maps each account to a multicast of waiting location callbacks; further registrations are
    /// combined, not replaced.
    /// </summary>
    private readonly Dictionary<string, AccountTieredMarginsRequester.OnAccountLocationUpdateDel> _accountLocationUpdateDels = new Dictionary<string, AccountTieredMarginsRequester.OnAccountLocationUpdateDel>();
    /// <summary>
    /// Accounts whose location request has been sent but not answered; the list also serves as its
    /// own lock.
    /// </summary>
    private List<string> _pendingAccountRequests = new List<string>();

    #endregion Private Members
    #region Constructor
    public AccountTieredMarginsRequesterBulk()
        : this(UserManager.Instance)
    {
    }

    /// <summary>
    /// Both update events are wired here, so replies can arrive as soon as construction finishes.
    /// </summary>
    public AccountTieredMarginsRequesterBulk(IUserManager userManager)
    {
      _userManager = userManager;
      _instrumentDataHandler.UpdateEvent += InstrumentDataHandlerOnUpdateEvent;
      _accountLocationDataHandler.UpdateEvent += AccountLocationDataHandlerOnUpdateEvent;
    }

    #endregion Constructor

    #region Public Methods
    /// <summary>
    /// Nothing is sent from here: the call records the subscription and, if a fragment is already
    /// held for this account and epic, replays it. Fresh data comes only from a later
    /// PerformRequest or push. Example: a second subscriber to A/X after a reply for X has arrived
    /// receives that stored fragment at once, and then every later update for A/X.
    /// </summary>
    public void GetTieredMargins(string account, string epic, string lotSize, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel callBack)
    {
      if (string.IsNullOrEmpty(account)) return;
      if (string.IsNullOrEmpty(epic)) return;
      // An empty account, epic or lot size, or a null callback, returns with nothing registered.
      if (String.IsNullOrEmpty(lotSize)) return;
      AccountTieredMarginsRequester.OnTieredMarginsUpdateDel localCallback = callBack;
      if (localCallback == null) return;
      // The stored fragment is read under the lock and used after release, so parsing runs without
      // blocking other callers.
      string message = null;
      lock (_dataLock)
      {
        AddAccountEpicLotSizeAndCallbackToSubsStructure(account, epic, lotSize, callBack);
        Dictionary<string, string> accMessages;
        if (_marginMessages.TryGetValue(account, out accMessages))
        {
          accMessages.TryGetValue(epic, out message);
        }
      }
      // Send an old response now
      if (!string.IsNullOrEmpty(message))
      {
        // The replay runs on a pool thread, so the callback never runs on the caller's thread and
        // may arrive after this method returns.
        ThreadPool.UnsafeQueueUserWorkItem((a) =>
        {
          // need the en-GB culture to parse numbers in the margin message which may contain '.' as a decimal point
          if (Thread.CurrentThread.CurrentCulture.Name != "en-GB")
          {
            var ci = new System.Globalization.CultureInfo("en-GB");
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = ci;
          }
          // Only this caller's callback gets the replay; other subscribers of the same epic are
          // not called again.
          localCallback(new AccountTieredMarginsV2(account, message));
        }, null);

      }
    }

    public void GetAccountLocation(string account, AccountTieredMarginsRequester.OnAccountLocationUpdateDel callBack)
    {
      if (string.IsNullOrEmpty(account)) return;
      lock (_accountLocationUpdateDels)
      {
        // With += every caller waiting on the account is called when the location arrives.
        if (!_accountLocationUpdateDels.ContainsKey(account)) _accountLocationUpdateDels.Add(account, callBack);
        else _accountLocationUpdateDels[account] += callBack;
      }
      if (TryGetAccountLocationFromCache(account, out var rt))
      {
        NotifyInterestedPartiesForLocation(account, rt);
      }
      else
      {
        var accs = new List<string>
        {
          account,
        };
        // PerformLocationRequest skips the account if it is already cached or pending, so repeated
        // calls for one account before the reply do not send another request.
        ThreadPool.UnsafeQueueUserWorkItem((p) => PerformLocationRequest(accs), null);
      }
    }

    /// <summary>
    /// The caller must hold _dataLock. Missing account or epic levels are created; registering the
    /// same callback twice combines it twice, so it is then invoked twice per update.
    /// </summary>
    private void AddAccountEpicLotSizeAndCallbackToSubsStructure(string account, string epic, string lotSize, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel callBack)
    {
      Dictionary<string, Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>> accSubs;
      if (_subscribers.TryGetValue(account, out accSubs))
      {
        Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel> epicSubs;
        if (accSubs.TryGetValue(epic, out epicSubs))
        {
          AccountTieredMarginsRequester.OnTieredMarginsUpdateDel exCallbacks;
          if (epicSubs.TryGetValue(lotSize, out exCallbacks))
          {
            // Delegates are immutable, so the combined value must be stored back into the
            // dictionary.
            exCallbacks += callBack;
            epicSubs[lotSize] = exCallbacks;
          }
          else
          {
            epicSubs.Add(lotSize, callBack);
          }
        }
        else
        {
          epicSubs = new Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>();
          epicSubs.Add(lotSize, callBack);
          accSubs.Add(epic, epicSubs);
        }
      }
      else
      {
        accSubs = new Dictionary<string, Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>>();
        var lotSizesToCallbacks = new Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>();
        lotSizesToCallbacks.Add(lotSize, callBack);
        accSubs.Add(epic, lotSizesToCallbacks);
        _subscribers.Add(account, accSubs);
      }
    }

    /// <summary>
    /// Removes one callback and then trims stored data. Example: if the only subscriber for A/X at
    /// lot size 1 leaves, A/X is pruned from _subscribers and the X fragment is removed. If A has
    /// no other epic, A's whole message entry goes as well.
    /// </summary>
    public void CleanUp(string account, string symbol, string lotSize, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel callBack)
    {
      lock (_dataLock)
      {
        RemoveEntryFromSubsStructure(account, symbol, lotSize, callBack);
        if (!AreThereSubscribersForThisAccountAndEpic(account, symbol))
        {
          Dictionary<string, string> accMessages;
          if (_marginMessages.TryGetValue(account, out accMessages))
          {
            if (accMessages.ContainsKey(symbol))
            {
              accMessages.Remove(symbol);
            }
          }
        }
        if (!AreThereSubscribersForThisAccount(account))
        {
          if (_marginMessages.ContainsKey(account)) _marginMessages.Remove(account);
        }
      }
    }

    /// <summary>
    /// An account entry exists only while it has at least one epic, because
    /// RemoveEntryFromSubsStructure prunes empty levels.
    /// </summary>
    private bool AreThereSubscribersForThisAccount(string account)
    {
      return _subscribers.ContainsKey(account);
    }

    private bool AreThereSubscribersForThisAccountAndEpic(string account, string symbol)
    {
      Dictionary<string, Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>> accSubs;
      if (_subscribers.TryGetValue(account, out accSubs))
      {
        if (accSubs.ContainsKey(symbol))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The caller must hold _dataLock. An unknown account, symbol or lot size returns without
    /// change.
    /// </summary>
    private void RemoveEntryFromSubsStructure(string account, string symbol, string lotSize, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel callBack)
    {
      Dictionary<string, Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>> accSubs;
      if (!_subscribers.TryGetValue(account, out accSubs)) return;
      Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel> epicSubs;
      if (!accSubs.TryGetValue(symbol, out epicSubs)) return;
      AccountTieredMarginsRequester.OnTieredMarginsUpdateDel exCallbacks;
      if (!epicSubs.TryGetValue(lotSize, out exCallbacks)) return;
      // Delegate subtraction removes the last occurrence of the callback; a callback not present
      // leaves the value unchanged.
      exCallbacks -= callBack;
      epicSubs[lotSize] = exCallbacks;
      // A null result means the lot size has no callbacks left, so empty levels are pruned upward:
      // lot size, then epic, then account.
      if (exCallbacks == null)
      {
        epicSubs.Remove(lotSize);
        if (epicSubs.Count != 0) return;
        accSubs.Remove(symbol);
        if (accSubs.Count == 0)
        {
          _subscribers.Remove(account);
        }
      }
    }

    #endregion Public Methods

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// disposeManaged is not consulted; both handlers are detached, disposed and set to null, so a
    /// second call does nothing.
    /// </summary>
    private void Dispose(bool disposeManaged)
    {
      if (_instrumentDataHandler != null)
      {
        _instrumentDataHandler.UpdateEvent -= InstrumentDataHandlerOnUpdateEvent;
        _instrumentDataHandler.Dispose();
        _instrumentDataHandler = null;
      }
      if (_accountLocationDataHandler != null)
      {
        _accountLocationDataHandler.UpdateEvent -= AccountLocationDataHandlerOnUpdateEvent;
        _accountLocationDataHandler.Dispose();
        _accountLocationDataHandler = null;
      }
    }

    ~AccountTieredMarginsRequesterBulk()
    {
      Dispose(false);
    }

    #endregion DisposableMembers
    private void InstrumentDataHandlerOnUpdateEvent(IL2Message args)
    {
      if (!(args is FixMessage message)) return;
      if (!message.TryGet(FixTag.MsgType, out var messageType)) return;
      if (messageType != AccountTieredMarginsRequester.TieredMarginMessageType) return;
      if (!message.TryGet(FixTag.XMLData, out var xmlData)) return;
      if (string.IsNullOrEmpty(xmlData)) return;
      if (!message.TryGet(FixTag.Account, out var account)) return;
      PerformanceTracker.Instance.AddUTMBulkResponse(account);

      ThreadPool.UnsafeQueueUserWorkItem((a) =>
      {
        // need the en-GB culture to parse numbers in the margin message
        if (Thread.CurrentThread.CurrentCulture.Name != "en-GB")
        {
          var ci = new System.Globalization.CultureInfo("en-GB");
          Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = ci;
        }
        ProcessNewMessage(account, xmlData);
      }, null);
    }

    /// <summary>
    /// For each mapping the cache is updated before the account leaves the pending list, so a
    /// concurrent PerformLocationRequest sees the account as either cached or pending and does not
    /// ask again.
    /// </summary>
    private void AccountLocationDataHandlerOnUpdateEvent(IL2Message l2Message)
    {
      if (!(l2Message is StringMessage a)) return;
      var locations = new AccountLocationsParser(a.ToString());
      foreach (var map in locations.AccountMappings)
      {
        UpdateAccountLocationCache(map.Account, map);
        lock (_pendingAccountRequests)
        {
          _pendingAccountRequests.Remove(map.Account);
        }
        NotifyInterestedPartiesForLocation(map.Account, map);
      }
    }

    /// <summary>
    /// The callbacks are copied and removed under the lock and invoked outside it, so each waiting
    /// caller is answered once and may register again from inside its callback.
    /// </summary>
    private void NotifyInterestedPartiesForLocation(string account, MelteRixMap map)
    {
      AccountTieredMarginsRequester.OnAccountLocationUpdateDel dels = null;
      lock (_accountLocationUpdateDels)
      {
        if (!_accountLocationUpdateDels.ContainsKey(account)) return;
        dels = (AccountTieredMarginsRequester.OnAccountLocationUpdateDel)_accountLocationUpdateDels[account].Clone();
        _accountLocationUpdateDels.Remove(account);
      }
      dels?.Invoke(map);
    }

    /// <summary>
    /// Splits a reply into per-epic fragments. Example: a tiered_margins root holding elements for
    /// epics X and Y stores both under the account, replacing older X and Y fragments. It also
    /// builds accData with just X and Y, so only their subscribers are notified. Roots named other
    /// than data or tiered_margins are skipped.
    /// </summary>
    private void ProcessNewMessage(string account, string xmlData)
    {
      var accData = new Dictionary<string, string>();
      MethodInvoker dels = null;
      lock(_dataLock)
      {
        Dictionary<string, string> marginMessages;
        if (!_marginMessages.TryGetValue(account, out marginMessages))
        {
          marginMessages = new Dictionary<string, string>();
          // The account's message entry is created even when nobody subscribes to it yet, so a
          // later subscriber gets the replay.
          _marginMessages.Add(account, marginMessages);
        }
        var doc = new XmlDocument();
        doc.LoadXml(xmlData);
        foreach (XmlNode n in doc.ChildNodes)
        {
          if (n.Name != "data" && n.Name != "tiered_margins") continue;
          foreach (XmlNode epic in n.ChildNodes)
          {
            var epicAttr = epic.Attributes.GetNamedItem("epic");
            var epicId = epicAttr.Value;
            marginMessages[epicId] = epic.OuterXml;
            accData[epicId] = epic.OuterXml;
          }
        }
        dels = GatherCallbacksForAllSubscribersOfAccEpicSize(account, accData);
      }
      // The combined callbacks run after the lock is released, on the pool thread that parsed the
      // message.
      dels?.Invoke();
    }

    /// <summary>
    /// The caller holds _dataLock. Builds one multicast with a closure per lot-size entry of each
    /// epic in the message, skipping epics without subscribers. Every lot size of an epic gets the
    /// same fragment, and each closure parses its own AccountTieredMarginsV2, so subscribers do not
    /// share an instance. Returns null when nothing matches.
    /// </summary>
    private MethodInvoker GatherCallbacksForAllSubscribersOfAccEpicSize(string account, Dictionary<string, string> localMessages)
    {
      MethodInvoker rt = null;
      Dictionary<string, Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel>> accSubs;
      if (_subscribers.TryGetValue(account, out accSubs))
      {
        foreach (var kvp in localMessages)
        {
          Dictionary<string, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel> lotSizesToCallbacks;
          if (!accSubs.TryGetValue(kvp.Key, out lotSizesToCallbacks)) continue;
          // gather them all into one delegate that can be sent to the UI
          foreach (var subscriber in lotSizesToCallbacks)
          {
            // Each foreach iteration has its own variable, so every closure keeps its own epic
            // fragment and subscriber entry.
            rt = (MethodInvoker) Delegate.Combine(rt, new MethodInvoker(() =>
            {
              var margins = new AccountTieredMarginsV2(account, kvp.Value);
              // The delegate captured at gathering time is used, so callbacks added after the lock
              // was released are not called for this message.
              AccountTieredMarginsRequester.OnTieredMarginsUpdateDel del = subscriber.Value;
              del?.Invoke(margins);
            }));
          }
        }
      }
      return rt;
    }

    /// <summary>
    /// Keeps each account's epics sorted and unique. Example: with [A, C], BinarySearch for B
    /// returns ~1 and B is inserted at index 1, giving [A, B, C]; adding B again finds index 1 and
    /// changes nothing. An empty account or symbol is ignored.
    /// </summary>
    internal void AddDetailsForRequest(string acc, string sym)
    {
      if (string.IsNullOrEmpty(acc)) return;
      if (string.IsNullOrEmpty(sym)) return;

      lock(_dataLock)
      {
        List<string> accRequests = null;
        if (_deetsToRequest.TryGetValue(acc, out accRequests))
        {
          int index = accRequests.BinarySearch(sym);
          if (index < 0) { accRequests.Insert(~index, sym); }
        }
        else
        {
          accRequests = new List<string>();
          accRequests.Add(sym);
          _deetsToRequest.Add(acc, accRequests);
        }
      }
    }

    internal void PerformRequest()
    {
      // Without an L2 user name the method returns before touching the queue, so queued details
      // wait for the next call.
      string accManName = _userManager.L2UserName;
      if (string.IsNullOrEmpty(accManName)) return;

      var accounts = new List<string>();
      var activeSubs = new Dictionary<string, string>();
      lock (_dataLock)
      {
        foreach (var kvp in _deetsToRequest)
        {
          List<string> epics = kvp.Value;
          string epicString = String.Empty;
          // Joins the epics with commas, e.g. [A, B, C] becomes "A,B,C".
          for (int i = 0; i < epics.Count; i++)
          {
            epicString += epics[i];
            if (i < epics.Count - 1)
            {
              epicString += ',';
            }
          }
          activeSubs.Add(kvp.Key, epicString);
          accounts.Add(kvp.Key);
        }
        // The queue is cleared under the lock, so pairs added while the messages below are sent go
        // into the next batch.
        _deetsToRequest.Clear();
      }
      // Messages are sent outside the lock, one per account, with the joined epics in the Symbol
      // tag.
      foreach (var acc in activeSubs)
      {
        var request = new FixMessage();
        request.Set(FixTag.MsgType, AccountTieredMarginsRequester.TieredMarginMessageType);
        request.Set(FixTag.Account, acc.Key);
        request.Set(FixTag.Sender, accManName);
        request.Set(FixTag.Symbol, acc.Value);
        request.Set(FixTag.Version, "2.0");
        _instrumentDataHandler.SendMessage(request, _userManager.InstrumentServerName, 1u);
        PerformanceTracker.Instance.AddUTMBulkRequest(acc.Key);
      }

      // Every account in the batch is passed on; PerformLocationRequest itself skips accounts
      // already cached or pending.
      PerformLocationRequest(accounts);
    }

    /// <summary>
    /// Sends at most one location message covering every listed account that is neither cached nor
    /// pending. Example: for [A, B, C] with A cached and B pending, the Account tag is "C" and C
    /// becomes pending. If every account is cached or pending, nothing is sent.
    /// </summary>
    internal void PerformLocationRequest(List<string> accData)
    {
      if (accData == null || accData.Count == 0) return;
      bool requestNecessary = false;
      var builder = new StringBuilder();
      lock(_pendingAccountRequests)
      {
        var n = accData.Count;
        for (int i = 0; i < n; i++)
        {
          // The return value is not needed, because a miss leaves foundMap null.
          TryGetAccountLocationFromCache(accData[i], out var foundMap);
          if (foundMap == null && !_pendingAccountRequests.Contains(accData[i]))
          {
            // Only requested accounts are listed, comma separated.
            if (builder.Length > 0) builder.Append(',');
            builder.Append(accData[i]);
            _pendingAccountRequests.Add(accData[i]);
            requestNecessary = true;
          }
        }
      }
      if (requestNecessary)
      {
        var request = new FixMessage();
        request.Set(FixTag.MsgType, AccountTieredMarginsRequester.MelteRixMessageType);
        request.Set(FixTag.Account, builder.ToString());
        // This request uses UserName as sender, while the margin request uses L2UserName.
        request.Set(FixTag.Sender, _userManager.UserName);
        _accountLocationDataHandler.SendMessage(request, _userManager.UserManagerServerName, 1u);
      }
    }

    private void UpdateAccountLocationCache(string account, MelteRixMap map)
    {
      lock(_accountLocationCache)
      {
        // Remove then Add replaces an existing mapping instead of throwing on the duplicate key.
        if (_accountLocationCache.ContainsKey(account)) _accountLocationCache.Remove(account);
        _accountLocationCache.Add(account, map);
      }
    }

    private bool TryGetAccountLocationFromCache(string account, out MelteRixMap map)
    {
      lock(_accountLocationCache)
      {
        return _accountLocationCache.TryGetValue(account, out map);
      }
    }
  }
}
