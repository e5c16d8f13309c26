/*
 * Daily trigger that can also step back one day through Previous, for callers that need the
 * occurrence before the current one.
 */
using System;

using System.Xml.Serialization;

namespace Privitix.Scheduling.Triggers
{
    public class HistoryAwareDailyTrigger : DailyTrigger, IHistoryAwareSchedulerTrigger
    {
        public HistoryAwareDailyTrigger()
        {

        }

        public HistoryAwareDailyTrigger(int iHour, int iMinute, int iSecond, int iPeriodOffset, bool bRepeat)
            : base(iHour, iMinute, iSecond, iPeriodOffset, bRepeat)
        {
        }

        public HistoryAwareDailyTrigger(DateTime dateInit, int iHour, int iMinute, int iSecond, int iPeriodOffset, bool bRepeat)
            : base(dateInit, iHour, iMinute, iSecond, iPeriodOffset, bRepeat)
        {
        }
        /// <summary>
        /// This override makes both Next and Previous return this subclass, so the cast in Previous
        /// holds and serialization keeps the history-aware type.
        /// </summary>
        protected override IScheduleTrigger AddPeriod(int iOffset)
        {
            return new HistoryAwareDailyTrigger(m_initDate, m_iHours, m_iMinutes, m_iSeconds, iOffset, this.Repeat);
        }

        public IHistoryAwareSchedulerTrigger Previous()
        {
            // Previous lowers the offset by one, so at offset 0 it gives the start date minus one
            // day at the same time.
            return (HistoryAwareDailyTrigger) AddPeriod(Offset - 1);
        }
    }
}
