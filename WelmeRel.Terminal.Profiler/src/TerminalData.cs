/*
 * Regroups the flushes of a FlushList into ChannelGroup windows of a fixed length, merging channel
 * bags with the same name inside each window. The constructor walks the list in its current order,
 * and AddFlushTerminalData decides for each flush whether it opens a new group or joins the
 * current one.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Terminal.Profiler
{
    [SerializeAttribute(Name = "ProflingTerminalData")]
    public class TerminalData 
    {
        TimeSpan m_tsGroupTimeSpan;
        List<ChannelGroup> m_lstChannelGroups;
        ChannelGroup m_Current = null;
        FlushList m_UnderlyingList;

        public TerminalData(TimeSpan tsGroupLength, FlushList flushList)
        {
            m_lstChannelGroups = new List<ChannelGroup>();
            m_UnderlyingList = flushList;
            m_tsGroupTimeSpan = tsGroupLength;
            for (int i = 0; i < flushList.Count; i++)
            {
                AddFlushTerminalData(flushList[i]);
            }
        }

        [SerializeAttribute(Name = "Items")]
        public ChannelGroup[] Items
        {
            get { return m_lstChannelGroups.ToArray(); }
        }

        public FlushList UnderlyingData
        {
            get { return m_UnderlyingList; }
        }

        /// <summary>
        /// A flush opens a new group when none exists or when its EndDate is at or after the
        /// current group's EndDate; otherwise it joins the current group. With a one-hour length, a
        /// regular flush from 10:00 starts a 10:00-11:00 group, a flush ending at 10:50 joins it,
        /// and one ending at 11:00 opens a group at its own StartDate. A peek group ends at its
        /// latest channel's EndDate, or at DateTime.MinValue if the flush has no channels.
        /// </summary>
        protected void AddFlushTerminalData(Flush flush)
        {
            if (m_Current == null || flush.EndDate >= m_Current.EndDate)
            {
                if (flush.IsPeek)
                {
                    DateTime maxDate = DateTime.MinValue;
                    for (int i = 0; i < flush.Count; i++)
                    {
                        maxDate = flush[i].EndDate > maxDate ? flush[i].EndDate : maxDate;
                    }
                    m_Current = new ChannelGroup(flush.StartDate, maxDate);
                }
                else
                {
                    m_Current = new ChannelGroup(flush.StartDate, flush.StartDate + m_tsGroupTimeSpan);
                }
                m_lstChannelGroups.Add(m_Current);
            }

            m_Current.AddFlushChannels(flush);
        }

        [SerializeAttribute(Name = "ChannelGroup")]
        public class ChannelGroup
        {
            DateTime m_dtStartDate;
            DateTime m_dtEndDate;
            List<CalcChannelBag> m_lstChannels;

            public ChannelGroup(DateTime dtStartDate, DateTime dtEndDate)
            {
                m_dtStartDate = dtStartDate;
                m_dtEndDate = dtEndDate;
                m_lstChannels = new List<CalcChannelBag>();
            }

            [SerializeAttribute(Name = "StartDate")]
            public DateTime StartDate
            {
                get { return m_dtStartDate; }
                set { m_dtStartDate = value; }
            }

            [SerializeAttribute(Name = "EndDate")]
            public DateTime EndDate
            {
                get { return m_dtEndDate; }
                set { m_dtEndDate = value; }
            }

            [SerializeAttribute(Name = "Channels")]
            public CalcChannelBag[] Channels
            {
                get { return m_lstChannels.ToArray(); }
            }

            /// <summary>
            /// The first bag of each name is stored by reference. A later bag with that name
            /// replaces it with a new merged bag, which moves to the end of the list. Merges do not
            /// widen the group's own dates.
            /// </summary>
            public void AddFlushChannels(Flush flush)
            {
                {
                    for (int i = 0; i < flush.Count; i++)
                    {
                        CalcChannelBag cc = m_lstChannels.Find(ccNext => flush[i].Name == ccNext.Name);      
                        if (cc == null)
                        {
                            m_lstChannels.Add(flush[i]);
                        }
                        else
                        {
                            m_lstChannels.Add(cc.Merge(flush[i]));
                            m_lstChannels.Remove(cc);
                        }
                        
                        
                    }
                }
            }
        }
    }
}
