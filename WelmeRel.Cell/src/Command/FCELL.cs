using System;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Cell.Directory;

namespace WelmeRel.Cell.Command
{
	/// <summary>
	/// A class representing the Filtered Cell sentence.
	/// Differs from CELL by only reports the cell of a cell tower
	/// (no information about neighbors).
	/// </summary>
	public class FCELL: NmeaBase
	{
		#region declarations
		private WelmeRel.Cell.Directory.CellMeasureBag m_bag = null;
		#endregion declarations

		#region methods
		/// <summary>
		/// Constructs a new FCELL instance based on the given cell measure.
		/// </summary>
		/// <param name="bag">The cell measure to report.</param>
		public FCELL(WelmeRel.Cell.Directory.CellMeasureBag bag)
		{
			m_bag = bag;
		}

		/// <summary>
		/// Constructs a new FCELL instance based on the given parameter.
		/// </summary>
		/// <param name="sen">A sentence holding parameters.</param>
		/// <exception cref="FormatException">Thrown if the parameters does not conform to expected format.</exception>
		public FCELL(Sentence sen): base(sen)
		{
		}

		/// <summary>
		/// Check if sentence seems to be a valid FCELL.
		/// </summary>
		/// <param name="sen">Check if this is an FCELL.</param>
		/// <returns>True if sentence seems to be an FCELL.</returns>
		public static bool IsFCELL(Sentence sen)
		{
			// The check matches the command text only. It does not prove that the fields can be
			// parsed.
			return sen != null && sen.GetCommand() == "$FCELL";
		}

		#endregion methods

		#region properties
		/// <summary>
		/// Gets the cell measure.
		/// </summary>
		public WelmeRel.Cell.Directory.CellMeasureBag CellMeasure
		{
			get
			{
				return m_bag;
			}
		}
		#endregion properties

		#region NmeaBase implementation
		/// <summary>
		/// Builds this sentence.
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder();
			sb.SetCommand("$FCELL");
			// Fields 1 to 3 are MCC, MNC and CellID, and field 4 is the signal level.
			// ParseSentence reads them back by the same indexes, so the two methods must keep the
			// same order.
			sb.SetField(1, m_bag.MCC);
			sb.SetField(2, m_bag.MNC);
			sb.SetField(3, m_bag.CellID);
			// The signal level is written with two decimals, for example -71.5 becomes "-71.50".
			// It is the only field that is not an integer.
			sb.SetField(4, SentenceBuilder.BuildNmeaDouble(m_bag.SignalLevel,0,2));//signal level

			return sb.ToSentence();
		}

		/// <summary>
		/// Parses this sentence.
		/// </summary>
		/// <param name="sentence">The sentence to parse.</param>
		protected override void ParseSentence(Sentence sentence)
		{
			// A parsed FCELL never carries a track point, only the cell and its signal level. The
			// bag's ID, user and device are left at 0.
			m_bag = new WelmeRel.Cell.Directory.CellMeasureBag(
				Parser.ParseNmeaInt(sentence.GetField(1)),
				Parser.ParseNmeaInt(sentence.GetField(2)),
				Parser.ParseNmeaInt(sentence.GetField(3)),
				Parser.ParseNmeaDouble(sentence.GetField(4)),
				null);
		}

		#endregion NmeaBase implementation

	}
}
