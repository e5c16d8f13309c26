using System;
using Privitix.Geo;

namespace WelmeRel.Cell.Directory
{
	/// <summary>
	/// Bag class for cell_measure table.
	/// </summary>
	public class CellMeasureBag
	{
		#region declarations
		private int m_iMCC = 0;
		private int m_iMNC = 0;
		private int m_iCellID = 0;
		private double m_dblSignalLevel = 0.0;
		private long m_lngCellHash = 0;
		private TrackPoint m_tp = null;
		private long m_lngID = 0;
		private int m_iUserID = 0;
		private int m_iDeviceID = 0;
		#endregion declarations

		#region methods
		/// <summary>
		/// Constructs a bag for a new cell measure.
		/// </summary>
		/// <param name="iMCC">The MCC of the reception.</param>
		/// <param name="iMNC">The MNC of the reception.</param>
		/// <param name="iCellID">The cell id of the reception.</param>
		/// <param name="dblSignalLevel">The signal level of the reception in dBm.</param>
		/// <param name="tp">The track point being measured.</param>
		public CellMeasureBag(int iMCC, int iMNC, int iCellID, double dblSignalLevel, TrackPoint tp)
			: this(iMCC, iMNC, iCellID, dblSignalLevel, tp, 0, 0, 0)
		{
		}

		/// <summary>
		/// Constructs a bag for an existing cell measure.
		/// </summary>
		/// <param name="iMCC">The MCC of the reception.</param>
		/// <param name="iMNC">The MNC of the reception.</param>
		/// <param name="iCellID">The cell id of the reception.</param>
		/// <param name="dblSignalLevel">The signal level of the reception in dBm.</param>
		/// <param name="tp">The track point being measured.</param>
		/// <param name="lngID">The id of the existing cell measure.</param>
		/// <param name="iUserID">The user id of the user doing the measure.</param>
		/// <param name="iDeviceID">The device id of the unit that performed the measure.</param>
		public CellMeasureBag(int iMCC, int iMNC, int iCellID, double dblSignalLevel, TrackPoint tp, long lngID, int iUserID, int iDeviceID)
		{
			m_iMCC = iMCC;
			m_iMNC = iMNC;
			m_iCellID = iCellID;
			m_dblSignalLevel = dblSignalLevel;
			// The hash is worked out once from the three parts. Since the parts are read-only, it
			// can never drift away from them.
			m_lngCellHash = CellTowerBag.CalcCellHash(iMCC, iMNC, iCellID);
			m_tp = tp;
			m_lngID = lngID;
			m_iUserID = iUserID;
			m_iDeviceID = iDeviceID;
		}
		#endregion methods

		#region properties
		/// <summary>
		/// Gets the track point part of the measure.
		/// </summary>
		public TrackPoint TrackPoint
		{
			get
			{
				return m_tp;
			}
		}
		
		/// <summary>
		/// Gets the hash of the cell measured.
		/// </summary>
		public long CellHash
		{
			get 
			{
				return m_lngCellHash;
			}
		}

		/// <summary>
		/// Gets the MCC of the cell measured.
		/// </summary>
		public int MCC
		{
			get
			{
				return m_iMCC;
			}
		}

		/// <summary>
		/// Gets the MNC of the cell measured.
		/// </summary>
		public int MNC
		{
			get
			{
				return m_iMNC;
			}
		}

		/// <summary>
		/// Gets the CellID of the cell measured.
		/// </summary>
		public int CellID
		{
			get
			{
				return m_iCellID;
			}
		}

		/// <summary>
		/// Gete the signal level of the measure.
		/// </summary>
		public double SignalLevel
		{
			get
			{
				return m_dblSignalLevel;
			}
		}

		/// <summary>
		/// Gets the id of this measure.
		/// </summary>
		public long ID
		{
			get
			{
				return m_lngID;
			}
		}

		/// <summary>
		/// Gets the user id of the user doing the measure.
		/// </summary>
		public int UserID
		{
			get
			{
				return m_iUserID;
			}
		}

		/// <summary>
		/// Gets the device id of the unit performing the measure.
		/// </summary>
		public int DeviceID
		{
			get
			{
				return m_iDeviceID;
			}
		}
		#endregion properties

		#region Object
		public override string ToString()
		{
			// Only the cell is shown. The signal level and position are left out.
			return String.Format("MCC {0} MNC {1} CellID {2}", m_iMCC, m_iMNC, m_iCellID);
		}
		#endregion
	}
}
