/*
 * The base type for cleanup providers, which the type registry finds by this base type. It stores
 * one retention period per provider type and application in a DAO row keyed by type ID and
 * application ID. Subclasses override Name, SiteOnly, TimeSpan and DoExecute. Execute runs
 * DoExecute only when the effective period is at least MinAllowed, and it logs any exception. For
 * an application with no period of its own, the Period getter falls back to the site-level row
 * (application 0), loaded lazily through SitePeriod. UpdateProgress lets DoExecute report progress
 * to subscribers.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Cleanup.Providers.DAO;
using Exception=System.Exception;

namespace WelmeRel.Cleanup.Providers
{
    [BaseTypeAttribute(Description = "Cleanup provider base.")]
    public class CleanupProvider : BOItem, ILoadable
    {
        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        
        public delegate void ProgressHandler(CleanupProvider prov, int iStepCurrent, int iStepMax, string strDescription);
        public event ProgressHandler Progress;

        /// <summary>
        /// Caches the site period. It stays null until SitePeriod is first read with ApplicationID
        /// 0, or with a nonzero application and type. A later Load does not reset it.
        /// </summary>
        private PeriodHelper m_sitePeriod = null;
        /// <summary>
        /// Loaded on first access for the current ApplicationID and then reused.
        /// </summary>
        private Application m_app = null;
        
        public enum TimeSpanSpec
        {
            Long,
            Short,
            All,
            DaysAndMonths
        }

        public CleanupProvider()
        {
            SetDaoObject(new CleanupProviderDAO());
        }

        public int TypeID
        {
            get { return DAO.TypeID; }
            set { DAO.TypeID = value; }
        }

        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
            set { DAO.ApplicationID = value; }
        }

        public Int64 CmdQueueItemID { get; set; }

        protected Application Application
        {
            get
            {
                if (m_app == null)
                {
                    m_app = new Application();
                    m_app.LoadByID(ApplicationID);
                }

                return m_app;
            }
        }

        public PeriodHelper Period
        {
            get
            {
                PeriodHelper helper = new PeriodHelper(DAO.Period);
                // An application row with an empty period takes the site period when that is set.
                // For example, if the application is empty and the site has "1 year", the result
                // is 1 year. A site row, or an application whose site period is empty, returns the
                // stored value.
                if (ApplicationID > 0 && SitePeriod != null && !SitePeriod.IsEmpty)
                {
                    helper = (helper.IsEmpty) ? SitePeriod : helper;
                }

                return helper;
            }
            set { DAO.Period = value.ToString(); }
        }

        public PeriodHelper SitePeriod
        {
            get
            {
                // For an application, a second provider loaded with application 0 supplies the
                // site value. Its Period returns the stored site period unchanged, because its
                // ApplicationID is 0.
                if (m_sitePeriod == null && ApplicationID > 0 && TypeID > 0)
                {
                    CleanupProvider prov = new CleanupProvider();
                    prov.Load(TypeID, 0);
                    m_sitePeriod = prov.Period;
                }
                else if (m_sitePeriod == null && ApplicationID == 0)
                {
                    // At site level, the site period is simply this row's stored period.
                    m_sitePeriod = new PeriodHelper(DAO.Period);
                }

                return m_sitePeriod;
            }
        }

        public DateTime PeriodDateTime
        {
            get { return Period.ToDateTime(); }
        }

        public CleanupProviderDAO DAO
        {
            get
            {
                return (CleanupProviderDAO)DaoBaseObject;
            }
        }

        public void Load(int iTypeID, int iApplicationID)
        {
            DAO.Load(iTypeID, iApplicationID);
        }

        public virtual String Name
        {
            // The base class throws, so every subclass must override Name. ToString reads it too.
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public virtual bool SiteOnly
        {
            get { return false; }
        }

        public virtual TimeSpanSpec TimeSpan
        {
            get { return TimeSpanSpec.Long; }
        }

        public void Execute()
        {
            // Written as "not less than", so a period equal to MinAllowed still runs.
            if (!(Period.CompareTo(PeriodHelper.MinAllowed) < 0))
            {
                m_nlog.Info("Executing {0}.", this);
                try
                {
                    DoExecute();
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.Message, exc);
                }
            }
        }

        protected virtual void DoExecute() { }

        protected void UpdateProgress(int iStepCurrent, int iStepMax, string strDescription)
        {
            if (Progress != null)
            {
                // Each subscriber is called separately so that an exception in one is logged and
                // the remaining ones still receive the update.
                foreach (ProgressHandler prgHandler in Progress.GetInvocationList())
                {
                    try
                    {
                        prgHandler(this, iStepCurrent, iStepMax, strDescription);
                    }
                    catch (Exception exc)
                    {
                        m_nlog.ErrorException(String.Format("Delegate: {0}, target {1}", prgHandler, prgHandler.Target), exc);
                    }
                }
            }
        }

        public override string ToString()
        {
            return String.Format("{0} (AppId={1}, Period={2})", Name, ApplicationID, Period);
        }

        public virtual List<Type> Dependencies
        {
            get { return null; }
        }

        public virtual void Install(LoadableType loadableType)
        {}

        public virtual void Upgrade(LoadableType loadableType)
        {}

        public void Load(LoadableType loadableType)
        {}
    }
}
