using System;
using Privitix.Threading;
using Privitix.Profiling;

namespace WelmeRel.Terminal.Profiler
{
    /// <summary>
    /// Log target that collects profiler output into a FlushList. The template and sort setters are
    /// not supported.
    /// </summary>
    public class TerminalProfilingTarget : ILogTarget
    {
        FlushList m_logData = new FlushList();

        static System.Threading.ReaderWriterLock m_rwLock = new System.Threading.ReaderWriterLock();

        public TerminalProfilingTarget()
        {
        }

        /// <summary>
        /// A copy is taken under the lock, so callers read it while the profiler keeps adding to
        /// or clearing the list.
        /// </summary>
        public FlushList FlushData 
        {
            get
            {
                using (TimedReaderWriterLock.ReaderLock(m_rwLock))
                {
                    return (FlushList)m_logData.Clone();
                }                    
            }
        }

        #region ILogTarget Members

        public string TemplateHeader
        {
            set { throw new NotSupportedException(); }
        }

        public string TemplateLabel
        {
            set { throw new NotSupportedException(); }
        }

        public string TemplateFooter
        {
            set { throw new NotSupportedException(); }
        }

        public string Sort
        {
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Regular prints first clear all pending peeks, then add the channel.
        /// </summary>
        public void Print(CalcChannel cc)
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock))
            {
                m_logData.Add(cc);
            }
        }

        public void PrintPeek(CalcChannel cc)
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock))
            {
                m_logData.Add(cc, true);
            }
        }

        public void Print(string strChannel, string strMessage)
        {

        }

        public void ClearTemporaryChannelData()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock))
            {
                m_logData.ClearPeeks();
            }
        }

        /// <summary>
        /// Pending profiler data is flushed before the list is cleared under the writer lock; the
        /// flush takes the lock through Print, so it runs outside it.
        /// </summary>
        public void Reset()
        {
            Privitix.Profiling.ProfilerManager.Flush();
            using (TimedReaderWriterLock.WriterLock(m_rwLock))
            {
                m_logData.Clear();
            }
        }

        #endregion
    }
}
