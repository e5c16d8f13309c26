/*
 * Accumulates the distance travelled over the rows of a report period, reading each row's
 * GateMessage and the user behind it through the resolver. The user's odometer type picks the
 * source: differences of an accumulated odometer, per-message odometer deltas, or, while no
 * odometer value has been used, the distance between successive valid track positions. Peek and
 * Flush return the total scaled by the user's odometer distance factor when one is found, and
 * Flush sets the total back to zero. SaveState and RestoreState carry the total, the last odometer
 * reading and the last valid position so a paused run can continue.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online ;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Message;
using Privitix.Geo;
using WelmeRel.Online.Directory;


namespace   WelmeRel.Reporting.v3.Provider
   {
    public abstract class DistanceColumn : ComputedColumn
    {
        #region Private & Protected Fields
        private DataField m_dfGM = new DataField("GateMessage", typeof(GateMessage));
        private DataField m_dfGateUser = new DataField("GateUser", typeof(GateUser));

        /// <summary>
        /// Looked up only for driver users; when it resolves to a GateUser, that user's odometer
        /// settings are used instead of the driver's.
        /// </summary>
        private DataField m_dfParentGateUser = new DataField("ChildGateUser", typeof(GateUser));
        private Position m_posLastValid = null;
        
        private GateUser m_guLast = null;
        
        /// <summary>
        /// Last valid track point that arrived with a delta odometer record; used for the speed
        /// check and to fill in negative deltas.
        /// </summary>
        private TrackPoint m_tpLastTPwithOdo = null; 
        /// <summary>
        /// Running total before any distance factor; protected so subclasses can read or change it.
        /// </summary>
        protected double m_dblDistance = 0;
        /// <summary>
        /// The last two accumulated odometer readings, used to spot resets and readings that jump
        /// back after a dip.
        /// </summary>
        private double m_dblLastValue = 0; 
        private double m_dblSecondLastValue = 0;
        /// <summary>
        /// Once any usable odometer value is seen it stays true until Reset, and position distances
        /// are no longer added.
        /// </summary>
        private bool m_bUseOdometer = false;
        private bool m_bOdometerChecked = false;
        private Odometer m_odometer = null;


        #endregion

        #region Constructors
        public DistanceColumn()
        {
        }

        public DistanceColumn(string strName, string strDescription, DataField field) :
            base(strName, strDescription, field)
        {
        }

        #endregion

        #region Column

        public override Type[] InputTypes
        {
            get
            {
                return new Type[] { typeof(double) };
            }

        }

        public override Type OutputType
        {
            get
            {
                return typeof(double);
            }
        }

        protected override void DoEval(DataFieldResolver fncItemValueProvider)
        {
            OdometerType odomType = OdometerType.GpsDistance;
            GateMessage record = fncItemValueProvider(m_dfGM) as GateMessage;
            m_guLast = fncItemValueProvider(m_dfGateUser) as GateUser;
            bool trustOdometer = false;

            if (record == null)
            {
            }
            else
            {

                bool bIsDuplicate;
                // For a driver, the odometer type and trust flag come from the ChildGateUser field
                // when it resolves, else from the driver; other users supply their own; with no
                // user the defaults are GPS distance and no trust.
                if (m_guLast != null && m_guLast.IsDriver)
                {
                    GateUser guVehicle = fncItemValueProvider(m_dfParentGateUser) as GateUser;
                    if (guVehicle != null)
                    {
                        odomType = guVehicle.OdometerType;
                        trustOdometer = guVehicle.TrustOdometerInFatPoint;
                    }
                    else if (m_guLast != null)
                    {
                        odomType = m_guLast.OdometerType;
                        trustOdometer = m_guLast.TrustOdometerInFatPoint;
                    }
                }
                else if (m_guLast != null)
                {
                    odomType = m_guLast.OdometerType;
                    trustOdometer = m_guLast.TrustOdometerInFatPoint;
                }

                // A row is a duplicate when its position equals the last valid position;
                // duplicates add no odometer distance unless the user trusts the odometer.
                bIsDuplicate = (m_posLastValid != null) && (record.TrackPoint != null) && m_posLastValid.Equals(record.TrackPoint.Position);

                if (odomType == OdometerType.OdometerAcc)
                {
                    // A result that is not a boxed double counts as missing and leaves this row
                    // out of the odometer sum.
                    double? odomAcc = fncItemValueProvider(new DataField("OdometerAcc", typeof(GateMessageRecord))) as double?;
                    if (odomAcc != null)
                    {
                        double  odometer = odomAcc.Value ;
                        // Zero or negative readings are ignored entirely and do not move the
                        // stored readings.
                        if (odometer > 0)
                        {
                            m_bUseOdometer = true;
                            // Readings 1000, 1010, 1025 add 10 then 15. A first reading, one lower
                            // than the last (a reset), or one back at or above the second-to-last
                            // after a dip adds nothing, e.g. 1000, 990, 1005 adds nothing for 990
                            // or for 1005.
                            if (bIsDuplicate && !trustOdometer)
                                ; // Do not update distance if it is an exact duplicate.
                            else if (m_dblLastValue == 0 // First occurrence of CurrentOdometer.
                                || (m_dblLastValue > odometer) // The odometer has been reset since last time.
                                || (m_dblLastValue < m_dblSecondLastValue && odometer >= m_dblSecondLastValue))
                            {
                            }
                            else
                            {
                                // Distances are based on the difference of the accumulated odometer.
                                m_dblDistance += odometer - m_dblLastValue;
                            }

                            // The readings shift even for duplicates and skipped readings, so the
                            // next difference is taken from this reading.
                            m_dblSecondLastValue = m_dblLastValue;
                            m_dblLastValue = odometer;
                        }
                    }
                }
                else if (odomType == OdometerType.DeltaOdometer)
                {
                    if (bIsDuplicate && !trustOdometer)
                        ; // Do not update distance if it is an exact duplicate.
                    else
                    {
                        GateMessageRecord messageRecord = record.GetRecord("Odometer");

                        TrackPoint trkPoint = record.TrackPoint;
                        if (messageRecord != null)
                        {
                            // The record's data is unboxed as a double, so it must hold one. A
                            // negative delta counts as no reading: it becomes the straight
                            // distance from the last point with an odometer record, or 0, and does
                            // not switch on odometer use.
                            double distance = (double)messageRecord.RecordData.Data;
                            if (distance < 0)
                            {
                                if (m_tpLastTPwithOdo != null && trkPoint != null && trkPoint.Valid)
                                {
                                    distance = m_tpLastTPwithOdo.Position.Distance(trkPoint.Position);
                                }
                                else
                                {
                                    distance = 0;
                                }
                            }
                            else
                            {
                                m_bUseOdometer = true;
                            }

                            // Here we limit the speed to 100 m/s.
                            if (m_tpLastTPwithOdo != null && trkPoint != null && trkPoint.Valid && distance > 0)
                            {
                                // Speed check: a delta of 3000 over 20 seconds is 150 per second,
                                // above 100, so the straight distance between the two points is
                                // used instead; equal timestamps skip the check.
                                double diff_sec = (trkPoint.UTC - m_tpLastTPwithOdo.UTC).TotalSeconds;

                                if (diff_sec != 0 && distance / diff_sec > 100)
                                    distance = m_tpLastTPwithOdo.Position.Distance(trkPoint.Position);
                            }

                            // Only valid points become the new reference, so an invalid point
                            // leaves the last good one in place for the next delta.
                            if (trkPoint != null && trkPoint.Valid)
                                m_tpLastTPwithOdo = trkPoint;

                            m_dblDistance += distance;
                        }
                    }
                }
                // Position distance is the fallback while no odometer value has been used; it
                // needs a previous valid position and a valid current point.
                if (!m_bUseOdometer && m_posLastValid != null && record.TrackPoint != null && record.TrackPoint.Valid)
                {
                    m_dblDistance += m_posLastValid.Distance(record.TrackPoint.Position);
                }

                if (record.TrackPoint != null && record.TrackPoint.Valid)
                {
                    // Updated after the distance is added, so the next row measures from this
                    // point; invalid points are skipped.
                    m_posLastValid = record.TrackPoint.Position;
                }
            }
        }

        public override object Peek()
        {
            return m_GetValue();
        }
        public override object Flush()
        {
            double value = m_GetValue();
            // Only the total is cleared; the last readings and position stay, so the next period
            // continues from where this one ended.
            m_dblDistance = 0;

            return value;
        }


        private double m_GetValue()
        {
            double value = m_dblDistance;

            // The odometer accumulator is looked up once per Reset, and only after a user has been
            // seen; e.g. a total of 1000 with a factor of 1.02 gives 1020, and without an Odometer
            // the raw total is returned.
            if (!m_bOdometerChecked && m_guLast != null && m_odometer == null)
            {
                m_bOdometerChecked = true;

                AccumulatorReader reader = new AccumulatorReader();
                List<Accumulator> lst = new List<Accumulator>(reader.GetByUserID(m_guLast.ID));
                m_odometer = lst.Find(delegate(Accumulator acc) { return acc is Odometer; }) as Odometer;
            }

            if (m_odometer != null)
            {
                value = m_dblDistance * m_odometer.DistanceFactor;
            }

            return value;
        }


        public override void Reset()
        {
            // Clears the cached odometer and its checked flag too, so the next read looks it up
            // again.
            m_posLastValid = null;
            m_guLast = null;
             m_dblDistance = 0;
             m_dblLastValue = 0;
             m_dblSecondLastValue = 0;
             m_bUseOdometer = false;
             m_bOdometerChecked = false;
             m_odometer = null;
             m_tpLastTPwithOdo = null;
        }

        public override object SaveState()
        {
            // Layout read back by RestoreState: a bool marker, a fixed 0, the last odometer
            // reading, the total, then longitude and latitude, with 0 and 0 for no position; the
            // second-to-last reading is not included.
            return new object[] { false, 0d, m_dblLastValue, m_dblDistance, m_posLastValid != null ? m_posLastValid.Longitude : 0, m_posLastValid != null ? m_posLastValid.Latitude : 0 };
        }

        public override void RestoreState(object oState)
        {
           
            object[] states = oState as object[];
            if (states != null)
            {
               
                // An array of three to five items restores only the last reading; six or more also
                // restore the total and the position.
                if (states.Length >= 3 && states[0] is bool )
                {
                    if (states[2] is double)
                    {
                        m_dblLastValue = (double)states[2];
                    }
                }

                if (states.Length >= 6)
                {
                    if (states[3] is double)
                    {
                        m_dblDistance = (double)states[3];
                    }

                    if (states[4] is double && states[5] is double)
                    {
                        double lon = (double)states[4];
                        double lat = (double)states[5];

                        // 0 and 0 are read back as no position, matching how SaveState writes a
                        // missing one.
                        if (lon == 0 && lat == 0)
                        {
                            m_posLastValid = null;
                        }
                        else
                        {
                            m_posLastValid = new Position(lon, lat);
                        }
                    }
                }
                // The second-to-last reading is cleared because it is not part of the saved state.
                m_dblSecondLastValue = 0;
               
            }
            
        }
        #endregion
    }
}
