using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Sends a pre-trade cap check to the trade server and reports its outcome once, through the
    /// callback given to the constructor (sender: the service).
    /// <para>Request: the message the subclass builds, sent as MsgType "UCAP" with the cap id in
    /// SenderSubID (the builder's id when it set a number there, otherwise a new one).</para>
    /// <para>Reply: MsgType "UCAP" with the cap id in TargetSubID and a repeating group under the
    /// CapCheck tag, each entry a CapCheckEntryName / CapCheckEntryValue pair. Every pair goes into
    /// CapCheckEntries; PASSED ("Y" passes) gives the result, each DESC is a failure text and an
    /// ERROR entry makes the check an error. No reply within the timeout gives CAP_TIMEOUT.</para>
    /// </summary>
    public abstract class CapCheckServiceBase
    {
        private const int TimeoutMilliseconds = 10000;

        private static int _lastCapId;

        private readonly TwoParamsDelegate<object, ICapCheckResult> _callBack;
        private readonly object _sync = new object();
        private IL2OrderManager _orderManager;
        private CapCheckResult _result;
        private Timer _timer;

        protected CapCheckServiceBase(TwoParamsDelegate<object, ICapCheckResult> callBack)
        {
            _callBack = callBack;
        }

        protected abstract CapCheckContext Context { get; }

        /// <summary>
        /// The request, or null when no check should be sent (the result is then CAP_ORDER_INVALID).
        /// </summary>
        protected abstract FixMessage CreateCapCheckRequestMessage();

        /// <summary>
        /// The result of the last check sent; null before the first.
        /// </summary>
        public ICapCheckResult Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Builds and sends the check. Returns its result, in state CAP_SENT while the reply is
        /// awaited; a check that cannot be sent is reported through the callback at once. A call
        /// while a check is still awaited returns that check.
        /// </summary>
        public ICapCheckResult SendCapCheck()
        {
            lock (_sync)
            {
                if (_result != null && _result.Status == CapStatus.CAP_SENT)
                    return _result;
            }

            CapCheckResult result = new CapCheckResult(Context);
            FixMessage msg;
            try
            {
                msg = CreateCapCheckRequestMessage();
            }
            catch (Exception ex)
            {
                Logger.LogError("CapCheckServiceBase: failed to build the cap check request", ex);
                result.Status = CapStatus.CAP_ERROR;
                result.FailureDescriptionList.Add(ex.Message);
                _result = result;
                NotifyCallBack(result);
                return result;
            }

            if (msg == null)
            {
                result.Status = CapStatus.CAP_ORDER_INVALID;
                _result = result;
                NotifyCallBack(result);
                return result;
            }

            msg.Set(FixTag.MsgType, CapCheckConstants.MESSAGETYPE_CAPCHECK);

            string id;
            uint capId;
            if (!msg.TryGet(FixTag.SenderSubID, out id) || !uint.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out capId))
            {
                capId = (uint)Interlocked.Increment(ref _lastCapId);
                msg.Set(FixTag.SenderSubID, capId.ToString(CultureInfo.InvariantCulture));
            }
            result.CapId = capId;

            IL2OrderManager orderManager = L2OrderManager.Instance;
            lock (_sync)
            {
                _result = result;
                _orderManager = orderManager;
                result.Status = CapStatus.CAP_SENT;
                // Subscribed before sending, so a fast reply is not missed.
                orderManager.OnBusinessEvent += OnBusinessEvent;
                _timer = new Timer(OnTimeout, result, TimeoutMilliseconds, Timeout.Infinite);
            }

            try
            {
                string server = orderManager.AccountMan != null ? orderManager.AccountMan.TradeServerName : UserManager.Instance.TradeServerName;
                orderManager.PlaceOrder(msg.ToString(), server, false, L2Order.CapCheckOrderID);
            }
            catch (Exception ex)
            {
                Logger.LogError("CapCheckServiceBase: failed to send the cap check request", ex);
                Complete(result, CapStatus.CAP_ERROR, null, new List<string> { ex.Message });
            }

            return result;
        }

        private void OnBusinessEvent(FixMessage msg)
        {
            string msgType, target;
            if (msg == null || !msg.TryGet(FixTag.MsgType, out msgType) || msgType != CapCheckConstants.MESSAGETYPE_CAPCHECK)
                return;
            if (!msg.TryGet(FixTag.TargetSubID, out target))
                return;

            CapCheckResult result = _result;
            if (result == null || target != result.CapId.ToString(CultureInfo.InvariantCulture))
                return;

            Dictionary<string, string> entries = new Dictionary<string, string>();
            List<string> failures = new List<string>();
            bool error = false;

            FixComplexEntry group;
            if (msg.TryGetComplexEntry(FixTag.CapCheck, out group) && group != null)
            {
                foreach (FixSimpleEntrySortedDictionary entry in group.Entries)
                {
                    string name = entry.Get(FixTag.CapCheckEntryName);
                    if (string.IsNullOrEmpty(name))
                        continue;

                    string value = entry.Get(FixTag.CapCheckEntryValue) ?? string.Empty;
                    entries[name] = value;

                    if (name == CapCheckConstants.DESC && value.Length > 0)
                    {
                        failures.Add(value);
                    }
                    else if (name == CapCheckConstants.ERROR)
                    {
                        error = true;
                        if (value.Length > 0)
                            failures.Add(value);
                    }
                }
            }

            CapStatus status;
            string passed;
            if (error)
            {
                status = CapStatus.CAP_ERROR;
            }
            else if (entries.TryGetValue(CapCheckConstants.PASSED, out passed))
            {
                status = passed == "Y" ? CapStatus.CAP_PASS : CapStatus.CAP_FAIL;
            }
            else
            {
                status = CapStatus.CAP_ERROR;
                failures.Add("Cap check reply has no result");
            }

            Complete(result, status, entries, failures);
        }

        private void OnTimeout(object state)
        {
            Complete((CapCheckResult)state, CapStatus.CAP_TIMEOUT, null, null);
        }

        /// <summary>
        /// Ends the awaited check once: the first of reply, timeout or send failure wins.
        /// </summary>
        private void Complete(CapCheckResult result, CapStatus status, Dictionary<string, string> entries, List<string> failures)
        {
            lock (_sync)
            {
                if (!ReferenceEquals(_result, result) || result.Status != CapStatus.CAP_SENT)
                    return;

                if (_orderManager != null)
                    _orderManager.OnBusinessEvent -= OnBusinessEvent;
                _orderManager = null;
                if (_timer != null)
                    _timer.Dispose();
                _timer = null;

                if (entries != null)
                {
                    foreach (KeyValuePair<string, string> pair in entries)
                        result.CapCheckEntries[pair.Key] = pair.Value;
                }
                if (failures != null)
                    result.FailureDescriptionList.AddRange(failures);
                result.Status = status;
            }

            NotifyCallBack(result);
        }

        private void NotifyCallBack(CapCheckResult result)
        {
            if (_callBack == null)
                return;

            try
            {
                _callBack(this, result);
            }
            catch (Exception ex)
            {
                Logger.LogError("CapCheckServiceBase: cap check callback failed", ex);
            }
        }
    }
}
