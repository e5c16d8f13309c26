/*
 * Track recorder for virtual tracks that keeps its own distance total and applies no filtering.
 * AddTrackPoint passes -1 as the odometer to the base class. It then adds either the supplied
 * odometer distance or the straight distance from the last valid point. End calls NewTrackInfo and
 * forgets that point, so the next segment starts with no distance carried over. The filter
 * properties read 0 and ignore writes, and NoTrackData reads true.
 */
using System;
using WelmeRel.Tracks;
using Privitix.DAO;
using WelmeRel.Online.Message;
using Privitix.Geo;

namespace WelmeRel.Online.VirtualTrack
{
	public class VirtualTrackRecorder : TrackRecorder
	{
        private TrackPoint m_tpLastValid = null;

        public VirtualTrackRecorder() : base()
        {
        }

        /// <summary>
        /// Example with odometer -1: valid points P1 then P2 add the distance from P1 to P2. An
        /// invalid point adds nothing and does not replace the last valid point. Any odometer value
        /// other than -1 is added as given, and the method returns true whatever the base call
        /// returned.
        /// </summary>
        public override bool AddTrackPoint(TrackPoint tpAdd, bool bSaveAlways, double dblOdometer)
        {
            base.AddTrackPoint(tpAdd, bSaveAlways, -1);

            if (dblOdometer != -1)
            {
                TrackInfo.TotalDistance = TrackInfo.TotalDistance + dblOdometer;
            }
            else if (m_tpLastValid != null && tpAdd.Valid)
            {
                TrackInfo.TotalDistance = TrackInfo.TotalDistance + m_tpLastValid.Position.Distance(tpAdd.Position);
            }

            if (tpAdd.Valid)
            {
                m_tpLastValid = tpAdd;
            }

            return true;
        }

        public override string TrackCategoryID
        {
            get
            {
                return base.TrackCategoryID;
            }

            set
            {
                // Only "_main" is rejected; any other category, including "_driver", is passed to
                // the base.
                if (value == "_main")
                {
                    throw new InvalidOperationException("'_main' category not allowed");
                }
                base.TrackCategoryID = value;
            }
        }

        public virtual void LoadByOwnerAndCategory(int iUserID, string strCategory)
        {
            m_DAO.LoadByOwnerAndCategory(iUserID, strCategory); 
        }

        public virtual void End()
        {
            NewTrackInfo();
            m_tpLastValid = null;
        }

        #region no filter
        public override bool NoTrackData
        {
            get
            {
                return true;
            }
        }

        public override double DirectionFilter
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        public override double DirectionThreshold
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        public override double DistanceFilter
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        public override double SpeedFilter
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        public override double TimeFilter
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }
        #endregion
	}
}
