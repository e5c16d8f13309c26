/*
 * FatPoint is a stored summary of a span of track data. It holds a centre position, UTC start and
 * end times, an error radius and a BuildDots value, plus the keys tying it to a track and to its
 * first and last data rows. FatPointReader loads these through a DAO from the track DAO factory;
 * for a derived track it reads the parent track instead, clipped to the derived track's time
 * range. FatPointWriter adds them through the writer DAO, and the Serialize attributes mark which
 * properties are written out.
 */
using System;
using System.Collections.Generic;

using Privitix.Geo;
using Privitix.Serialization;
using Privitix.DAO;
using WelmeRel.Tracks.DAO;

namespace WelmeRel.Tracks
{
	#region FatPoint

	[SerializeAttribute("fatPoint")]
	public class FatPoint
	{
		private Position m_posCenter = null;
		private DateTime m_dtUtcStart = DateTime.MinValue;
		private DateTime m_dtUtcEnd = DateTime.MinValue;
		private double m_dblErrorRadius = 0.0;
		private int m_iBuildDots = 0;

		private long m_longFatPointID = 0;
		private int m_iTrackInfoID = 0;

		private long m_longStartTrackDataID = 0;
		private long m_longEndTrackDataID = 0;

		/// <summary>
		/// Short form for a point that is not yet stored: radius, BuildDots and all IDs are zero.
		/// </summary>
		public FatPoint(Position posCenter, DateTime dtUtcStart, DateTime dtUtcEnd)
            : this(posCenter, dtUtcStart, dtUtcEnd, 0.00, 0, 0, 0, 0, 0)
        {
        }

        public FatPoint(Position posCenter, DateTime dtUtcStart, DateTime dtUtcEnd, double dblErrorRadius, int iBuildDots,
            long longFatPointID, 
            int iTrackInfoID, 
            long longStartTrackDataID, long longEndTrackDataID)
		{
			m_posCenter = posCenter;
			m_dtUtcStart = dtUtcStart;
			m_dtUtcEnd = dtUtcEnd;
			m_dblErrorRadius = dblErrorRadius;
			m_iBuildDots = iBuildDots;
			m_longFatPointID = longFatPointID;
			m_iTrackInfoID = iTrackInfoID;
			m_longStartTrackDataID = longStartTrackDataID;
			m_longEndTrackDataID = longEndTrackDataID;
		}

		[SerializeAttribute(Name = "pos")]
		public Position Position
		{
			get { return m_posCenter; }
		}

		[SerializeAttribute]
		public DateTime StartTime
		{
			get { return m_dtUtcStart; }
		}

		[SerializeAttribute]
		public DateTime EndTime
		{
			get { return m_dtUtcEnd; }
		}

		[SerializeAttribute]
		public double ErrorRadius
		{
			get { return m_dblErrorRadius; }
		}

		[SerializeAttribute]
		public int BuildDots
		{
			get { return m_iBuildDots; }
		}

		[SerializeAttribute]
		public long FatPointID
		{
			get { return m_longFatPointID; }
		}

		[SerializeAttribute]
		public int TrackInfoID
		{
			get { return m_iTrackInfoID; }
		}

		[SerializeAttribute]
		public long StartTrackDataID
		{
			get { return m_longStartTrackDataID; }
		}

		[SerializeAttribute]
		public long EndTrackDataID
		{
			get { return m_longEndTrackDataID; }
		}

		public override string ToString()
		{
			return "{" + StartTime.ToString() + "," + EndTime.ToString() + "}";
		}

        public override bool Equals(object obj)
        {
            // Equality compares GetHashCode values, which are built only from TrackInfoID,
            // StartTime and EndTime; position, radius and the other IDs play no part.
            if (!(obj is FatPoint))
            {
                return false;
            }

            return (obj.GetHashCode().Equals(this.GetHashCode()));
        }


        public override int GetHashCode()
        {
            // XOR of the three hashes.
            return (this.TrackInfoID.GetHashCode() ^ this.StartTime.GetHashCode() ^ this.EndTime.GetHashCode());
        }

	}

	#endregion

	#region FatPointReader

	public class FatPointReader : BOReaderBase
	{
		public FatPointReader()
		{
			this.DaoBaseObject = TrackDAOFactory.GetDAOFactory().GetFatPointReaderDAO();
		}

		virtual public IEnumerable<FatPoint> GetByUserID(int iUserID)
		{
			return m_DAO.GetByUserID(iUserID);
		}

		virtual public IEnumerable<FatPoint> GetByUserID(int iUserID, DateTime dtStart, DateTime dtEnd)
		{
			// Hands the virtual-track reader a loader for a parent user's points in a time span.
			// If it returns true, the points it put in listFPReturn are returned; otherwise the
			// user's own points in the span are loaded directly.
			Online.VirtualTrack.VirtualTrackInfoFatPointEventHandler eh =
				delegate(int iParentUserID, DateTime dtStartTime, DateTime dtEndTime)
				{
					return m_DAO.GetByUserID(iParentUserID, dtStartTime, dtEndTime);
				};

			List<FatPoint> listFPReturn = new List<FatPoint>();

			Online.VirtualTrack.VirtualTrackInfoReader readerVTInfo = new WelmeRel.Online.VirtualTrack.VirtualTrackInfoReader();
			if (readerVTInfo.GetFatPointsByUser(iUserID, dtStart, dtEnd, eh, listFPReturn))
				return listFPReturn;
			else
				return m_DAO.GetByUserID(iUserID, dtStart, dtEnd);
		}

		virtual public IEnumerable<FatPoint> LoadByTrackInfoAndTimeSpan(int iTrackInfoId, DateTime dtStart, DateTime dtStop)
		{
			TrackInfo ti = new TrackInfo();
			ti.LoadByID(iTrackInfoId);
			// A positive ParentTrackInfoID marks a derived track, whose points are read from the
			// parent within the child's own range. For example, a child range of 10:00–11:00 and a
			// request for 09:00–10:30 become a parent query for 10:00–10:30.
			if (ti.ParentTrackInfoID > 0)
			{
				iTrackInfoId = ti.ParentTrackInfoID;
				dtStart = dtStart < ti.MinTimeStamp ? ti.MinTimeStamp : dtStart;
				dtStop = dtStop > ti.MaxTimeStamp ? ti.MaxTimeStamp : dtStop;
			}

			return m_DAO.GetByTrackInfoAndTimeSpan(iTrackInfoId, dtStart, dtStop);
		}


		// TRIVIAL

		private FatPointReaderDAOSQL m_DAO
		{
			// Casts the base DAO to the SQL reader type set in the constructor.
			get { return (FatPointReaderDAOSQL)this.DaoBaseObject; }
		}
	}

	#endregion

	#region FatPointWriter

	public class FatPointWriter : BOList
	{
		public FatPointWriter()
		{
			SetDaoObject(TrackDAOFactory.GetDAOFactory().GetFatPointWriterDAO());
		}

		public override int Add(object value)
		{
			// Writes straight through the DAO and returns its result; nothing is kept in memory.
			return m_DAO.Add(value);
		}

		protected override Type GetItemType()
		{
			return typeof(FatPointWriter);
		}

		private FatPointWriterDAOSQL m_DAO
		{
			get { return (FatPointWriterDAOSQL)this.DaoBaseObject; }
		}
	}

	#endregion

}
