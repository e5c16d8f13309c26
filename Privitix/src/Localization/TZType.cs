/*
 * Immutable record of one time-zone type read from zone data: an abbreviation, an offset from UTC
 * in seconds and a DST flag.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Localization
{
    [Serialize]
    public struct TZType
    {
        private string m_strName;
        /// <summary>
        /// Seconds added to UTC to get local time, e.g. -18000 for five hours behind; TimeZone
        /// passes it to AddSeconds and TimeSpan.FromSeconds.
        /// </summary>
        private Int32 m_iOffset;
        /// <summary>
        /// A default instance has a null name, offset 0 and IsDST false.
        /// </summary>
        private Boolean m_bIsDST;

        public TZType(string strName, Int32 iOffset, Boolean bDST)
        {
            m_strName = strName;
            m_iOffset = iOffset;
            m_bIsDST = bDST;
        }

        [Serialize]
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        [Serialize]
        public Int32 Offset
        {
            get
            {
                return m_iOffset;
            }
        }

        [Serialize]
        public Boolean IsDST
        {
            get
            {
                return m_bIsDST;
            }
        }

        public override string ToString()
        {
            return string.Format("TzType:{0} offs={1} dst={2}", m_strName,m_iOffset,m_bIsDST);
        }
    }
}
