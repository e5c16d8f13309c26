/*
 * Converts between UTC and local time using tzfile-style data: ascending transition times in
 * seconds since 1970, a type index for each transition, and the types those indexes point to.
 * FindTZType maps an instant to the type in force by binary search. ToLocalTime and
 * ToUniversalTime add or subtract that type's offset and clamp results at the ends of the DateTime
 * range. The constructor picks the standard type that DisplayName shows by sampling the coming two
 * years, and a zone named UTC converts with offset zero.
 */
using System;
using Privitix.Serialization;
using NLog;

namespace Privitix.Localization
{
    [Serialize]
    public class TimeZone : ILocaleResource
    {
        /// <summary>
        /// Transition times count seconds from this instant.
        /// </summary>
        private static readonly DateTime DT_ERA = new DateTime(1970, 1, 1);
        private string m_strSubRegion;
        private string m_strRegion;
        private TZType m_tzNormal;
        /// <summary>
        /// Must be sorted ascending for Array.BinarySearch, and each entry pairs with the type
        /// index at the same position in m_arrTransTypes.
        /// </summary>
        private Int32[] m_arrTransTimes;
        private TZType[] m_arrTZ;
        /// <summary>
        /// Each byte is an index into m_arrTZ.
        /// </summary>
        private byte[] m_arrTransTypes;
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public TimeZone()
            : this("UTC", string.Empty, new Int32[0], new Byte[0], new TZType[0], new TZType())
        {}

        public TimeZone(string strSubRegion, string strRegion, Int32[] arrTransitionTimes, Byte[] arrTransitionTypes,
                        TZType[] arrTZ, TZType tzNormal)
        {
            m_strSubRegion = strSubRegion;
            m_strRegion = strRegion;
            m_arrTransTimes = arrTransitionTimes;
            m_arrTransTypes = arrTransitionTypes;
            m_arrTZ = arrTZ;
            m_tzNormal = tzNormal;

            //Sometimes we don't get zones marked with isDst = false, but still are not our norm.
            for (int i = 0; i < 9; i++)
            {
                // Samples now and every three months up to two years ahead, nine points, and takes
                // the first non-DST type as Normal. This runs after every field is set because
                // FindTZType reads them. If all samples are DST the passed tzNormal stays, and the
                // outcome depends on the clock at construction.
                TZType tz = FindTZType(DateTime.UtcNow.AddMonths(3*i));
                if (!tz.IsDST)
                {
                    m_tzNormal = tz;
                    return;
                }
            }
        }

        #region localeresource
        public bool EnableCache
        {
            get { return true; }
        }
        [Serialize]
        public string Name
        {
            get
            {
                // E.g. region Europe and sub-region Berlin give Europe/Berlin; an empty region
                // gives just the sub-region.
                return string.IsNullOrEmpty(Region) ? SubRegion : Region + "/" + SubRegion;
            }
        }
        [Serialize]
        public string DisplayName
        {
            get
            {
                TimeSpan ts = TimeSpan.FromSeconds(Normal.Offset);
                // Example: an offset of -16200 seconds is -4:30, giving a minus sign and (GMT
                // -04:30); zero gets no sign.
                string strSign = ts.TotalSeconds == 0 ? string.Empty : ts.TotalSeconds < 0 ? "-" : "+";
                int iHours = Math.Abs(ts.Hours);
                int iMin = Math.Abs(ts.Minutes);
                return string.Format("{0} (GMT {1}{2:00}:{3:00})", Name, strSign, iHours, iMin);
            }
        }
        #endregion

        #region properties
        [Serialize]
        public string SubRegion
        {
            get { return m_strSubRegion; }
        }

        [Serialize]
        public string Region
        {
            get { return m_strRegion; }
        }

        [Serialize]
        public TZType Normal
        {
            get { return m_tzNormal; }
        }

        [Serialize]
        public byte[] TransitionTypes
        {
            get { return m_arrTransTypes; }
        }

        [Serialize("tzTypes")]
        public TZType[] TZTypes
        {
            get { return m_arrTZ; }
        }

        [Serialize]
        public int[] TransitionTimes
        {
            get { return m_arrTransTimes; }
        }

        public double UTCOffset
        {
            // Offset in seconds at the current instant, so it changes across DST transitions.
            get { return GetUTCOffset(DateTime.UtcNow); }
        }
        #endregion
        #region public interface
        public double GetUTCOffset(DateTime dtUTC)
        {
            TZType tzt = FindTZType(dtUTC);
            return tzt.Offset;
        }

        public TZType GetTZType(DateTime dtUTC)
        {
            return FindTZType(dtUTC);
        }

        public DateTime ToLocalTime(DateTime dtUTC)
        {
            // A zone named UTC never shifts; the result is only marked Utc, still clamped by
            // CreateDate.
            if (Name == "UTC")
            {
                return CreateDate(dtUTC, 0, DateTimeKind.Utc);
            }
            else
            {
                // Local-kind input is taken as already converted and returned as is.
                if (dtUTC.Kind == DateTimeKind.Local)
                {
                    m_nlog.Info("DateTime {0} is already of local kind", dtUTC);
                    return dtUTC;
                }
                TZType tzt = FindTZType(dtUTC);

                // E.g. an offset of 3600 turns 10:00 UTC into 11:00 Local.
                return CreateDate(dtUTC, tzt.Offset, DateTimeKind.Local);
            }
        }

