using System;
using Privitix.Geo;

namespace WelmeRel.Cell.Directory
{
	/// <summary>
	/// A bag class for the cell_tower table.
	/// </summary>
	public class CellTowerBag
	{
		#region static methods
		/// <summary>
		/// Calculates a cell hash from the provided arguments.
		/// </summary>
		/// <param name="iMCC">The MCC of the cell.</param>
		/// <param name="iMNC">The MNC of the cell.</param>
		/// <param name="iCellID">The CellID of the cell.</param>
		/// <returns>The cell hash.</returns>
		public static long CalcCellHash(int iMCC, int iMNC, int iCellID)
		{
			// The parts are packed into decimal slots: MCC times 10^10, plus MNC times 10^7, plus
			// CellID. For example, MCC 240, MNC 8 and CellID 12345 give 2400080012345. Results are
			// unique only while the CellID is below 10^7 and the MNC is below 1000. The casts to
			// long stop int overflow.
			return ((long)iMCC * 10000000000) + ((long)iMNC * 10000000) + iCellID;
		}
		#endregion static methods

		#region declarations
		private int m_iID = 0;
		private int m_iMCC = 0;
		private int m_iMNC = 0;
		private int m_iCellID = 0;
		private long m_lngCellHash = 0;
		private Position m_pos = null;
		private double m_dblProximity = 0.0;
		private DateTime m_dtModified = DateTime.MinValue;
		private DateTime m_dtCalculated = DateTime.MinValue;
		private int m_iSource = 0;
		#endregion declarations

		#region methods
		/// <summary>
		/// Constructs a bag for an existing cell.
		/// </summary>
		/// <param name="iMCC">The MCC of the cell.</param>
		/// <param name="iMNC">The MNC of the cell.</param>
		/// <param name="iCellID">The cell id of the cell.</param>
		/// <param name="pos">The position of the cell.</param>
		/// <param name="dblProximity">The proximity of the cell.</param>
		/// <param name="iID">The id of the existing cell.</param>
		/// <param name="dtModified">The time of last modification of this cell.</param>
		/// <param name="dtCalculated">The time of last calculation of the position of this cell.</param>
		/// <param name="iSource">The source.</param>
		public CellTowerBag(int iMCC, int iMNC, int iCellID, Position pos, double dblProximity, int iID, DateTime dtModified, DateTime dtCalculated, int iSource)
		{
			m_iID = iID;
			m_iMCC = iMCC;
			m_iMNC = iMNC;
			m_iCellID = iCellID;
			m_pos = pos;
			m_dblProximity = dblProximity;
			m_dtModified = dtModified;
			m_dtCalculated = dtCalculated;
			m_iSource = iSource;

			// The hash is always derived from MCC, MNC and CellID. It is never taken from a stored
			// value.
			m_lngCellHash = CalcCellHash(iMCC, iMNC, iCellID);
		}

		/// <summary>
		/// Construct a bag for a new cell.
		/// </summary>
		/// <param name="iMCC">The MCC of the new cell.</param>
		/// <param name="iMNC">The MNC of the new cell.</param>
		/// <param name="iCellID">The cell id of the new cell.</param>
		/// <param name="pos">The position of the new cell.</param>
		/// <param name="dblProximity">The proximity of the new cell.</param>
		public CellTowerBag(int iMCC, int iMNC, int iCellID, Position pos, double dblProximity)
		{
			m_iMCC = iMCC;
			m_iMNC = iMNC;
			m_iCellID = iCellID;
			m_pos = pos;
			m_dblProximity = dblProximity;
			m_lngCellHash = CalcCellHash(iMCC, iMNC, iCellID);
		}
		#endregion methods

		#region properties
		/// <summary>
		/// Gets the id of this cell.
		/// </summary>
		public int ID
		{
			get
			{
				return m_iID;
			}
		}
		/// <summary>
		/// Gets the cell hash.
		/// </summary>
		public long CellHash
		{
			get 
			{
				return m_lngCellHash;
			}
		}
		
		/// <summary>
		/// Gets the MCC of this cell.
		/// </summary>
		public int MCC
		{
			get
			{
				return m_iMCC;
			}
		}

		/// <summary>
		/// Gets the MNC of this cell.
		/// </summary>
		public int MNC
		{
			get
			{
				return m_iMNC;
			}
		}

		/// <summary>
		/// Gets the CellID of this cell.
		/// </summary>
		public int CellID
		{
			get
			{
				return m_iCellID;
			}
		}

		/// <summary>
		/// Gets the position of this cell.
		/// </summary>
		public Position Position
		{
			get
			{
				return m_pos;
			}
		}

		/// <summary>
		/// Gets the proximity of this cell.
		/// </summary>
		public double Proximity
		{
			get
			{
				return m_dblProximity;
			}
		}

		/// <summary>
		/// Gets the time of last modification of this cell.
		/// </summary>
		public DateTime Modified
		{
			get 
			{
				return m_dtModified;
			}
		}

		/// <summary>
		/// Gets the time of last calculation of the position of this cell.
		/// </summary>
		public DateTime Calculated
		{
			get 
			{
				return m_dtCalculated;
			}
		}

		/// <summary>
		/// Gets the source.
		/// </summary>
		public int Source
		{
			get 
			{
				return m_iSource;
			}
		}
		#endregion properties

		#region object

		/// <summary>
		/// This matches CellMeasureBag.ToString, so log lines for towers and for measures line up.
		/// </summary>
		public override string ToString()
		{
			return String.Format("MCC {0} MNC {1} CellID {2}", m_iMCC, m_iMNC, m_iCellID);
		}
		#endregion
	}
}
