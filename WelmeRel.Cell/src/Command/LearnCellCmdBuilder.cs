using WelmeRel.Cell.Directory;
using Privitix.Nmea;

namespace WelmeRel.Cell.Command
{
	/// <summary>
	/// A builder class of the _LearnCell command
	/// </summary>
	public class LearnCellCmdBuilder : FRCMD
	{
		#region methods
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="cellTP">The cell trackpoint.</param>
		public LearnCellCmdBuilder(WelmeRel.Cell.Directory.CellTrackPoint cellTP)
			: base(null, "_LearnCell",ParameterType.Nmea,0, null)
		{
			// The FCELL goes first and the FRPOS second. Together they pair the cell reading with
			// the device's own fix, which is what the server learns from.
			AddSentence(new FCELL(cellTP.CellMeasure));
			AddSentence(new FRPOS(cellTP, null));
		}
		#endregion methods

	}
}
