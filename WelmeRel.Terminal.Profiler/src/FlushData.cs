/*
 * Records profiler channel measurements in time windows called flushes, keeps about two days of
 * them, and converts them to and from NMEA sentences. A FlushList receives each CalcChannel and
 * either opens a new Flush or reuses its current one. That Flush wraps the channel as a
 * CalcChannelBag, whose LabelResultBag entries hold per-label counts and times. Same-label results
 * and whole bags are combined by summing times and counts and widening date ranges, and each rate
 * is computed on demand from a bag's date range, so each LabelResultBag needs its Parent set.
 * ToNmeaSentenceList and the response constructor share one sentence layout, so a change to one
 * must be matched in the other.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Profiling;
using Privitix.Nmea;

namespace WelmeRel.Terminal.Profiler
{
    /// <summary>
    /// Totals for one named channel over the range StartDate to EndDate, with one LabelResultBag
    /// per distinct label; TotalChannelTime and the results' times are in milliseconds.
    /// </summary>
    [SerializeAttribute(Name = "CalcChannel")]
    public class CalcChannelBag : ICloneable
    {
        string m_strName;
        int m_iTotalCount;
        DateTime m_dtStartDate;
        DateTime m_dtEndDate;

        /// <summary>
        /// Searches a fresh copy of the results and returns the first bag whose label is equal by
        /// ordinal, case-sensitive string comparison, or null when none matches.
        /// </summary>
        public LabelResultBag GetResultByLabel(string label)
        {
            foreach (LabelResultBag bag in Results)
            {
                if (bag.Label == label)
                    return bag;
            }
            return null;
        }

        /// <summary>
        /// Wraps each profiler result with this bag as Parent and passes it through AppendResult,
        /// so a label that repeats in the array is merged rather than stored twice.
        /// </summary>
        public void AppendResults(CalcChannel.LabelResult[] results)
        {
            for (int i = 0; i < results.Length; i++)
                AppendResult(new LabelResultBag(results[i], this));
        }

        /// <summary>
        /// Holds one bag per label as long as entries arrive through AppendResult; m_rwFlushLock
        /// guards the changes AppendResult makes.
        /// </summary>
        List<LabelResultBag> m_results = new List<LabelResultBag>();
        System.Threading.ReaderWriterLock m_rwFlushLock = new System.Threading.ReaderWriterLock();

        /// <summary>
        /// All times are in milliseconds. dtLastFlush becomes StartDate and dtCurrentFlush becomes
        /// EndDate.
        /// </summary>
        public CalcChannelBag(string strName, double dTotalChannelTime, int iTotalCount, DateTime dtLastFlush, DateTime dtCurrentFlush)
        {
            m_strName = strName;
            TotalChannelTime = dTotalChannelTime;
            m_dtStartDate = dtLastFlush;
            m_dtEndDate = dtCurrentFlush;
            m_iTotalCount = iTotalCount;
        }

        /// <summary>
        /// The range starts at the channel's CreatedDate, so a bag built by Flush.Add covers the
        /// time from the channel's creation up to that flush's EndDate; TotalChannelTime is
        /// converted from a TimeSpan to milliseconds.
        /// </summary>
        public CalcChannelBag(CalcChannel calcChannel, DateTime dtEndDate)
        {
            m_strName = calcChannel.Name;
            TotalChannelTime = calcChannel.TotalChannelTime.TotalMilliseconds;
            m_iTotalCount = calcChannel.TotalCount;
            m_dtStartDate = calcChannel.CreatedDate;
            m_dtEndDate = dtEndDate;
            AppendResults(calcChannel.Results);
        }

        [SerializeAttribute]
        public string Name
        {
            get { return m_strName; }
        }

        [SerializeAttribute]
        public double TotalChannelTime
        {
            get;
            set;
        }

        [SerializeAttribute]
        public LabelResultBag[] Results
        {
            get { return m_results.ToArray(); }
        }

        [SerializeAttribute]
        public double TimeUsage
        {
            // Fraction of the range spent in the channel: 1500 ms over a 60000 ms range gives
            // 0.025. When StartDate equals EndDate the double division yields Infinity or NaN
            // rather than throwing.
            get { return TotalChannelTime / ChannelLifeTime; }
        }

        [SerializeAttribute]
        public double ChannelLifeTime
        {
            get { return (m_dtEndDate - m_dtStartDate).TotalMilliseconds; }
        }

        [SerializeAttribute]
        public int TotalCount
        {
            get { return m_iTotalCount; }
            set{m_iTotalCount = value;}
        }

        [SerializeAttribute]
        public double TotalCountPerMinute
        {
            // Divides by the range in minutes: 120 calls over 30000 ms gives 120 / 0.5 = 240 per
            // minute. The int count is converted to double, so nothing is truncated.
            get { return m_iTotalCount / (ChannelLifeTime/(1000 * 60)); }//per minute
        }
        #region ICloneable Members

        /// <summary>
        /// Each result is cloned, but LabelResultBag.Clone keeps the original Parent, so the copied
        /// results still point at this bag rather than at the clone.
        /// </summary>
        public object Clone()
        {
            CalcChannelBag clone = new CalcChannelBag(Name, TotalChannelTime, TotalCount, m_dtStartDate, m_dtEndDate);
            
            for (int i = 0; i < m_results.Count; i++)
            {
                clone.m_results.Add((CalcChannelBag.LabelResultBag)m_results[i].Clone());
            }

            return clone;
        }

        #endregion

        [SerializeAttribute]
        public DateTime StartDate { 
            get {
                return m_dtStartDate;
            } set {
                 m_dtStartDate = value;
            }
        }
        
        [SerializeAttribute]
        public DateTime EndDate { 
            get { 
                return m_dtEndDate;
            } set {
                 m_dtEndDate = value;
            }        
        }

        /// <summary>
        /// Instance form of the static Merge; neither input is changed, because labels are cloned
        /// before they are combined.
        /// </summary>
        internal CalcChannelBag Merge(CalcChannelBag calcChannelBag)
        {
            return CalcChannelBag.Merge(this, calcChannelBag);
        }

        /// <summary>
        /// The name is taken from cc1 only. Times and counts are summed, and the date range becomes
        /// the union of the two ranges. Labels found in both inputs are merged by AppendResult. Every
        /// result takes the merged bag as its Parent, so its rates use the merged range.
        /// </summary>
        public static CalcChannelBag Merge(CalcChannelBag cc1, CalcChannelBag cc2)
        {
            // The union includes any gap between the two ranges: 10:00-10:05 and 10:30-10:35 give
            // 10:00-10:35, so the merged rates are spread across the gap as well.
            DateTime dtStart = cc1.StartDate < cc2.StartDate ? cc1.StartDate : cc2.StartDate;
            DateTime dtEnd = cc1.EndDate > cc2.EndDate ? cc1.EndDate : cc2.EndDate; 
            CalcChannelBag clone = new CalcChannelBag(cc1.Name, cc1.TotalChannelTime + cc2.TotalChannelTime, cc1.TotalCount + cc2.TotalCount, dtStart, dtEnd);


            //append labels
            foreach (var lb1 in cc1.Results)
            {
                clone.AppendResult((LabelResultBag)lb1.Clone());
            }
            foreach (var lb2 in cc2.Results)
            {
                clone.AppendResult((LabelResultBag)lb2.Clone());
            }
            // Clones keep their source bag as Parent, and a merged label keeps the Parent of its
            // first input; without this loop, CountPerMinute and Usage would divide by cc1's or
            // cc2's lifetime.
            foreach (var lb in clone.m_results)
                lb.Parent = clone;

            return clone;
        }

        /// <summary>
        /// Under the writer lock, a result whose label is already present replaces the existing
        /// entry with a new merged one that keeps the existing entry's Parent. The merged entry
        /// goes to the end, so list order follows the last update rather than first arrival.
        /// </summary>
        public void AppendResult(LabelResultBag labelResultBag)
        {
            using (Privitix.Threading.TimedReaderWriterLock.WriterLock(m_rwFlushLock))
            {
                LabelResultBag bag = m_results.Find(r => r.Label == labelResultBag.Label);
                if (bag != null)
                {
                    // Remove matches the old entry by reference, so adding the merged object first
                    // leaves that object in place.
                    m_results.Add(bag.Merge(labelResultBag));
                    m_results.Remove(bag);
                }
                else
                    m_results.Add(labelResultBag);
            }
        }

        /// <summary>
        /// Each entry is merged by label as in AppendResult; the bags are stored as given, with
        /// whatever Parent they already carry.
        /// </summary>
        internal void AppendResults(LabelResultBag[] labelResultBag)
        {
            for (int i = 0; i < labelResultBag.Length; i++)
                AppendResult(labelResultBag[i]);
        }

        /// <summary>
        /// Totals for one label: call count, summed Time, longest single MaxTime, summed
        /// LabelLifeTime (all times in milliseconds) and the latest timestamp. Its rates use the
        /// Parent bag's range, so Parent must be set before they are read.
        /// </summary>
        [SerializeAttribute(Name = "LabelResult")]
        public class LabelResultBag : ICloneable
        {
            string m_strLabel;
            int m_iCount;
            CalcChannelBag m_parent;


            public LabelResultBag(CalcChannel.LabelResult labelResult, CalcChannelBag parent) : 
                this(labelResult.Label, labelResult.Count, labelResult.Time, labelResult.MaxTime, labelResult.LabelLifeTime, labelResult.LastTimeStamp, parent)
            {
                
            }
            
            /// <summary>
            /// TimeSpan values are converted to milliseconds, and the constructor chain ends in the
            /// double overload.
            /// </summary>
            public LabelResultBag(string strLabel, int iCount, TimeSpan tsTime, TimeSpan tsMaxTime, TimeSpan tsLabelLifeTime, DateTime dtLastTimeStamp, CalcChannelBag parent) :
                this(strLabel, iCount, tsTime.TotalMilliseconds, tsMaxTime.TotalMilliseconds, tsLabelLifeTime.TotalMilliseconds, dtLastTimeStamp, parent)
            {

            }

            public LabelResultBag(string strLabel, int iCount, double dTime, double dMaxTime, double dLabelLifeTime, DateTime dtLastTimeStamp, CalcChannelBag parent)
            {
                m_strLabel = strLabel;
                m_iCount = iCount;
                Time = dTime;
                MaxTime = dMaxTime;
                LabelLifeTime = dLabelLifeTime;
                m_parent = parent;
                LastTimeStamp = dtLastTimeStamp;
            }

            public CalcChannelBag Parent
            {
                get { return m_parent; }
                set { m_parent = value; }
            }

            [SerializeAttribute]
            public string Label
            {
                get { return m_strLabel; }
            }

            [SerializeAttribute]
            public int Count
            {
                get { return m_iCount; }
                set { m_iCount = value; }
            }

            [SerializeAttribute]
            public double Time
            {
                get;
                set;
            }

            [SerializeAttribute]
            public double MaxTime
            {
                get;
                set;
            }

            [SerializeAttribute]
            public double AvgTime
            {
                // Divides ticks with integer division, so the average is truncated to 100 ns: Time
                // 100 ms over Count 3 is 1,000,000 / 3 = 333,333 ticks, or 33.3333 ms. A Count of
                // zero throws DivideByZeroException.
                get { TimeSpan ts = TimeSpan.FromMilliseconds(Time); ts = new TimeSpan(ts.Ticks / this.Count); return ts.TotalMilliseconds; }
            }

            [SerializeAttribute]
            public double CountPerMinute
            {
                // Uses the parent's range, not LabelLifeTime: 30 calls in a parent range of 120000
                // ms gives 30 / 2 = 15 per minute. A null Parent throws NullReferenceException.
                get { return Count / ((Parent.ChannelLifeTime) / ( 1000 * 60 ) ); }//per minute
            }

            [SerializeAttribute]
            public double Usage
            {
                // Share of the parent's range spent in this label: Time 600 ms over a 60000 ms
                // range gives 0.01.
                get { return Time / Parent.ChannelLifeTime; }
            }

            [SerializeAttribute]
            public double LabelLifeTime
            {
                get;
                set;
            }

            [SerializeAttribute]
            public DateTime LastTimeStamp
            {
                get; set;
            }

            #region ICloneable Members

            /// <summary>
            /// The copy shares Parent with the original; CalcChannelBag.Merge reassigns it
            /// afterwards.
            /// </summary>
            public object Clone()
            {
                return new LabelResultBag(Label, Count, Time, MaxTime, LabelLifeTime, LastTimeStamp, Parent);
            }

            #endregion

            internal LabelResultBag Merge(LabelResultBag labelResultBag)
            {
                return Merge(this, labelResultBag);
            }

            /// <summary>
            /// Count, Time and LabelLifeTime are summed, MaxTime and LastTimeStamp take the larger
            /// value, and Label and Parent come from the first argument. For example, counts 3 and
            /// 5 with MaxTime 40 and 25 ms give count 8 and MaxTime 40. The second label is not
            /// compared; AppendResult calls this only for equal labels.
            /// </summary>
            LabelResultBag Merge(LabelResultBag labelResultBag_1, LabelResultBag labelResultBag_2)
            {
                double dMaxTime = labelResultBag_1.MaxTime > labelResultBag_2.MaxTime ? labelResultBag_1.MaxTime : labelResultBag_2.MaxTime;
                DateTime dtTimeStamp = labelResultBag_1.LastTimeStamp > labelResultBag_2.LastTimeStamp ? labelResultBag_1.LastTimeStamp : labelResultBag_2.LastTimeStamp;
                return new LabelResultBag(labelResultBag_1.Label, labelResultBag_1.Count + labelResultBag_2.Count, labelResultBag_1.Time + labelResultBag_2.Time, dMaxTime, labelResultBag_1.LabelLifeTime + labelResultBag_2.LabelLifeTime, dtTimeStamp, labelResultBag_1.Parent);
            }

        }


    }

    /// <summary>
    /// One time window of channel bags whose range grows to cover each bag added. IsPeek marks a
    /// window filled through the peek path of FlushList.Add; such windows use a one-second
    /// Threshold and are dropped by FlushList.ClearPeeks.
    /// </summary>
    [SerializeAttribute(Name = "Flush")]
    public class Flush : IComparable, ICloneable
    {
        List<CalcChannelBag> m_Channels = new List<CalcChannelBag>();
        System.Threading.ReaderWriterLock m_rwFlushLock = new System.Threading.ReaderWriterLock();
        bool m_bIsPeek;

        /// <summary>
        /// The end is the current UTC time, so a flush opened by FlushList has EndDate equal to its
        /// creation time. Bags added later through Add(CalcChannel) end at that same time and do
        /// not move it.
        /// </summary>
        public Flush(DateTime startDate, bool bIsPeek)
            : this(startDate, DateTime.UtcNow, bIsPeek)
        {
           
        }

        public Flush(DateTime startDate, DateTime endDate, bool bIsPeek)
        {
            StartDate = startDate;
            EndDate = endDate;
            m_bIsPeek = bIsPeek;
        }

        public bool IsPeek
        {
            get { return m_bIsPeek; }
        }

        public CalcChannelBag this[int index]
        {
            get
            {
                return m_Channels[index];
            }
        }

        /// <summary>
        /// How old EndDate may get before FlushList opens a new flush: one second for a peek,
        /// otherwise a tenth of the flush's span. A regular flush from 10:00 to 10:10 therefore
        /// gets a one-minute threshold.
        /// </summary>
        public TimeSpan Threshold
        {
            get
            {
                if (IsPeek)
                    return System.TimeSpan.FromSeconds(1);//a peek which is per second
                else
                    return System.TimeSpan.FromMilliseconds((EndDate - StartDate).TotalMilliseconds / 10);
            }
        }

        [SerializeAttribute(Name = "StartDate")]
        public DateTime StartDate
        {
            get;
            set;
        }

        [SerializeAttribute(Name = "EndDate")]
        public DateTime EndDate
        {
            get;
            set;
        }

        [SerializeAttribute(Name = "Items")]
        public List<CalcChannelBag> Channels
        {
            get { return m_Channels; }
        }

        public TimeSpan FlushTimeSpan
        {
            get { return EndDate - StartDate; }
        }

        public int Count
        {
            get { return m_Channels.Count; }
        }

        /// <summary>
        /// Widens StartDate and EndDate so the flush covers the bag; the bag itself is stored by
        /// reference.
        /// </summary>
        public void Add(CalcChannelBag ccBag)
        {
            try
            {
                m_Channels.Add(ccBag);
                if (ccBag.EndDate > EndDate)
                    EndDate = ccBag.EndDate;
                if (ccBag.StartDate < StartDate)
                    StartDate = ccBag.StartDate;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Add(CalcChannel cc)
        {
            // The bag runs from the channel's CreatedDate to this flush's EndDate, so a channel
            // created before StartDate pulls StartDate back to that creation date.
            CalcChannelBag ccBag = new CalcChannelBag(cc, this.EndDate);//since this flush period, the demanded time
            this.Add(ccBag);
        }

        #region IComparable Members

        /// <summary>
        /// Orders by StartDate only, and flushes with equal starts compare equal. An argument that
        /// is not a Flush throws InvalidCastException, and null throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            Flush flush = (Flush)obj;
            if (this.StartDate == flush.StartDate)
                return 0;
            return this.StartDate > flush.StartDate ? 1 : -1;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Channels are cloned one by one through Add, which leaves the copied range unchanged
        /// because each clone already lies inside it.
        /// </summary>
        public object Clone()
        {
            Flush flush = new Flush(StartDate, EndDate, IsPeek);
            for (int i = 0; i < Count; i++)
                flush.Add((CalcChannelBag)this[i].Clone());
            return flush;
        }

        #endregion
    }

    /// <summary>
    /// List of flushes with one current flush that receives new channels; flushes older than two
    /// days are dropped each time a new flush follows an existing one.
    /// </summary>
    [SerializeAttribute(Name = "FlushList")]
    public class FlushList : ICloneable
    {
        List<Flush> m_lstFlush = new List<Flush>();
        static System.Threading.ReaderWriterLock m_rwFlushLock = new System.Threading.ReaderWriterLock();
        /// <summary>
        /// The flush that Add puts channels into; it is null before the first Add, after Clear, and
        /// after ClearPeeks leaves no flushes.
        /// </summary>
        Flush m_Current = null;
        /// <summary>
        /// Start of the first flush after a Clear: MinValue means the first channel's CreatedDate
        /// is used instead; otherwise it holds the time Clear ran.
        /// </summary>
        DateTime m_dtMinDate = DateTime.MinValue;
        readonly TimeSpan m_tsSpanOfDataToStore = TimeSpan.FromDays(2);
        
        public FlushList(){}

        /// <summary>
        /// Rebuilds the list from the reply of _TerminalProfileFlushItems, whose sentences are the
        /// ones ToNmeaSentenceList writes: a count before each group of rows, then the rows of the
        /// flushes, of the channels per flush and of the results per channel.
        /// </summary>
        public FlushList(Privitix.Nmea.Command.GenericCmd response)
        {
            int iIndex = 0;
            Sentence sentence;
            // The rows follow the reply sentence (and its route, if any), starting at FlushCount.
            while ((sentence = response.ToSentence(iIndex)) != null && !(FRVAL.IsFRVAL(sentence) && new FRVAL(sentence).IsName("FlushCount")))
                iIndex++;
            // Without a FlushCount sentence the list stays empty.
            if (sentence == null)
                return;

            // Each count is read first, and then exactly that many rows are consumed in order. A
            // field that is not a valid number or boolean makes its Parse call throw, which ends
            // the constructor.
            int iFlushCount = int.Parse(new FRVAL(response.ToSentence(iIndex++)).Value);
            for (int i = 0; i < iFlushCount; i++)
            {
                FRROW flushRow = new FRROW(response.ToSentence(iIndex++));
                // Dates travel as tick counts and are rebuilt as UTC values.
                Flush flush = new Flush(new DateTime(long.Parse(flushRow.GetField(0)), DateTimeKind.Utc), new DateTime(long.Parse(flushRow.GetField(1)), DateTimeKind.Utc), bool.Parse(flushRow.GetField(2)));

                int iChannelCount = int.Parse(new FRVAL(response.ToSentence(iIndex++)).Value);
                for (int ii = 0; ii < iChannelCount; ii++)
                {
                    FRROW channelRow = new FRROW(response.ToSentence(iIndex++));
                    CalcChannelBag channel = new CalcChannelBag(channelRow.GetField(0), double.Parse(channelRow.GetField(1)), int.Parse(channelRow.GetField(2)),
                        new DateTime(long.Parse(channelRow.GetField(3)), DateTimeKind.Utc), new DateTime(long.Parse(channelRow.GetField(4)), DateTimeKind.Utc));

                    int iResultCount = int.Parse(new FRVAL(response.ToSentence(iIndex++)).Value);
                    for (int iii = 0; iii < iResultCount; iii++)
                    {
                        FRROW resultRow = new FRROW(response.ToSentence(iIndex++));
                        // LastTimeStamp is read back from text with DateTime.Parse, unlike the
                        // other dates, which are ticks. The channel is passed as Parent so the
                        // result's rates use the channel's range.
                        channel.AppendResult(new CalcChannelBag.LabelResultBag(resultRow.GetField(0), int.Parse(resultRow.GetField(1)), double.Parse(resultRow.GetField(2)),
                            double.Parse(resultRow.GetField(3)), double.Parse(resultRow.GetField(4)), DateTime.Parse(resultRow.GetField(5)), channel));
                    }
                    // Adding the channel widens the flush to cover the channel's dates.
                    flush.Add(channel);
                }
                m_lstFlush.Add(flush);
            }
        }

        /// <summary>
        /// Drops each flush whose StartDate is more than two days before now, the current one
        /// included if it is that old; m_Current itself is not changed here.
        /// </summary>
        void RemoveOldData()
        {
            DateTime dtNow = DateTime.UtcNow;
            m_lstFlush.RemoveAll(f => dtNow - f.StartDate > m_tsSpanOfDataToStore);
        }

        public Flush this[int index]
        {
            get
            {
                return m_lstFlush[index];
            }
        }

        [SerializeAttribute(Name = "Items")]
        public Flush[] Items
        {
            get { return m_lstFlush.ToArray(); }
        }

        public int Count
        {
            get { return m_lstFlush.Count; }
        }

        /// <summary>
        /// Writes FlushCount, then for each flush a row of start ticks, end ticks and IsPeek, then
        /// its ChannelCount. For each channel it writes a row of name, total time, count, start
        /// ticks and end ticks, then its ResultCount and one row per result. One flush with one
        /// channel holding two labels gives 7 sentences. The FlushList(GenericCmd) constructor
        /// reads this same order.
        /// </summary>
        public List<Sentence> ToNmeaSentenceList()
        {
            List<Sentence> lstNmeaSentences = new List<Sentence>();
            object[] values;
            CalcChannelBag cc = null;

            lstNmeaSentences.Add(new FRVAL("FlushCount", this.Count).ToSentence());
            for (int i = 0; i < this.Count; i++)
            {
                values = new object[] { this[i].StartDate.Ticks, this[i].EndDate.Ticks, this[i].IsPeek };
                lstNmeaSentences.Add(new FRROW(values).ToSentence());

                lstNmeaSentences.Add(new FRVAL("ChannelCount", this[i].Count).ToSentence());
                for (int ii = 0; ii < this[i].Count; ii++)
                {
                    cc = this[i][ii];
                    values = new object[] { cc.Name, cc.TotalChannelTime, cc.TotalCount, cc.StartDate.Ticks, cc.EndDate.Ticks } ;
                    lstNmeaSentences.Add(new FRROW(values).ToSentence());

                    lstNmeaSentences.Add(new FRVAL("ResultCount", cc.Results.Length).ToSentence());
                    // Results returns a new array on each access, so every read of cc.Results in
                    // this loop copies the result list.
                    for (int iii = 0; iii < cc.Results.Length; iii++)
                    {
                        values = new object[] { cc.Results[iii].Label, cc.Results[iii].Count, cc.Results[iii].Time, cc.Results[iii].MaxTime, cc.Results[iii].LabelLifeTime, cc.Results[iii].LastTimeStamp };
                        lstNmeaSentences.Add(new FRROW(values).ToSentence());
                    }
                }
            }
            return lstNmeaSentences;
        }

        public void Add(CalcChannel cc, bool bIsPeek)
        {
            // A regular channel first removes all peek flushes, which also moves m_Current back to
            // the last regular flush, so regular data continues the regular sequence.
            if (!bIsPeek)
            {
                ClearPeeks();//if a new calc-channel is comming, it indicates that the previous peeks are overdue and should be deleted
            }

            DateTime dtNow = DateTime.UtcNow;
            // A new flush is opened when none exists, when the current one is of the other kind
            // (peek or regular) or when it is older than its Threshold. Otherwise the channel joins
            // the current flush.
            if (m_Current == null || m_Current.IsPeek != bIsPeek || dtNow - m_Current.EndDate >= m_Current.Threshold)
            {
                // The new flush starts at the previous flush's EndDate, so consecutive flushes
                // leave no gap. For example, if a regular flush spanning 10:00-10:10 was created
                // at 10:10, a channel at 10:10:30 joins it, while one at 10:11:00 opens a new
                // flush from 10:10 to 10:11.
                if (m_Current != null)//if created
                {
                    RemoveOldData();//we first delete all overdue flushes

                    //append a new flush ended with Now
                    m_Current = new Flush(m_Current.EndDate, bIsPeek);
                }
                else
                {
                    // The first flush starts at the channel's creation date, or at the time of the
                    // last Clear if one ran.
                    if (m_dtMinDate == DateTime.MinValue)
                    {
                        m_Current = new Flush(cc.CreatedDate, bIsPeek);
                    }
                    else
                    {
                        m_Current = new Flush(m_dtMinDate, bIsPeek);
                    }
                    
                }

                m_lstFlush.Add(m_Current);
            }

            // The bag added here ends at the current flush's EndDate, not at the present time.
            m_Current.Add(cc);
        }

        public void Add(CalcChannel cc)
        {
            Add(cc, false);
        }

        /// <summary>
        /// Besides dropping every flush, stores now in m_dtMinDate so the next flush starts at the
        /// clear time instead of at the first channel's CreatedDate.
        /// </summary>
        public void Clear()
        {
            m_lstFlush.Clear();
            if (m_lstFlush.Count == 0)
            {
                m_Current = null;
                m_dtMinDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Peeks are always the last flushes, so m_Current goes back to the last flush that remains,
        /// the one that was current before the peeks.
        /// </summary>
        public void ClearPeeks()
        {
            m_lstFlush.RemoveAll(f => f.IsPeek);
            // When nothing remains, m_dtMinDate goes back to MinValue, so the next first flush
            // starts at the channel's CreatedDate even after an earlier Clear.
            if (m_lstFlush.Count == 0)
            {
                m_Current = null;
                m_dtMinDate = DateTime.MinValue;
            }
            else
            {
                m_Current = m_lstFlush[m_lstFlush.Count - 1];
            }
        }

        /// <summary>
        /// Sorts ascending by StartDate, the same order as Flush.CompareTo; List.Sort is not
        /// stable, so flushes with equal starts may change places.
        /// </summary>
        public void Sort()
        {
            Sort(delegate(Flush left, Flush right)
               {
                   return left.StartDate > right.StartDate ? 1 : left.StartDate == right.StartDate ? 0 : -1;
               });
        }

        public void Sort(Comparison<Flush> comparison)
        {
            m_lstFlush.Sort(comparison);
        }

        #region ICloneable Members

        /// <summary>
        /// Only the flushes are deep-copied: the clone's current flush is null and its m_dtMinDate
        /// is MinValue, so Add on the clone opens a new flush rather than continuing the last
        /// copied one.
        /// </summary>
        public object Clone()
        {
            FlushList clone = new FlushList();
            foreach (var v in m_lstFlush)
            {
                clone.m_lstFlush.Add((Flush)v.Clone());
            }
            return clone;
        }

        #endregion
    }
}
