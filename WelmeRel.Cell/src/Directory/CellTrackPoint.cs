using System;
using Privitix.Geo;
using WelmeRel.Cell.Directory;

namespace WelmeRel.Cell.Directory
{
	/// <summary>
	/// A trackpoint class holding the cell measurement used to resolve.
	/// </summary>
	public class CellTrackPoint: TrackPoint
	{
		#region declarations
		private CellMeasureBag m_cellMeasure = null;
		#endregion declarations

		#region methods
		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		/// <param name="pos">A Position instance representing this fix.</param>
		/// <param name="vel">A Velocity instance representing this fix.</param>
		/// <param name="dtUTC">The UTC DateTime value of this fix.</param>
		/// <param name="bValid">A flag held this fix is valid or not.</param>
		/// <param name="cell">The cell measurement.</param>
		public CellTrackPoint(Position pos, Velocity vel, DateTime dtUTC, bool bValid, CellMeasureBag cell)
			:base(pos,vel,dtUTC,bValid)
		{
			m_cellMeasure = cell;
		}

		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		/// <param name="tp">The measured track point.</param>
		/// <param name="cell">The cell measurment.</param>
		public CellTrackPoint(TrackPoint tp, CellMeasureBag cell)
			: this(tp.Position, tp.Velocity, tp.UTC, tp.Valid, cell)
		{
		}
		#endregion methods

		#region properties
		/// <summary>
		/// Gets the cell measure
		/// </summary>
		public CellMeasureBag CellMeasure
		{
			get 
			{
				return m_cellMeasure;
			}
		}

		#endregion properties
	}
}
