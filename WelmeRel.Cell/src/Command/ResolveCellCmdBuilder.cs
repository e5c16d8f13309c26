using WelmeRel.Cell.Directory;
using Privitix.Nmea;

namespace WelmeRel.Cell.Command
{
	/// <summary>
	/// An FRCMD builder class for _ResolveCell command.
	/// </summary>
	public class ResolveCellCmdBuilder : FRCMD
	{
		#region methods
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="cellTP">The cell trackpoint.</param>
		public ResolveCellCmdBuilder(WelmeRel.Cell.Directory.CellTrackPoint cellTP)
			: base(null, "_ResolveCell",ParameterType.Nmea,0, null)
		{
			// Only the cell reading is sent here. The position is what the reply is expected to
			// hold.
			AddSentence(new FCELL(cellTP.CellMeasure));
		}
		#endregion methods
		
	}
}
