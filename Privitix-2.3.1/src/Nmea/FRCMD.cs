namespace Privitix.Nmea
{
	/// <summary>
	/// Command sentence that shares its field layout with FRRET through CmdBase.
	/// </summary>
	public class FRCMD : CmdBase
	{
		/// <summary>Constructor for reveived NMEA sentence</summary>
		/// <param name="sentence">Sentence to parse</param>
		public FRCMD(Sentence sentence) : base(sentence)
		{
			// The base parse accepts both $FRCMD and $FRRET, so this narrows it to $FRCMD only.
			if(NmeaCmd != "$FRCMD")
			{
				throw new NmeaFormatException("Not a $FRCMD sentence");
			}
		}

		/// <summary>Constructor</summary>
		/// <param name="strUsername">Username</param>
		/// <param name="strCommand">Command</param>
		/// <param name="arrParams">Parameters for the command that are in string form.</param>
		public FRCMD(string strUsername, string strCommand, string[] arrParams) : base("$FRCMD", strUsername, strCommand, arrParams)
		{
		}

		/// <summary>Constructor</summary>
		/// <param name="strUsername">Username</param>
		/// <param name="strCommand">Command</param>
		/// <param name="iSentenceCount">Number of sentence arguments, for example over <see cref="CmdBase.AddSentence(Sentence)"/></param>
		public FRCMD(string strUsername, string strCommand, int iSentenceCount) : base("$FRCMD", strUsername, strCommand, iSentenceCount)
		{
		}
		
		/// <summary>Constructor</summary>
		/// <param name="strUsername">Username</param> <param name="strCommand">Command</param> <param name="paramType">Parameter type</param> <param name="iSentenceCount">Number of sentence arguments</param> <param name="arrParams">Parameters</param>
		public FRCMD(string strUsername, string strCommand, Privitix.Nmea.ParameterType paramType, int iSentenceCount, string[] arrParams) : base("$FRCMD", strUsername, strCommand, paramType, iSentenceCount, arrParams)
		{
		}

		public static bool IsFRCMD(Sentence sentence)
		{
			// A null sentence gives false rather than throwing.
			return sentence != null && sentence.GetCommand() == "$FRCMD";
		}
	}
}
