using System.Windows.Forms;

namespace CALRIRIX.Business.Positions.Session
{
    /// <summary>
    /// One allowed move of a SessionStateMachine, with the work that makes it.
    /// </summary>
    public class SessionStateTransition
    {
        public SessionStateTransition(SessionState startState, SessionState endState, string description, MethodInvoker function)
        {
            StartState = startState;
            EndState = endState;
            Description = description;
            Function = function;
        }

        public SessionState StartState { get; private set; }
        public SessionState EndState { get; private set; }
        public string Description { get; private set; }
        public MethodInvoker Function { get; private set; }
    }
}
