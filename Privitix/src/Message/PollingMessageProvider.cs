using System;
using System.Threading;
using Privitix.Configuration;
using Privitix.Profiling;
using Privitix.Threading;

namespace Privitix.Message {
	/// <summary>
	/// Base for providers that are polled on a one-shot timer which is re-armed after each poll, so
	/// polls never overlap.
	/// </summary>
	public abstract class PollingMessageProvider : MessageProvider {

		private object m_lockTimer = new object();
		private Timer m_timer = null;

		protected PollingMessageProvider() {

		}

		protected abstract void DoPoll();

		/// <summary>
		/// Starts the provider
		/// </summary>
		protected override void DoStart() {
			m_StartTimer();
		}

		/// <summary>
		/// Stops the provider
		/// </summary>
		protected override void DoStop() {
			m_StopTimer();
		}

		/// <summary>
		/// Creates a System.Threading.Timer that will poll the provider
		/// </summary>
		private void m_StartTimer() {
			using( TimedLock.Lock(m_lockTimer) ) {
				if (m_timer == null) {
					// The interval is never below 60 seconds, whatever CallInterval holds.
					int iInterval = Math.Max(60, CallInterval);

					m_timer = new Timer(
						new TimerCallback(m_TimerCallback)
						, null
						, iInterval * 1000
						, Timeout.Infinite
						);
				}
			}
        }

		/// <summary>
		/// Disposes the timer objects
		/// </summary>
		private void m_StopTimer() {
			using( TimedLock.Lock(m_lockTimer) ) {
				if(m_timer != null) {
					m_timer.Dispose();
					m_timer = null;
				}
			}
		}

        /// <summary>
        /// Restarts the timer if enabled
        /// </summary>
        private void m_RestartTimerIfEnabled() {
			using( TimedLock.Lock(m_lockTimer) ) {
				// Restarting only when the timer exists means a poll that finishes after DoStop
				// does not re-arm it.
				if(IsTimerEnabled()) {
					m_StopTimer();
					m_StartTimer();
				}
			}
		}

        /// <summary>
        /// Checks if the timer has been disposed
        /// </summary>
        /// <returns>True/false depending on the m_timer object is not null</returns>
        protected bool IsTimerEnabled() {
			using( TimedLock.Lock(m_lockTimer) ) {
				return m_timer != null;
			}
		}

        /// <summary>
        /// Callback method when the timer ticks
        /// </summary>
        /// <param name="o">Passed in but not used argument</param>
        private void m_TimerCallback(Object o) {
			try {
				DoPoll();
			}
			catch(Exception ex) {
				string strMsg = "Error occured when polling " + (Name == null ? string.Empty : "(" + Name + ")");
				NLog.LogManager.GetCurrentClassLogger().ErrorException(strMsg, ex);
				ProfilerManager.ProfileError(strMsg + " " + ex.Message);
			}
			finally {
				// Runs even when DoPoll throws, so a failing poll does not stop later polls.
				m_RestartTimerIfEnabled();
			}
		}
	}
}
