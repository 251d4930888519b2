/*
 * Drives a positions session through a fixed table of allowed state changes: from Inactive through
 * snapshot request and download to streaming, with moves back to Inactive and to Error from the
 * three active states. Each move runs under StateLock, raises OnStateTransition, then calls the
 * matching virtual hook, which derived classes override to do the work. The state changes only
 * after the hook returns, and a failure is wrapped in SessionStateException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CALRIRIX.Business.Positions.Session
{
	public class SessionStateMachine
	{
		private SessionState _currentState;
		private readonly List<SessionStateTransition> _validTransitions;

		public event SessionStateTransitionDel OnStateTransition;

		private object _stateLock = new object();

		public SessionStateMachine()
		{
			// Each pair of start and end states appears once, so the first match MoveState finds
			// is the only one. No entry leaves Error, and the only entry from Inactive goes to
			// RequestedSnapshot.
			_validTransitions = new List<SessionStateTransition>();
			_validTransitions.Add(new SessionStateTransition(SessionState.Inactive, SessionState.RequestedSnapshot, "Requesting Snapshot", new MethodInvoker(RequestSnapshot)));
			_validTransitions.Add(new SessionStateTransition(SessionState.RequestedSnapshot, SessionState.DownloadingSnapshot, "Downloading Snapshot", new MethodInvoker(DownloadSnapshot)));
			_validTransitions.Add(new SessionStateTransition(SessionState.DownloadingSnapshot, SessionState.Streaming, "Streaming Data", new MethodInvoker(StreamData)));
			_validTransitions.Add(new SessionStateTransition(SessionState.Streaming, SessionState.Inactive, "Stopped Streaming", new MethodInvoker(StopStreaming)));
			_validTransitions.Add(new SessionStateTransition(SessionState.RequestedSnapshot, SessionState.Inactive, "Cancelled Request", new MethodInvoker(StopStreaming)));
			_validTransitions.Add(new SessionStateTransition(SessionState.DownloadingSnapshot, SessionState.Inactive, "Cancelled Download", new MethodInvoker(StopStreaming)));
			_validTransitions.Add(new SessionStateTransition(SessionState.RequestedSnapshot, SessionState.Error, "Error Requesting Snapshot", new MethodInvoker(Error)));
			_validTransitions.Add(new SessionStateTransition(SessionState.DownloadingSnapshot, SessionState.Error, "Error Downloading Snapshot", new MethodInvoker(Error)));
			_validTransitions.Add(new SessionStateTransition(SessionState.Streaming, SessionState.Error, "Error Streaming Data", new MethodInvoker(Error)));
			// Reset sets Inactive directly, with no event and no hook, and it is the only way out
			// of Error.
			Reset();
		}

		protected object StateLock
		{
			get { return _stateLock; }
		}

		public SessionState CurrentState
		{
			get { return _currentState; }
		}

		protected void Reset()
		{
			_currentState = SessionState.Inactive;
		}

		public void Go()
		{
			// In any other state Go does nothing, so repeated calls do not restart a running
			// session.
			if (CurrentState == SessionState.Inactive)
				MoveState(SessionState.RequestedSnapshot);
		}

		public void Stop()
		{
			// From Inactive this returns at once, and from Error it throws, because the table has
			// no Error to Inactive entry.
			MoveState(SessionState.Inactive);
		}

		/// <summary>
		/// The same-state check and the transition lookup run under the lock, so only one caller
		/// moves the state at a time.
		/// </summary>
		protected void MoveState(SessionState newState)
		{
			lock (StateLock)
			{
			// check if same state
			if (CurrentState == newState)
				return;

			// find transition
			SessionStateTransition transition = null;
			foreach (var transitionTemp in _validTransitions)
			{
				if (transitionTemp.StartState == _currentState && transitionTemp.EndState == newState)
				{
					transition = transitionTemp;
					break;
				}
			}

			if (transition == null)
			{
				throw new SessionStateException("Invalid state transition from " + CurrentState.ToString() + " to " + newState.ToString() + ". Potential connection issue.");
			}

			try
			{
				// invoke function on payload
				// set new state
				lock (StateLock)
				{
					if (OnStateTransition != null)
					{
						OnStateTransition(transition.StartState, transition.EndState, transition.Description);
					}

					// If a handler or the hook throws, _currentState is not assigned, so the
					// machine stays in its start state and the catch reports a failed move.
					transition.Function();
					_currentState = transition.EndState;
				}
			}
			catch (Exception ex)
			{
				throw new SessionStateException("Error transitioning from " + CurrentState.ToString() + " to " + newState.ToString() + ". Potential connection issue.", ex);
			}
			}
		}

		protected virtual void RequestSnapshot()
		{
		}

		protected virtual void DownloadSnapshot()
		{
		}

		protected virtual void StreamData()
		{
		}

		protected virtual void StopStreaming()
		{
		}

		protected virtual void Error()
		{
		}
	}
}
