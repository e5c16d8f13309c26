using System;

namespace Privitix.Scheduling.Triggers
{
    /// <summary>
    /// Implements a piece of a trigger. It is a Cronjob like construct, meaning that time is divided
    /// into "periods" where each period represents all trigger time occuranced, in the trigger implementation
    /// specific period length. A 1 minute cron trigger has a 60 second interval length, for example.
    /// </summary>
    public abstract class CronTrigger : IScheduleTrigger, IComparable<IScheduleTrigger>
    {
        #region Abstract methods and properties
        //===============================================================
        public abstract DateTime TriggerTime { get; }
        /// <summary>
        /// Subclasses return a new trigger for the given offset, leaving this one unchanged.
        /// </summary>
        protected abstract IScheduleTrigger AddPeriod(int iOffset);
        //===============================================================
        #endregion

        #region Member variables
        //===============================================================
        private int m_iPeriodOffset = 0;
        /// <summary>
        /// Both fields are private and read-only from outside except Repeat, so only Repeat takes
        /// part in XML serialization here.
        /// </summary>
        private bool m_bRepeat = true;
        //===============================================================
        #endregion

         #region Public interface
        //===============================================================


        public CronTrigger(int iPeriodOffset, bool bRepeat)
        {
            m_iPeriodOffset = iPeriodOffset;
            m_bRepeat = bRepeat;
        }

        /// <summary>
        /// The offset from initial time in periods.        
        /// </summary>
        protected virtual int Offset
        {
            get 
            { 
                return m_iPeriodOffset;
            }
        }

        /// <summary>
        /// When true, the task shall be repeated after calculated trigger.
        /// </summary>
        public bool Repeat
        {
            get { return m_bRepeat; }
            set { m_bRepeat = value; }
        }

        /// <summary>
        /// Gets a new trigger to be scheduled AFTER this one, is the trigger <c>Repeat</c> is true.
        /// To determine if this new scheduled trigger should be recalculated again, based on an old
        /// value of <c>Repeat</c>, use a seperate cache variable to hold such information.
        /// </summary>
        public IScheduleTrigger Next()
        {
            // Each call moves one period past this trigger's own offset; calling it again on the
            // same trigger returns the same next time.
            return AddPeriod(m_iPeriodOffset + 1);
        } 
        #endregion
        //===============================================================

        public int CompareTo(IScheduleTrigger other)
        {
            // Triggers are ordered by time only, so two triggers firing at the same moment compare
            // as equal.
            return this.TriggerTime.CompareTo(other.TriggerTime);
        }

        public override string ToString()
        {
            // Round-trip format, e.g. "DailyTrigger@2000-01-01T06:30:00.0000000".
            return String.Format("{0}@{1}", this.GetType().Name, TriggerTime.ToString("o"));
        }
    }
}
