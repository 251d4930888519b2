/*
 * Gives a caller its own subscription to one interest group. Construction registers the handler's
 * ParsedBM callback with the shared manager repository, parsed messages arriving for the group are
 * raised through UpdateEvent, and Dispose or finalization withdraws the callback again. Handlers
 * for the same group name share one manager, which subscribes to the connection when its first
 * callback arrives and unsubscribes when its last one leaves. SendMessage publishes outbound text
 * on the same group.
 */
using System;
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business
{
    public class InterestHandler : IDisposable , IInterestHandler
    {
        private static readonly Logger _logger = new Logger(typeof(InterestHandler));
        public event OnUpdate UpdateEvent;

        readonly InterestGroup _group;
        /// <summary>
        /// The autoStart flag is not read; registration always happens in the single-argument
        /// constructor.
        /// </summary>
        public InterestHandler(InterestGroup grp, bool autoStart):this(grp)
        { }
        public InterestHandler(InterestGroup grp)
        {
            if (grp != null) _logger.Debug("created Interest Handler for group {0}", grp.Name);
            
            _group = grp;
            // grp must not be null, because its name is read here. Only the first handler
            // registered for a name decides the manager's group type and parser; later handlers
            // with another message class reuse them.
            InterestHandlerManagerRepository.Instance.AddInterest(_group.Name, _group.Type, _group.MsgType.FullName, ParsedBM);
        }
        public delegate void OnUpdate(IL2Message args);
       
        /// <summary>
        /// This callback is handed to the repository. It is a delegate bound to this instance, so a
        /// later removal with the same method on the same instance matches it.
        /// </summary>
        private void ParsedBM(IL2Message msg)
        {
            if (UpdateEvent != null)
            {
                UpdateEvent(msg);
            }
        }
        
        private void BusinessMessage(string strMessageData, string strGroup, int nMsgID, string strFromUser)
        {
            IL2Message il2msg = null;
            if (_group.MsgType.FullName == "CALRIRIX.GeneralFunctionLibrary.Fid.FidMessage")
            {
                il2msg = new FidMessage(strMessageData);
            }
            else if (_group.MsgType.FullName == "CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage")
            {
                il2msg = new FixMessage(strMessageData);
            }
            else if (_group.MsgType.FullName == "CALRIRIX.GeneralFunctionLibrary.StringMessage")
            {
                il2msg = new StringMessage(strMessageData);
            }
            else
            {
                MessageBox.Show("Unknown Message Type", "Interest Handler Warning");
            }
            if (UpdateEvent != null)
            {
                UpdateEvent(il2msg);
            }
        }
        
        public override string ToString()
        {
            return _group.ToString();
        }
        public override int GetHashCode()
        {
            return _group.GetHashCode();
        }
        /// <summary>
        /// Releases the interest when the handler is finalized.
        /// </summary>
        ~InterestHandler()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the message text, the group name and the target reach the connection; nMsgID is not
        /// passed on.
        /// </summary>
        public void SendMessage(IL2Message msg, string strTarget, uint nMsgID)
        {
            CALRIRIX.Messaging.SecomConnection.Instance.SendMessage(msg.ToString(), _group.Name, strTarget);
        }

        /// <summary>
        /// Both the finalizer and Dispose take this path, and the disposing flag is not consulted.
        /// A repeated call finds no matching callback and removes nothing further.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            InterestHandlerManagerRepository.Instance.RemoveInterest(_group.Name, ParsedBM);
        }

        public void Dispose()
        {
            Dispose(true);
            // A disposed handler skips finalization, so the callback is not removed a second time.
            GC.SuppressFinalize(this);
        }
    }
}
