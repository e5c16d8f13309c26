/*
 * Builds and parses $FRRET reply sentences on top of CmdBase. Extra constructors wrap an error as
 * a $FRERR sentence argument.
 */
namespace Privitix.Nmea
{
	using System;

	public class FRRET : CmdBase
	{
		/// <summary>Constructor to receive NMEA sentence</summary>
		/// <param name="sentence"></param>
		public FRRET(Sentence sentence) : base(sentence)
		{
			if(NmeaCmd != "$FRRET")
			{
				throw new NmeaFormatException("Not a $FRRET sentence");
			}
		}

		public FRRET(string strUsername, string strCommand, string[] arrParams) : base("$FRRET", strUsername, strCommand, arrParams)
		{
		}

		public FRRET(string strUsername, string strCommand, int iSentenceCount) : base("$FRRET", strUsername, strCommand, iSentenceCount)
		{
		}

		/// <summary>Constructor</summary>
		/// <param name="strUsername"></param>
		/// <param name="strCommand"></param>
		/// <param name="paramType"></param>
		/// <param name="iSize"></param>
		/// <param name="arrParams"></param>
		public FRRET(string strUsername, string strCommand, Privitix.Nmea.ParameterType paramType, int iSize, string[] arrParams) : base("$FRRET", strUsername, strCommand, paramType, iSize, arrParams)
		{
		}

		/// <summary>
		/// A count of 0 selects Nmea parameters with no fixed sentence count, so SentenceCount
		/// falls back to the number of added sentences. That is one FRERR with code CannotExecute,
		/// or none when ex is null. Username stays null.
		/// </summary>
		public FRRET(string strCommand, System.Exception ex) : base ("$FRRET", null, strCommand, 0)
		{
			if(ex != null)
			{
				AddSentence ( new FRERR("CannotExecute", ex.Message) );
			}
		}

		public FRRET(string strCommand, Privitix.Nmea.FRERR err) : base ("$FRRET", null, strCommand, 0)
		{
			// A null err is skipped by AddSentence, which leaves no sentence argument.
			AddSentence ( err );
		}

		public static bool IsFRRET(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRRET";
		}
	}
}
