using System.Xml;
using System.Collections;

namespace Privitix.Nmea {
    //
    // FRCMD sentence
    //
    //
    /// <summary>
    /// The abstract class used to derive all concrete FRCMD sentences like
    /// getServers, sendNmea and sendSentence.
    /// 
    /// e.g. the FRCMD.Username propert contains the user identity
    /// </summary>
    public abstract class CmdBase : NmeaBase {
        #region Variables(s)

        /// <summary>
        /// The parameter type relates to the
        /// way on how to "calculate" the number of parameters
        /// that exist in this command
        /// </summary>
        private ParameterType m_paramType = ParameterType.Inline;  // Inline parameters

        /// <summary>
        /// Inline paramters
        /// </summary>
        private string[] m_arrParams = null;

        /// <summary>
        /// The username provided with this command where
        /// the appID is attached to the domain.
        /// 
        /// E.g. as in *_FRMI_P, appID will be "FRMI" and
        /// the domain will be "" (no domain).
        /// </summary>
        private string m_strUsername = null;

        /// <summary>
        /// The command requested/acknowledged for
        /// </summary>
        private string m_strCommand = null;

        /// <summary>
        /// Number of parameters
        /// </summary>
        private int m_iParameterCount = 0;

        /// <summary>
        /// Number of sentence parameters to follow
        /// </summary>
        private int m_iSentenceCount = 0;

        /// <summary>
        /// Added sentence count
        /// </summary>
        private int m_iAddedSentenceCount = 0;

        /// <summary>
        /// The sentence string representing this command.
        /// </summary>
        private string m_strNmeaCmd = null;

        /// <summary>
        /// List of sentences (if any)
        /// </summary>
        private ArrayList m_listSentences = null;

        /// <summary>
        /// Routing information (if any)
        /// </summary>
        private ROUTE m_route = null;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Base representation. Never intended to be constructed other than in 
        /// derived classes.
        /// </summary>
        /// <param name="sentence">Sentence containing all fields</param>
        protected CmdBase(Sentence sentence)
            : base(sentence) {
        }

        /// <summary>
        /// Base class constructor for sending inline NMEA commands
        /// </summary>
        /// <param name="strNmeaCmd">Sentence cmd ($FRCMD or $FRRET)</param>
        /// <param name="strUsername">The username</param>
        /// <param name="strCommand">The command identifier</param>
        /// <param name="arrParams">The inline argument array</param>
        protected CmdBase(string strNmeaCmd, string strUsername, string strCommand,
            string[] arrParams) {

            m_strNmeaCmd = strNmeaCmd;
            m_strUsername = strUsername;
            m_strCommand = strCommand;
            m_paramType = ParameterType.Inline;
            m_arrParams = arrParams;
            // A null parameter array counts as zero parameters.
            m_iParameterCount = (arrParams != null) ? arrParams.Length : 0;
        }

        /// <summary>
        /// Base class constructor for sending NMEA commands
        /// </summary>
        /// <param name="strNmeaCmd">sentence cmd ($FRCMD or $FRRET)</param>
        /// <param name="strUsername">The username</param>
        /// <param name="strCommand">The command hash</param>
        /// <param name="paramType">The parameter of type enum ParameterType</param>
        /// <param name="iSentenceCount">The number of sentence parameters</param>
        /// <param name="arrParams">The array of inline parameters</param>
        protected CmdBase(string strNmeaCmd, string strUsername, string strCommand,
            ParameterType paramType, int iSentenceCount, string[] arrParams) {

            m_strNmeaCmd = strNmeaCmd;
            m_strUsername = strUsername;
            m_strCommand = strCommand;
            m_paramType = paramType;
            // The sentence count is kept only for Nmea; for Inline it is always 0. A zero count
            // for Nmea means the count comes from the AddSentence calls made before the sentence
            // is built.
            m_iSentenceCount = (paramType == ParameterType.Nmea) ? iSentenceCount : 0;
            m_iParameterCount = (arrParams != null) ? arrParams.Length : 0;
            m_arrParams = arrParams;
        }

