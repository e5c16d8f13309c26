using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// Class for FRRET
	/// </summary>
	public class FRRET : CmdBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRRET(Sentence sentence) : base(sentence)
		{
			// The base constructor has already parsed the sentence, so this check runs after
			// parsing and only rejects on the command name.
			if ("$FRRET" != this.NmeaCmd)
			{
				throw new NmeaFormatException("Not a $FRRET sentence");
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strUsername"></param>
		/// <param name="strCommand"></param>
		/// <param name="arrParams"></param>
		public FRRET(string strUsername, string strCommand, params string[] arrParams) : 
			base("$FRRET", strUsername, strCommand, arrParams)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strUsername"></param>
		/// <param name="strCommand"></param>
		/// <param name="iSentenceCount"></param>
		public FRRET(string strUsername, string strCommand, int iSentenceCount) : base("$FRRET", strUsername, strCommand, iSentenceCount)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strUsername"></param>
		/// <param name="strCommand"></param>
		/// <param name="paramType"></param>
		/// <param name="iSize"></param>
		/// <param name="arrParams"></param>
		public FRRET(string strUsername, string strCommand, ParameterType paramType, int iSize, params string[] arrParams) : 
			base("$FRRET", strUsername, strCommand, paramType, iSize, arrParams)
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strCommand"></param>
		/// <param name="ex"></param>
		public FRRET(string strCommand, Exception ex) : base("$FRRET", null, strCommand, 0)
		{
			// A null exception yields a reply with no error sentence attached.
			if (ex != null)
			{
				CmdException cmdEx = ex as CmdException;
				// Exceptions that are not CmdException are reported with the generic CannotExecute
				// code.
				AddSentence(new FRERR((cmdEx != null ? cmdEx.ErrorCode : "CannotExecute"), ex.Message));
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strCommand"></param>
		/// <param name="err"></param>
		public FRRET(string strCommand, FRERR err) : base("$FRRET", null, strCommand, 0)
		{
			AddSentence(err);
		}

		/// <summary>
		/// static check if sentence is a FRRET.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRRET, false otherwise.</returns>
		public static bool IsFRRET(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRRET";
		}
	}
}
