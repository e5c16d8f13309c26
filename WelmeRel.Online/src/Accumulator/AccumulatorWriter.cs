/*
 * Holds one stored accumulator row: its type, user, latest values, timestamp, state and info ID,
 * all kept on an AccumulatorDAOSQL. It also removes stored data and corrections through a second
 * DAO, which is created on first use from this object's ID and UserID and loaded with
 * AccumulatorInfoID. Those three values must be set before the first removal call, because later
 * changes are not seen by the cached writer DAO.
 */
using System;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Accumulator.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Accumulator
{
	public class AccumulatorWriter : TypeInstance
	{
		public AccumulatorWriter()
		{
			SetDaoObject(new AccumulatorDAOSQL());
		}

		public override int ID
		{
			get { return base.ID; }
		}

		private AccumulatorType m_type = null;
		public AccumulatorType Type
		{
			get
			{
				// The type is loaded only when AccumulatorTypeID is positive. It is then cached,
				// even if AccumulatorTypeID changes afterwards.
				if (m_type == null && AccumulatorTypeID > 0)
				{
					m_type = new AccumulatorType();
					m_type.LoadByID(AccumulatorTypeID);
				}
				return m_type;
			}
		}


		public override string BOType
		{
			// This business object reports an empty type name.
			get { return ""; }
		}

		public Settings Settings
		{
			get { return DAO.Settings; }
		}



		public bool Deleted
		{
			get { return DAO.Deleted; }
			set { DAO.Deleted = value; }
		}


		public int AccumulatorTypeID
		{
			get { return DAO.AccumulatorTypeID; }
			set { DAO.AccumulatorTypeID = value; }
		}

		public int UserID
		{
			get { return DAO.UserID; }
			set { DAO.UserID = value; }
		}


		public double LatestValue
		{
			get { return DAO.LatestValue; }
			set { DAO.LatestValue = value; }
		}

		public double LatestRecorderValue
		{
			get { return DAO.LatestRecorderValue; }
			set { DAO.LatestRecorderValue = value; }
		}

		protected virtual string CustomState
		{
			get { return DAO.CustomState; }
			set { DAO.CustomState = value; }
		}

		protected virtual Privitix.Collections.KeyValueStore State
		{
			get { return DAO.State; }
		}

		public DateTime Timestamp
		{
			get { return DAO.Timestamp; }
			set { DAO.Timestamp = value; }
		}

		public virtual int AccumulatorInfoID
		{
			get { return DAO.AccumulatorInfoID; }
			protected set { DAO.AccumulatorInfoID = value; }
		}

		/// <summary>
		/// The info ID is passed in by the caller rather than taken from this accumulator. The call
		/// still goes through the writer DAO built for this accumulator.
		/// </summary>
		public int RemoveAccumulatorDataByInfo(int iAccumulatorInfoID, int iCount)
		{
			return WriterDAO.RemoveAccumulatorDataByInfo(iAccumulatorInfoID, iCount);
		}

		public int RemoveAccumulatorCorrection(int iCount)
		{
			return WriterDAO.RemoveAccumulatorCorrection(this.ID, iCount);
		}

		public int RemoveAccumulatorCorrectionByPeriod(DateTime dtPeriod, int iCount)
		{
			return WriterDAO.RemoveAccumulatorCorrectionByPeriod(this.ID, dtPeriod, iCount);
		}

		protected virtual AccumulatorDAOSQL DAO
		{
			get { return (AccumulatorDAOSQL)DaoBaseObject; }
		}


		private AccumulatorDataWriterDAOSQL m_DataWriterDAO = null;
		protected virtual AccumulatorDataWriterDAOSQL WriterDAO 
		{
			get 
			{
				if (m_DataWriterDAO == null)
				{
					// The factory is given the ID and UserID at this moment, and the DAO is loaded
					// with the current AccumulatorInfoID.
					m_DataWriterDAO = GateDAOFactory.GetDAOFactory().GetAccumulatorDataWriterDAO(this.ID, this.UserID);
                    m_DataWriterDAO.Load(AccumulatorInfoID);
				}
				return m_DataWriterDAO;
			}
		}

	}
}