        /// <summary>
        /// Base class constructor for sending sentences
        /// </summary>
        /// <param name="strNmeaCmd">sentence cmd ($FRCMD or $FRRET)</param>
        /// <param name="strUsername">The username</param>
        /// <param name="strCommand">The command hash</param>
        /// <param name="iSentenceCount">The number of sentence parameters</param>
        protected CmdBase(string strNmeaCmd, string strUsername,
            string strCommand, int iSentenceCount)
            : this(strNmeaCmd, strUsername, strCommand,
            ParameterType.Nmea, iSentenceCount, null) {
        }

        #endregion

        #region Properties(s)

        /// <summary>
        /// Gets the sentence of the command.
        /// </summary>
        public string NmeaCmd {
            get {
                return m_strNmeaCmd;
            }
        }

        /// <summary>
        /// Gets the username from this sentence
        /// </summary>
        public string Username {
            get {
                return m_strUsername;
            }
        }

        /// <summary>
        /// Gets the command from this sentence
        /// </summary>
        public string Command {
            get {
                return m_strCommand;
            }
        }

        /// <summary>
        /// Gets the parameter type
        /// </summary>
        public ParameterType ParameterType {
            get {
                return m_paramType;
            }
        }

        /// <summary>
        /// Gets the number of parameters that follow
        /// this sentence. If the parametertype is of type Nmea,
        /// then the actual parameters following this sentence
        /// is always one less than this number.
        /// </summary>
        public int ParameterCount {
            get {
                return m_iParameterCount;
            }
        }

        /// <summary>
        /// Gets the number of sentences that follows this
        /// command if the ParameterType is of type >ParameterType.Nmea< 
        /// </summary>
        /// <remarks>
        /// The length of this array is
        /// given in the third position of the sentence.
        /// </remarks>
        public int SentenceCount {
            get {
                // A zero explicit count falls back to the number of sentences added so far.
                return (m_iSentenceCount == 0) ? m_iAddedSentenceCount : m_iSentenceCount;
            }
        }

        /// <summary>
        /// Gets the number of sentences that where added
        /// using the AddSentence(x) method.
        /// </summary>
        protected int AddedSentenceCount {
            get {
                return m_iAddedSentenceCount;
            }
        }

        #endregion

        /// <summary>
        /// Gets a parameter string with the given index
        /// </summary>
        /// <param name="iIndex">The parameter index</param>
        /// <returns>The string object parameter at the given position</returns>
        public string GetParameter(int iIndex) {
            // Fields are: 0 command, 1 username, 2 command name, 3 parameter type, 4 sentence
            // count (Nmea only), then the inline parameters. E.g. parameter 0 is field 4 for
            // Inline and field 5 for Nmea.
            int iMod = (m_paramType == ParameterType.Nmea) ? 1 : 0;
            return ToSentence().GetField(iIndex + iMod + 4);
        }

        /// <summary>
        /// Gets the sentence argument with specified index
        /// </summary>
        /// <param name="iIndex">The sentence index</param>
        /// <returns>GetSentenceArgument with mathing index, or null</returns>
        public Sentence GetSentenceArgument(int iIndex) {
            Sentence s = null;
            if (m_listSentences != null) {
                // Negative or out-of-range indexes, and commands without sentences, give null.
                if ((iIndex >= 0) && (iIndex < m_listSentences.Count)) {
                    s = (Sentence)m_listSentences[iIndex];
                }
            }
            return s;
        }

        /// <summary>
        /// Gets a sentence containing the error code and human readable 
        /// string (in any language), or the actual data.
        /// In cases where the user wants to retrieve last positions, many nmeas can be expected.
        /// </summary>
        /// <param name="iIndex">
        /// The position of the sentence to retrieve. The first sentence (index 0)
        /// will always be of the error format, hence the actual data will be located
        /// at index 1 and later
        /// </param>
        /// <returns>The sentence at the given index, or null. For >ParameterType.Inline<, 
        /// the position of the inline parameters is not included in the sentence.</returns>
        public Sentence ToSentence(int iIndex) {
            Sentence s = null;
            // With a route, index 0 is the route sentence, 1 this command, and 2 onwards the
            // sentence arguments; without a route everything moves down by one. E.g. argument 0 is
            // index 2 with a route and index 1 without.
            if (m_route != null) {
                if (iIndex == 0) {
                    s = m_route.ToSentence();
                } else if (iIndex == 1) {
                    s = ToSentence();
                } else {
                    s = GetSentenceArgument(iIndex - 2);
                }
            } else {
                if (iIndex == 0) {
                    s = ToSentence();
                } else {
                    s = GetSentenceArgument(iIndex - 1);
                }
            }

            return s;
        }

