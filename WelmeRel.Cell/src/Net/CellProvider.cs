using System;
using Privitix.Message;
using NLog;
using WelmeRel.Cell.Directory;

namespace WelmeRel.Cell.Net
{
	/// <summary>
	/// The base class for the cell providers.
	/// </summary>
	public abstract class CellProvider : MessageProvider
	{
		#region declarations
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		#endregion declarations
		
		#region methods
		/// <summary>
		/// Fetches a position for a cell.
		/// </summary>
		/// <param name="cellTP">The cell to get position for.</param>
		/// <returns>The resolved cell track point.</returns>
		protected abstract CellTrackPoint DoResolveCell(CellTrackPoint cellTP);

		/// <summary>
		/// Fetches a position for a cell.
		/// </summary>
		/// <param name="tpOrg">The cell to get position for.</param>
		/// <returns>The resolved cell track point, null if not resolved.</returns>
		public CellTrackPoint ResolveCell(CellTrackPoint tpOrg)
		{
			CellTrackPoint CellTP = null;
			
			try
			{
				if (tpOrg != null)
				{
					CellTP = DoResolveCell(tpOrg);
				}
			}
			catch (Exception exc)
			{
				// The exception type is used as the log message, and the full exception is
				// attached to it.
				m_nlog.WarnException(exc.GetType().ToString(), exc);
			}
			return CellTP;
		}
		#endregion methods

	}
}
