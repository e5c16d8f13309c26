using System.Text;

namespace Privitix.Nmea {
    //
    // FRLIN
    //

    /// <summary>
    /// The login NMEA sentence    
    /// <para />
    /// Note! The password sent through the FRLIN is (currently) transformed to an
    /// obfuscated version of the input. Please use "FRLIN.InvertString" to transform it.
    /// </summary>
    /// 
    /// <para />
    /// Format:
    /// <para />
    /// <pre>
    /// $FRLIN,(domain),(username),(obfuscated password),(application id)
    /// </pre>
    /// 
    public class FRLIN : NmeaBase {
        /// <summary>
        /// The password member holds the plain text; it is transformed only when the sentence is
        /// built or parsed.
        /// </summary>
        private string m_strDomain = null;  // Domain
        private string m_strUsername = null;// Username
        private string m_strPassword = null;// Password
        private int m_iAppID = 0;           // Application ID

        #region Constructors

        /// <summary>
        /// Construct the FRLIN instance from a sentence
        /// </summary>
        /// <param name="sentence"></param>
        public FRLIN(Sentence sentence) : base(sentence) {
        }

        /// <summary>
        /// Constructs a login sentence without a domain
        /// </summary>
        /// <param name="strUsername">The username</param>
        /// <param name="strPassword">The visible (not obfuscated) password</param>
        public FRLIN(string strUsername, string strPassword)
            : this(null, strUsername, strPassword) {
        }

        /// <summary>
        /// Constructs a login sentence with a domain
        /// </summary>
        /// <param name="strDomain">The domain</param>
        /// <param name="strUsername">The username</param>
        /// <param name="strPassword">The visible (not obfuscated) password</param>
        public FRLIN(string strDomain, string strUsername, string strPassword) {
            m_strDomain = strDomain;
            m_strUsername = strUsername;
            m_strPassword = strPassword;
        }

        /// <summary>
        /// Constructs a login sentence with a domain and an application ID
        /// </summary>
        /// <param name="strDomain">The domain</param>
        /// <param name="strUsername">The username</param>
        /// <param name="strPassword">The visible (not obfuscated) password</param>
        /// <param name="iAppID">The application ID</param>
        public FRLIN(string strDomain, string strUsername, string strPassword, int iAppID) {
            m_strDomain = strDomain;
            m_strUsername = strUsername;
            m_strPassword = strPassword;
            m_iAppID = iAppID;
        }
        #endregion
        #region IsFRLIN method

        /// <summary>
        /// Check if the sentence is of this type
        /// </summary>
        /// <param name="sentence">The sentence to examine</param>
        /// <returns>True if the sentence is of this type</returns>
        public static bool IsFRLIN(Sentence sentence) {
            return sentence != null && sentence.GetCommand() == "$FRLIN";
        }
        #endregion
        #region Poperty(s)

        /// <summary>
        /// Gets the domain text in a string format
        /// </summary>
        public virtual string Domain {
            get {
                return this.m_strDomain;
            }
        }

        /// <summary>
        /// Gets the username in a string format
        /// </summary>
        public virtual string Username {
            get {
                return this.m_strUsername;
            }
        }

        /// <summary>
        /// Gets the password in a string format
        /// </summary>
        public virtual string Password {
            get {
                return this.m_strPassword;
            }
        }

        /// <summary>
        /// Gets the application id
        /// </summary>
        public virtual int ApplicationID {
            get {
                return m_iAppID;
            }
        }
        #endregion
        #region Building/Parsing

        /// <summary>
        /// Builds the sentence that represents this message
        /// </summary>
        /// <returns>This sentence</returns>
        protected override Sentence BuildSentence() {
            SentenceBuilder sb = new SentenceBuilder();
            sb.SetCommand("$FRLIN");
            sb.SetField(1, m_strDomain);
            sb.SetField(2, m_strUsername);
            sb.SetField(3, InvertString(m_strPassword));
            // An application ID of 0 is left out, and parsing leaves 0 when field 4 is missing or
            // empty, so 0 means "no application ID" in both directions.
            if (m_iAppID != 0) {
                sb.SetField(4, m_iAppID);
            }
            return sb.ToSentence();
        }

        /// <summary>
        /// Parses this sentence into locale members
        /// </summary>
        /// <param name="sentence">Sentence of this any format</param>
        /// <exception cref="NmeaFormatException">
        /// Thrown if this sentence could not be read
        /// </exception>
        protected override void ParseSentence(Sentence sentence) {
            if (sentence.GetCommand(5) != "FRLIN") {
                throw new NmeaFormatException("Not a $FRLIN sentence");
            }

            m_strDomain = sentence.GetField(1);
            m_strUsername = sentence.GetField(2);
            // InvertString is its own inverse, so the same call undoes what BuildSentence applied.
            m_strPassword = InvertString(sentence.GetField(3));
            string appID = sentence.GetField(4);
            if (appID != null && appID != "") {
                // int.Parse throws on non-numeric text, and unlike in CmdBase that is not wrapped
                // in NmeaFormatException.
                m_iAppID = int.Parse(appID);
            }
        }
        #endregion
        #region Password Utilities
        /// <summary>
        /// Method that transforms the string
        /// </summary>
        /// <param name="strToInvert"></param>
        /// <returns></returns>
        public static string InvertString(string strToInvert) {
            // Null passes through as null; an empty string gives an empty string.
            if (strToInvert == null) return null;

            int iLength = strToInvert.Length;
            StringBuilder sb = new StringBuilder(iLength);
            // The loop walks from the end, so the output is reversed. Digits map d to 9-d,
            // lowercase a..z to Z..A and uppercase A..Z to z..a, while other characters stay
            // unchanged. E.g. "Ab3" becomes "6Yz", and "6Yz" becomes "Ab3" again.
            for (int i = iLength - 1; i >= 0; i--) {
                char ch = strToInvert[i];
                if (ch >= '0' && ch <= '9') {
                    sb.Append((char)('9' - (ch - '0')));
                } else if (ch >= 'a' && ch <= 'z') {
                    sb.Append((char)('Z' - (ch - 'a')));
                } else if (ch >= 'A' && ch <= 'Z') {
                    sb.Append((char)('z' - (ch - 'A')));
                } else {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}