        #region XML Serialization

        /// <summary>
        /// Writes this instance to an XmlWriter.
        /// </summary>
        /// <param name="xmlWriter">the xml writer</param>
        public void ToXML(XmlWriter xmlWriter) {
            // Anything other than "$FRCMD" is written as "ret".
            xmlWriter.WriteStartElement((this.NmeaCmd == "$FRCMD") ? "cmd" : "ret");
            // Command name
            xmlWriter.WriteStartAttribute("name", null);
            xmlWriter.WriteString(Command);
            xmlWriter.WriteEndAttribute();

            // Write the inline parameters
            if (ParameterCount > 0) {
                for (int a = 0; a < ParameterCount; a++) {
                    string strParam = GetParameter(a);    // Inline Argument
                    // Empty parameters get no attribute, but the names keep their position, e.g.
                    // a0 and a2 with a1 absent.
                    if (strParam != "") {
                        xmlWriter.WriteStartAttribute("a" + a, null);
                        xmlWriter.WriteString(strParam);
                        xmlWriter.WriteEndAttribute();
                    }
                }
            }

            // Write all the sentence parameters
            for (int a = 0; a < SentenceCount; a++) {
                xmlWriter.WriteStartElement("nmea");
                // A stored sentence is expected for every index below SentenceCount.
                Sentence sarg = GetSentenceArgument(a);
                for (int i = 0; i < sarg.FieldCount; i++) {
                    xmlWriter.WriteStartElement("d");
                    xmlWriter.WriteString(sarg.GetField(i));
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Builds a sentence containing this instance
        /// </summary>
        /// <returns>The sentence from this instance</returns>
        protected override Sentence BuildSentence() {
            SentenceBuilder sb = new SentenceBuilder();
            sb.SetCommand(m_strNmeaCmd);
            sb.SetField(1, m_strUsername);
            sb.SetField(2, m_strCommand);
            sb.SetField(3, ParamTypeField);

            int iShift = 0;
            if (m_paramType == ParameterType.Nmea) {
                // The resolved count is written back. Once a nonzero count is built, later
                // AddSentence calls no longer change SentenceCount.
                m_iSentenceCount = (m_iSentenceCount == 0) ? m_iAddedSentenceCount : m_iSentenceCount;
                iShift = 1;
                sb.SetField(4, m_iSentenceCount);
            }

            for (int a = 0; a < m_iParameterCount; a++) {
                // Parameters are placed in the same fields that GetParameter reads.
                sb.SetField(a + iShift + 4, m_arrParams[a]);
            }

            return sb.ToSentence();
        }

        /// <summary>
        /// Instance property of the current parameter type setting.
        /// </summary>
        protected virtual string ParamTypeField {
            get {
                // The enum names "Inline" and "Nmea" are exactly what ParseSentence accepts.
                return m_paramType.ToString();
            }
        }

        #region Parse Members

        /// <summary>
        /// Constructs this instance from a sentence.
        /// </summary>
        /// <param name="sentence">The sentence containing all fields</param>
        /// <remarks>The field index starts and 1 as 0 is alerady known
        /// given by the constructor</remarks>
        /// <exception cref="NmeaFormatException">
        /// Thrown if the sentence is of incorrect format
        /// </exception>
        protected override void ParseSentence(Sentence sentence) {
            try {
                // Local fields
                m_strNmeaCmd = sentence.GetCommand();

                // Sanity check
                if (m_strNmeaCmd != "$FRCMD" && m_strNmeaCmd != "$FRRET") {
                    // Both command and return sentences are accepted here; FRCMD narrows this to
                    // commands.
                    throw new NmeaFormatException("Not a $FRCMD or $FRRET sentence");
                }

                m_strUsername = sentence.GetField(1);
                m_strCommand = sentence.GetField(2);

                // The parameter type (must be a string)
                string strParamType = sentence.GetField(3);
                switch (strParamType) {
                    case "Inline":
                        m_paramType = ParameterType.Inline;
                        break;
                    case "Nmea":
                        m_paramType = ParameterType.Nmea;
                        break;
                    // A missing or empty type field is read as Inline.
                    case "":
                        m_paramType = ParameterType.Inline;
                        break;
                    case null:
                        m_paramType = ParameterType.Inline;
                        break;
                    default:
                        throw new NmeaFormatException("Unknown ParameterType " + strParamType);
                }

                // Parse sentence parameters (if any)
                int iShift = 0;
                if (m_paramType == ParameterType.Nmea) {
                    iShift = 1;
                    // Parsing only records the counts. Parameters are read later from the sentence
                    // through GetParameter, and no sentence arguments are stored.
                    m_iSentenceCount = Parser.ParseNmeaInt(sentence.GetField(4));
                }
                // E.g. a Nmea sentence with fields 0 to 6 has 7 fields and 7 - 4 - 1 = 2 inline
                // parameters.
                m_iParameterCount = sentence.FieldCount - 4 - iShift; // Num Params

            } catch (System.Exception ex) {

                // Every failure, including the format errors above, is rethrown as
                // NmeaFormatException with the sentence text appended.
                throw new NmeaFormatException(ex.ToString() + " " + sentence); // Rethrow
            }
        }

        #endregion
        #region Additions

        /// <summary>
        /// Augments the parameter list with a given string argument
        /// </summary>
        /// <param name="strParam">The parameter to be augmented</param>
        /// <remarks>This method is always available for the 
        /// implementor.</remarks>
        protected virtual void AddParameter(string strParam) {
            // Each call copies into an array one element longer, so adding n parameters copies
            // about n²/2 elements. A null string is stored as is.
            string[] tmp = new string[(m_arrParams != null) ? m_arrParams.Length + 1 : 1];
            for (int a = 0; a < tmp.Length - 1; a++) {
                tmp[a] = m_arrParams[a];
            }
            tmp[tmp.Length - 1] = strParam;
            m_iParameterCount = tmp.Length;
            m_arrParams = tmp;
        }

        /// <summary>
        /// Augments the parameter list with an INT parameter
        /// </summary>
        /// <param name="iParam">The parameter to be augmented</param>
        /// <remarks>This method is always available for the 
        /// implementor.</remarks>
        protected void AddParameter(int iParam) {
            AddParameter(iParam.ToString());
        }

        /// <summary>
        /// Augments the parameter list with a boolean parameter
        /// </summary>
        /// <param name="bParam">The parameter to be augmented</param>
        /// <remarks>The value is written as "1" or "0".</remarks>
        protected void AddParameter(bool bParam) {
            AddParameter((bParam) ? "1" : "0");
        }

        /// <summary>
        /// Augments the sentence list with a NMEA sentence
        /// </summary>
        /// <param name="typedSentence">The NMEA sentence to be added</param>
        protected virtual void AddSentence(NmeaBase typedSentence) {
            if (typedSentence != null) {
                // Null is ignored; the typed sentence is converted once, when it is added.
                AddSentence(typedSentence.ToSentence());
            }
        }

        /// <summary>
        /// Augments the sentence list with a NMEA sentence
        /// </summary>
        /// <param name="sentence">The NMEA sentence to be added</param>
        protected virtual void AddSentence(Sentence sentence) {
            if (sentence != null) {
                if (m_listSentences == null) {
                    m_listSentences = new ArrayList();
                }
                m_listSentences.Add(sentence);
                // Only non-null sentences are counted.
                m_iAddedSentenceCount++;
            }
        }

        /// <summary>
        /// Sets the route for this command. This method makes this command
        /// construct a multi part sentence (please use this method with care)
        /// </summary>
        /// <param name="route"></param>
        protected void SetRoute(ROUTE route) {
            // A route takes index 0 of ToSentence(int) and shifts every other index up by one.
            m_route = route;
        }
        #endregion
    }
}
