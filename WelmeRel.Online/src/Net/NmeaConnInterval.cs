/*
 * Throttles how often RMC positions are forwarded to one NMEA connection. The first valid position
 * is sent at once and starts a one-shot timer. Positions that arrive while the timer runs
 * overwrite a single pending slot, so only the latest one survives. When the timer fires, it sends
 * that pending position and rearms; if nothing is pending, it clears the timer so the next Write
 * sends immediately. The timer field and the pending slot are shared with the timer thread under
 * one lock.
 */
using System;
using System.Threading;

using Privitix.Nmea;
using Privitix.Threading;

using NLog;

namespace WelmeRel.Online.Net
{
	public class NmeaConnInterval : IDisposable
	{
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		private NmeaConnection m_nmeaConn = null;
		private int m_iInterval = 0;
		private Timer m_timer = null;
		private object m_objTimerLock = new object();

		private RMC m_rmcUnsent = null;
        private RouteDataType m_routeType = RouteDataType.GPRMC;
        private string m_strSourceUserName = null;
        
        public NmeaConnInterval(double dblInterval, NmeaConnection nmeaConn, RouteDataType routeType, string strSourceUsername)
		{
			// The interval is given in seconds and stored in milliseconds, truncated: 0.25 becomes
			// 250.
			m_iInterval = (int)(dblInterval * 1000);
			m_nmeaConn = nmeaConn;
            m_routeType = routeType;

            m_strSourceUserName = strSourceUsername;            
		}

        public NmeaConnInterval(double dblInterval, NmeaConnection nmeaConn) : this(dblInterval, nmeaConn, RouteDataType.GPRMC, null)
        {
        }

        public void Write(RMC rmc)
		{
            if (rmc == null || !rmc.Valid)
                return;

            bool bStarted = false;
			using (TimedLock.Lock(m_objTimerLock))
			{
				bStarted = m_timer != null;
				if (!bStarted)
				{
					// A period of 0 makes the timer fire once; the callback decides whether to
					// rearm.
					m_timer = new Timer(new TimerCallback(m_IntervalCallback), null, m_iInterval, 0);
				}
				else
				{                    
					m_rmcUnsent = rmc;					
				}
			}
			
			if (!bStarted)
			{
				// Sending outside the lock keeps the lock held only for the timer bookkeeping.
				m_SendPosition(rmc);
			}
		}

		
		private void m_IntervalCallback(Object state)
		{
			try
			{                
				RMC rmcToSend = null;
				using (TimedLock.Lock(m_objTimerLock))
				{                    
					rmcToSend = m_rmcUnsent;
					m_rmcUnsent = null;
					// A fresh timer is created rather than this one reused, so a null field is the
					// only sign that no interval is running.
					m_timer.Dispose();

					if (rmcToSend != null)
					{
						m_timer = new Timer(new TimerCallback(m_IntervalCallback), null, m_iInterval, 0);					
					}
					else
					{                        
						m_timer = null;
					}
				}

				if (rmcToSend != null)
				{
					m_SendPosition(rmcToSend);
				}
			}
			catch (Exception e)
			{
				m_nlog.Error("Unexcpected error in Timer event handler");
				m_nlog.ErrorException(e.GetType().ToString(), e);
            }
		}

		private void m_SendPosition(RMC rmcToSend)
		{
            // Route types other than GPRMC and FRPOS send nothing.
            if (m_routeType == RouteDataType.GPRMC)
            {
                m_nmeaConn.WelmeRelToProtocol(rmcToSend.ToSentence());                
            }
            else if (m_routeType == RouteDataType.FRPOS)
            {
                FRPOS frpos = new FRPOS(rmcToSend, m_strSourceUserName);
                m_nmeaConn.WelmeRelToProtocol(frpos.ToSentence());                
            }
        }
	
		public override string ToString()
		{
			if (m_nmeaConn != null)
            {
				return "NmeaConnInterval@"+m_nmeaConn.ToString();
            }
			else
            { 
				return base.ToString();
            }
		}

		#region IDisposable Members
		public void Dispose()
		{
			using (TimedLock.Lock(m_objTimerLock))
			{
				if (m_timer != null)
				{
					m_timer.Dispose();
					m_timer = null;				
				}
			}

			// A position still pending at this point is dropped, not sent.
			m_nmeaConn = null;
		}
		#endregion

        
	}
}
