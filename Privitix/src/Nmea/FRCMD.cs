namespace Privitix.Nmea {
    //
    // FRCMD
    //

    /// <summary>
    /// The command sentence.
    /// <para />
    /// Examples:
    /// <para />
    /// <list type="table">
    /// <listheader>
    /// <term>Source</term>
    /// <description>XML equivalent</description>
    /// </listheader>
    /// 
    /// <item>
    /// <term>$FRCMD,user,getServers,Inline,4,*_FRMI_P,*_MILE_M,*_BPM_-,*_LATA_1334234.1</term>
    /// <description>
    /// <![CDATA[
    ///  <cmd name="getServers" a0="*_FRMI_P" a1="*_MILE_M" a2="*_BPM_-" a3="*_LATA_1334234.1"/>
    /// ]]>
    /// </description>
    /// </item>
    /// 
    /// <item>
    /// <term>$FRCMD,user,getServers,Nmea,3,$GPRMC,...,$GPGGA,...,$GPRMB,...</term>
    /// <description>
    /// <![CDATA[
    /// <cmd name="getServers">
    ///     <nmea><d>$GPRMC</d><d>120110</d>....</nmea>
    ///     <nmea><d>$GPGGA</d><d>120110</d>....</nmea>
    ///     <nmea>...</nmea>
    /// </cmd>
    /// ]]>
    /// </description>
    /// </item>
    /// </list>
    /// </summary>
    public class FRCMD : CmdBase {

        #region Constructors

        /// <summary>
        /// Constructs an instance from sentence. Internally called. 
        /// Sentences of this type can only be constructed in higher layers.
        /// </summary>
        /// <param name="sentence"></param>
        public FRCMD(Sentence sentence) : base(sentence) {
            // CmdBase parsing accepts both $FRCMD and $FRRET, so this restricts the type to
            // commands. Note that FRCMD(user, cmd) with no parameters binds to the two-argument
            // constructor and builds a Nmea command that counts added sentences, not an empty
            // Inline one.
            if (NmeaCmd != "$FRCMD") {
                throw new NmeaFormatException("Not a $FRCMD sentence");
            }
        }
        /// <summary>
        /// Constructs a sentence including all possible paremters.
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strCommand">Command</param>
        /// <param name="arrParams">Inline parameters</param>
        public FRCMD(string strUsername, string strCommand, params string[] arrParams)
            : base("$FRCMD", strUsername, strCommand, arrParams) {
        }

        /// <summary>
        /// Constructs a sentence for a (sentence) command.
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strCommand">Command</param>
        /// <param name="iSentenceCount">Number of sentences to send</param>
        public FRCMD(string strUsername, string strCommand, int iSentenceCount)
            : base("$FRCMD", strUsername, strCommand, iSentenceCount) {
        }

        /// <summary>
        /// Constructs a sentence command whose sentences are added later
        /// (<see cref="ParameterType.Nmea">Nmea</see>, counted as they are added).
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strCommand">Command</param>
        public FRCMD(string strUsername, string strCommand)
            : base("$FRCMD", strUsername, strCommand, 0) {
        }

        /// <summary>
        /// Constructs a command without username of the given parameter type whose parameters
        /// or sentences are added later.
        /// </summary>
        /// <param name="strCommand">Command</param>
        /// <param name="paramType">Parameter type</param>
        public FRCMD(string strCommand, ParameterType paramType)
            : base("$FRCMD", null, strCommand, paramType, 0, null) {
        }

        /// <summary>
        /// Constructs a command of the given parameter type whose parameters or sentences are
        /// added later.
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strCommand">Command</param>
        /// <param name="paramType">Parameter type</param>
        public FRCMD(string strUsername, string strCommand, ParameterType paramType)
            : base("$FRCMD", strUsername, strCommand, paramType, 0, null) {
        }

        /// <summary>
        /// Constructs a generic FRCMD sentece
        /// </summary>
        /// <param name="strUsername">Username</param>
        /// <param name="strCommand">Command</param>
        /// <param name="paramType">Parameter type</param>
        /// <param name="iSentenceCount">If <see cref="ParameterType.Nmea">Nmea</see>, the number of sentences</param>
        /// <param name="arrParams">Inline parameters</param>
        public FRCMD(string strUsername, string strCommand, ParameterType paramType,
            int iSentenceCount, params string[] arrParams)
            : base("$FRCMD", strUsername, strCommand, paramType, iSentenceCount, arrParams) {
        }
        #endregion

        #region (static) IsFRCMD() Methods

        /// <summary>
        /// Checks the sentence is of this type
        /// </summary>
        /// <param name="sentence">The sentence to examine</param>
        /// <returns>True if this sentence is of this type</returns>
        public static bool IsFRCMD(Sentence sentence) {
            // Null gives false. The command must match "$FRCMD" exactly, including the '$'.
            return sentence != null && sentence.GetCommand() == "$FRCMD";
        }
        #endregion        
    }
}
