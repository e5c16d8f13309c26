namespace WelmeRel.Reporting.v3.Provider
{
    using System;

    /// <summary>
    /// Describes whether stored report data has to be recomputed, and from which point on.
    /// </summary>
    public class DirtyInfo
    {
        #region Public Constructors
            /// <summary>
            /// Initalizes a new instance of DirtyInfo class
            /// </summary>
        public DirtyInfo(DateTime dirtyFrom, bool bPeriodProcessed)
        {
            m_dtDirtyFrom = dirtyFrom;
            m_bPeriodProcessed = bPeriodProcessed; 
           
        }
        #endregion

        #region Public Properties
        /// <summary>
        ///  If data range is dirty
        /// </summary>
        /// <remarks>Points to the point from which data is invalid</remarks>
        public DateTime DirtyFrom
        {
            get
            {
                return m_dtDirtyFrom;
            }
        }

        /// <summary>
        /// Check if data is dirty
        /// </summary>
        public bool IsDataDirty
            {
                get
                {
                    // DateTime.MaxValue means "not dirty"; any earlier time marks data invalid
                    // from that time on.
                    return DirtyFrom < DateTime.MaxValue;
                }
            }
        /// <summary>
        /// Check if period has been processed
        /// </summary>
        public bool PeriodProcessed
        {
            get
            {
                return m_bPeriodProcessed;
            }
        }
        /// <summary>
        /// Returns no dirty flag
        /// </summary>
        public static DirtyInfo Empty
        {
            get
            {
                // A new instance is returned each time: not dirty, and the period processed.
                return new DirtyInfo(DateTime.MaxValue, true);
            }
        }

        /// <summary>
        /// Check if dirty
        /// </summary>
        public bool IsDirty
            {
            get
            {
                // Dirty also when the data is valid but the period has not been processed.
                return IsDataDirty || !PeriodProcessed;
            }
            }

        #endregion

        #region Private Members
        private DateTime m_dtDirtyFrom;
        private bool m_bPeriodProcessed;
        #endregion
    }
}
