namespace Privitix.Nmea {
    /// <summary>
    /// This sentence represents an error
    /// </summary>
    /// 
    /// <pre>
    /// $FRERR,(code),(text)
    /// </pre>
    /// 
    /// <para>
    /// Example (returned from command handler)
    /// </para>
    /// 
    /// <pre>
    /// $FRERR,NotSupported,Unknown command/action
    /// </pre>
    /// 
    public class FRERR : NmeaBase {

        /// <summary>
        /// Occurs when the current user doesn't have enough 
        /// permissions to execute the requested command or
        /// query.
        /// </summary>
        public static readonly string NoRights = "NoRights";

        /// <summary>
        /// Occurs when the login cretitentials is incorrect.
        /// </summary>
        public static readonly string LoginError = "LoginError";

        /// <summary>
        /// Occurs when a command cannot be executed due to
        /// unsupported factors in the server.
        /// </summary>
        public static readonly string CannotExecute = "CannotExecute";

        /// <summary>
        /// Occurs when the requested command or action is not supported.
        /// </summary>
        public static readonly string NotSupported = "NotSupported";

        /// <summary>
        /// Occurs when the server execution context is waiting for more
        /// information. This usually means that the additional information
        /// is to be sent immediately afterwards.
        /// </summary>
        public static readonly string Pending = "Pending";

        /// <summary>
        /// Code and message are kept as given; a code need not be one of the predefined values
        /// above.
        /// </summary>
        private string m_strCode = null;
        private string m_strMessage = null;

        #region Constructor(s)

        /// <summary>
        /// Constructs the sentence from source
        /// </summary>
        /// <param name="sentence">The source</param>
        public FRERR(Sentence sentence) : base(sentence) {
        }

        /// <summary>
        /// Constructs a sentence
        /// </summary>
        /// <param name="strCode">Gets the error code</param>
        /// <param name="strMessage">Gets the human readable message</param>
        public FRERR(string strCode, string strMessage) {
            m_strCode = strCode;
            m_strMessage = strMessage;
        }
        #endregion

        #region (static) IsFRERR() Method

        /// <summary>
        /// Determines if the sentence is of this kind
        /// </summary>
        /// <param name="sentence">The sentence to be examined</param>
        /// <returns>True if this sentence is of this type, otherwise false</returns>
        public static bool IsFRERR(Sentence sentence) {
            // Null gives false. The whole command, including the '$', is compared.
            return sentence != null && sentence.GetCommand() == "$FRERR";
        }
        #endregion

        #region Poperty(s)

        /// <summary>
        /// Gets the error code. This could be one of the predefined
        /// values given in this class.
        /// </summary>
        public virtual string Code {
            get {
                return m_strCode;
            }
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public virtual string Message {
            get {
                return m_strMessage;
            }
        }
        #endregion

        #region FRERR Sentence

        /// <summary>
        /// Builds the sentence for this message
        /// </summary>
        /// <returns></returns>
        protected override Sentence BuildSentence() {
            SentenceBuilder sb = new SentenceBuilder();
            sb.SetCommand("$FRERR");
            // Field positions match what ParseSentence reads: 1 is the code, 2 is the message.
            sb.SetField(1, m_strCode);
            sb.SetField(2, m_strMessage);

            return sb.ToSentence();

        }

        /// <summary>
        /// Pare the sentence for local members
        /// </summary>
        /// <param name="sentence">The sentence to be parsed</param>
        protected override void ParseSentence(Sentence sentence) {
            // This check uses GetCommand(5) against the bare name, whereas IsFRERR compares the
            // full "$FRERR".
            if (sentence.GetCommand(5) != "FRERR") {
                throw new NmeaFormatException("Not a $FRERR sentence");
            }

            m_strCode = sentence.GetField(1);
            m_strMessage = sentence.GetField(2);
        }
        #endregion

    }
}