        public DateTime ToUniversalTime(DateTime dtLocal)
        {
            if (Name == "UTC")
            {
                return CreateDate(dtLocal, 0, DateTimeKind.Utc);
            }
            else
            {
                if (dtLocal.Kind == DateTimeKind.Utc)
                {
                    m_nlog.Info("DateTime {0} is already of universal kind", dtLocal);
                    return dtLocal;
                }
                // On the first or last day of the DateTime range the value is returned unshifted
                // and marked Utc, so no offset can step outside the range.
                if(dtLocal.Date == DateTime.MinValue.Date && dtLocal.TimeOfDay.Hours <= 12)
                {
                    return CreateDate(dtLocal, 0, DateTimeKind.Utc);
                }
                else if(dtLocal.Date == DateTime.MaxValue.Date && dtLocal.TimeOfDay.Hours >= 12)
                {
                    return CreateDate(dtLocal, 0, DateTimeKind.Utc);
                }
                // The local time is looked up as if it were UTC, which can land on the wrong side
                // of a transition by up to the offset.
                TZType tzt = FindTZType(dtLocal);
                /*
                We deal with dates that are DST but the current tz type points to the base the return false
                Need to find the correct TZType
                 */
                TZType tzt1 = FindTZType(dtLocal.AddHours(-12));
                // Probing 12 hours either way shows whether a transition lies near; the earlier
                // side is checked first and wins if both differ.
                TZType tzt2 = FindTZType(dtLocal.AddHours(12));
                int iOffset = tzt.Offset;
                if (tzt1.Offset != tzt.Offset)
                {
                    // Subtracting the earlier type's offset approximates the UTC instant, whose
                    // own type then supplies the offset.
                    DateTime dtNew = dtLocal.AddSeconds(-tzt1.Offset);
                    tzt1 = FindTZType(dtNew);
                    iOffset = tzt1.Offset;
                }
                else if (tzt2.Offset != tzt.Offset)
                {
                    DateTime dtNew = dtLocal.AddSeconds(-tzt2.Offset);
                    tzt2 = FindTZType(dtNew);
                    iOffset = tzt2.Offset;
                }

                // E.g. local 11:00 with offset 3600 gives 10:00 Utc.
                return CreateDate(dtLocal, -iOffset, DateTimeKind.Utc);
            }
        }

        private DateTime CreateDate(DateTime dt, int iOffset, DateTimeKind kind)
        {
            // Clamps to MinValue when the shift would go before midnight of the first day, e.g.
            // 00:30 with offset -3600 gives 1800 - 3600 < 0.
            if (dt.Date == DateTime.MinValue.Date && dt.Hour* 3600 + dt.Minute * 60 + dt.Second + iOffset < 0)
            {
                return DateTime.MinValue;
            }
            else if (dt.Date == DateTime.MaxValue.Date && 24 * 3600 - (dt.Hour* 3600 + dt.Minute * 60 + dt.Second) < iOffset)
            {
                return DateTime.MaxValue;
            }
            else
                return new DateTime(dt.AddSeconds(iOffset).Ticks, kind);
        }
        #endregion
        
        private TZType FindTZType(DateTime dtUTC)
        {
            // Normal is the answer when there are no transitions.
            TZType tzType = m_tzNormal;
            Int32 iTime;

            //Trick for supporting dates of millisecond precision
            TimeSpan tsd = dtUTC.Subtract(DT_ERA);
            tsd = new TimeSpan(tsd.Ticks);
            // The int cast truncates fractional seconds, so times within one second match the same
            // transition.
            iTime = (int)tsd.TotalSeconds;

            if (m_arrTransTimes.Length != 0)
            {
                // An exact hit returns the transition's index; a miss returns the complement of
                // the index of the next larger time.
                Int32 iRes = Array.BinarySearch(m_arrTransTimes, iTime);
                if (iRes < 0)
                {
                    // search returned negative int, this is the index of the
                    // next larger item converted to bitwise complement
                    Int32 iUpper = ~iRes;

                    // default to the first time type if we are at the lowest index
                    if (iUpper == 0)
                    {
                        // Before the first transition the first type is used, e.g. transitions at
                        // 100 and 200 with time 50 give ~0 and m_arrTZ[0].
                        tzType = m_arrTZ[0];
                    }
                    else if (iUpper > m_arrTransTypes.Length)
                    {
                        tzType = m_arrTZ[m_arrTransTypes[m_arrTransTypes.Length - 1]];
                    }
                    else
                    {
                        // Otherwise the preceding transition rules, e.g. time 150 gives iUpper 1
                        // and m_arrTransTypes[0], and time 250 gives iUpper 2 and the last
                        // transition's type.
                        tzType = m_arrTZ[m_arrTransTypes[iUpper - 1]];
                    }
                }
                else
                {
                    // A time exactly on a transition already uses that transition's new type.
                    tzType = m_arrTZ[m_arrTransTypes[iRes]];
                }

            }

            return tzType;
        }

        #region object overrides
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
