/*
 * Provides a one-shot schedule trigger whose time is a user's device activity time or time stamp
 * plus IntervalS seconds. That time is loaded lazily from the user record on the first read of
 * TriggerTime and then cached, and triggers sort by it.
 */
using System;
using Privitix.Scheduling;

namespace WelmeRel.Online.Event
{
    [Serializable]
    public class DeviceTimeTrigger : IScheduleTrigger, IComparable<IScheduleTrigger>
    {
        private DateTime? m_dtTime = null;

        public DeviceTimeTrigger()
        {
        }

        public DeviceTimeTrigger(DateTime utcTime, int iIntervalS, int iUserID, string strDeviceTimeField)
        {
            m_dtTime = utcTime;
            this.UserID = iUserID;
            this.DeviceTimeField = strDeviceTimeField;
            this.IntervalS = iIntervalS;
        }

        #region IScheduleTrigger Members

        public IScheduleTrigger Next()
        {
            // The copy is built with DateTime.MinValue, which fills m_dtTime, so its TriggerTime
            // returns MinValue without loading the user.
            return new DeviceTimeTrigger(DateTime.MinValue, IntervalS, UserID, DeviceTimeField);
        }

        public DateTime TriggerTime
        {
            get
            {
                if (!m_dtTime.HasValue && this.UserID > 0)
                {
                    GateUser gateUser = new GateUser();
                    try
                    {

                        gateUser.LoadByID(this.UserID);

                        // "_DEVICE_ACTIVITY" selects the device activity time, and any other field
                        // name uses the user's time stamp. For example, a time of 10:00:00 with
                        // IntervalS 300 gives 10:05:00.
                        m_dtTime = DeviceTimeField == "_DEVICE_ACTIVITY" ? gateUser.DeviceActivity : gateUser.UtcTimeStamp;
                        m_dtTime = m_dtTime.Value.AddSeconds(IntervalS);
                    }
                    catch (Privitix.Directory.DAO.UserNotFoundException)
                    {
                        //just catch
                    }
                }

                // A user ID of zero or less, or a user that is not found, leaves MinValue. That
                // value is cached too, so the lookup is never retried.
                if (!m_dtTime.HasValue)
                    m_dtTime = DateTime.MinValue;

                return m_dtTime.Value;
            }
        }

        public bool Repeat
        {
            get { return false; }
        }

        #endregion
        public int UserID { get; set; }
        public string DeviceTimeField { get; set; }
        public int IntervalS { get; set; }


        #region IComparable<IScheduleTrigger> Members

        public int CompareTo(IScheduleTrigger other)
        {
            // Reading TriggerTime here may load either user's record, and a null other throws
            // NullReferenceException.
            return this.TriggerTime.CompareTo(other.TriggerTime);
        }

        #endregion
    }
}
