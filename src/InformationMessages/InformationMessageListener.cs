/*
 * Subscribes to the transactional DashboardMessages interest group and re-raises each update's
 * text as a string event.
 */
#region using

using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Messaging;

#endregion using

namespace CALRIRIX.Business.InformationMessages
{
    public class InformationMessageListener
    {
        public event StringDelegate OnMessageReceived;

        private readonly InterestHandler _interestHandler =
            new InterestHandler(new InterestGroup("DashboardMessages", InterestGroupType.Transactional, typeof(GeneralFunctionLibrary.StringMessage)));

        public InformationMessageListener()
        {
            // The subscription is made at construction, so updates can arrive as soon as the
            // instance exists.
            _interestHandler.UpdateEvent += new InterestHandler.OnUpdate(interestHandler_UpdateEvent);
        }

        private void interestHandler_UpdateEvent(GeneralFunctionLibrary.IL2Message Args)
        {
            var msg = Args.ToString();
            // Null or empty text is dropped, and nothing is raised when no handler is attached.
            if (!string.IsNullOrEmpty(msg) && OnMessageReceived != null)
            {
                OnMessageReceived(msg);
            }
        }
    }
}
