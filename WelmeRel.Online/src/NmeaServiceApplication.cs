using System;
using System.Web.SessionState;
using System.Web;
using Privitix.Configuration;
using Privitix.Threading;
using Privitix.Directory;
using System.Threading;
using NLog;

namespace WelmeRel.Online
{
    /// <summary>
    /// This class can start the WelmeRel Server , Examples:<br></br>
    /// NmeaServiceApplication.GetNmeaServiceApplicationSingleton().WaitForGlobalStartup(30000)
    /// </summary>
    /// 
    public class NmeaServiceApplication : GateApplication
    {
        /// <summary>
        /// Returns the singleton of Nmeaservice application.
        /// </summary>
        /// <returns></returns>
        public static NmeaServiceApplication GetNmeaServiceApplicationSingleton()
        {
            // The non-generic overload creates a plain NmeaServiceApplication when no singleton
            // exists yet.
            return GetNmeaServiceApplicationSingleton<NmeaServiceApplication>();
        }

        /// <summary>
        /// Returns the singleton of Nmeaservice application.
        /// </summary>
        /// <returns></returns>
        public static NmeaServiceApplication GetNmeaServiceApplicationSingleton<TApplication>() where TApplication : NmeaServiceApplication
        {
            // This check and assignment are taken under the lock used by ClearSingleton, so
            // only one first caller creates an instance.
            using (TimedLock.Lock(typeof(NmeaServiceApplication)))
            {
                if (m_app == null)
                {
                    // The nonPublic flag is true because the constructor is protected. The first
                    // caller's TApplication decides the type; later calls return that instance
                    // whatever type they name.
                    m_app = (NmeaServiceApplication)Activator.CreateInstance(typeof(TApplication), true);
                }
                return m_app;
            }
        }

        /// <summary>
        /// This would retire the applications singleton so that NmeaServiceApplication.GetNmeaServiceApplicationSingleton would create a new applications which is not already running
        /// </summary>
        public static void ClearSingleton()
        {
            // After clearing, the next Get call builds a fresh instance; callers holding the old
            // one keep it.
            using (TimedLock.Lock(typeof(NmeaServiceApplication)))
            {
                m_app = null;
            }
        }

        private static NmeaServiceApplication m_app = null;


        /// <summary>
        /// Creates and initializes the NMEA Application class.
        /// </summary>
        protected NmeaServiceApplication()
        {
        }
    }
}
