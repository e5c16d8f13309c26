namespace Privitix.Nmea
{
	using System.Collections;
	using System;
	using System.Xml;

	/// <summary>
	/// Base class for the command sentence, $FRCMD and $FRRET. Some methods are
	/// protected since the methods are meant to be constructed by constructor and
	/// then never changed.
	/// </summary>
	public abstract class CmdBase : NmeaBase
	{
		/// <summary>
		/// Stays Inline unless set otherwise; a parsed sentence with an empty type field also maps
		/// to Inline.
		/// </summary>
		private ParameterType	m_paramType			= ParameterType.Inline;

		private string[]		m_arrParams			= null;
		private string			m_strUsername		= null;
		private string			m_strCommand		= null;
		private int				m_iParameterCount	= 0;
		/// <summary>
		/// Declared number of sentence arguments; 0 means the number added through AddSentence is
		/// used instead.
		/// </summary>
		private int				m_iSentenceCount	= 0;
		private int				m_iAddedSentenceCount= 0;
		
		private string			m_strNmeaCmd		= null;
		private ArrayList		m_listSentences		= null;
		/// <summary>
		/// When set, the route sentence comes before this command in the ToSentence(int) numbering.
		/// </summary>
		private ROUTE			m_route				= null;

		/// <summary>Ask by subclass parsing a Sentence</summary>
		/// <param name="sentence">Sentence to parse</param>
		protected CmdBase(Sentence sentence) : base(sentence)
		{
		}
		
		/// <summary>
		/// Creates a command with n number of string parameters
		/// </summary>
		/// <param name="strNmeaCmd">$FRCMD, or $FRRET</param> <param name="strUsername">The username</param> <param name="strCommand">The command name</param> <param name="arrParams">Parameters</param>
        protected CmdBase(string strNmeaCmd, string strUsername, string strCommand, string[] arrParams)
		{
			m_strNmeaCmd		= strNmeaCmd;
			m_strUsername		= strUsername;
			m_strCommand		= strCommand;

			m_paramType			= ParameterType.Inline;
			m_arrParams			= arrParams;
			m_iParameterCount	= (arrParams != null)?arrParams.Length:0;
		}

		/// <summary>
		/// Creates a command with n number of string parameters
		/// </summary>
		/// <param name="strNmeaCmd">$FRCMD, or $FRRET</param> <param name="strUsername">The username</param> <param name="strCommand">The command name</param> <param name="arrParams">Parameters</param>
        protected CmdBase(string strNmeaCmd, string strUsername, string strCommand, ParameterType paramType, int iSentenceCount, string[] arrParams)
		{
			m_strNmeaCmd		= strNmeaCmd;
			m_strUsername		= strUsername;
			m_strCommand		= strCommand;

			m_paramType			= paramType;
			// The sentence count is kept only for Nmea parameters; Inline commands always start at
			// 0.
			m_iSentenceCount	= (paramType == ParameterType.Nmea)?iSentenceCount:0;
			m_iParameterCount	= (arrParams != null)?arrParams.Length:0;
			m_arrParams			= arrParams;
		}		
	
		/// <summary>
		/// Creates a command that takes <see cref="NmeaBase"> additional <b>sentences</b> 
		/// as argument</see>. The
		/// position report message $FRPOS is a good example.
		/// </summary>
		/// <param name="strNmeaCmd">$FRCMD, or $FRRET</param>
		/// <param name="strUsername">The username</param> <param name="strCommand">The command name</param>
		/// <param name="iSentenceCount">Number of sentences</param>
        protected CmdBase(string strNmeaCmd, string strUsername, string strCommand, int iSentenceCount) : this ( strNmeaCmd, strUsername, strCommand, ParameterType.Nmea, iSentenceCount, null )
		{
		}

		/// <summary>
		/// Gets the NMEA sentence this object represents (either FRCMD or FRRET)
		/// </summary>
		public string NmeaCmd
		{
			get {	return m_strNmeaCmd;	}
		}

		public string Username
		{
			get { return m_strUsername;	}
		}
		
		public string Command
		{
			get { return m_strCommand;	}
		}

		public Privitix.Nmea.ParameterType ParameterType
		{
			get { return m_paramType; }
		}

		public int ParameterCount
		{
			get {	return m_iParameterCount;	}
		}

		public int SentenceCount
		{
			// A declared count of 0 falls back to the number of sentences added so far.
			get { return (m_iSentenceCount==0)?m_iAddedSentenceCount:m_iSentenceCount;	}
		}

		protected int AddedSentenceCount
		{
			get	{ return m_iAddedSentenceCount; }
		}

		public string GetParameter(int iIndex)
		{
			// Nmea commands carry the sentence count in field 4, which pushes the parameters one
			// field right: parameter 0 is field 4 for Inline and field 5 for Nmea.
			int iOffset = (m_paramType == ParameterType.Nmea)?1:0;

			return ToSentence().GetField(iIndex + iOffset + 4);
		}

		public Sentence GetSentenceArgument(int iIndex)
		{
			Sentence sen = null;

			if(m_listSentences != null)
			{
				if(iIndex >= 0 && iIndex < m_listSentences.Count)
				{
					sen = (Sentence)m_listSentences[iIndex];
				}
			}

			return sen;
		}

		/// <summary>
		/// Index 0 is the route sentence if a route is set, then this command, then the sentence
		/// arguments in the order added. With a route, index 3 is sentence argument 1. Indices past
		/// the end give null.
		/// </summary>
		public Sentence ToSentence(int iIndex)
		{
			Sentence sen = null;

			if(m_route != null)
			{
				if(iIndex == 0)
				{
					sen = m_route.ToSentence();
				}
				else if(iIndex == 1)
				{
					sen = ToSentence();
				}
				else
				{
					sen = GetSentenceArgument(iIndex-2);
				}
			}
			else
			{
				if(iIndex == 0)
				{
					sen = ToSentence();
				}
				else
				{
					sen = GetSentenceArgument(iIndex-1);
				}
			}

			return sen;
		}

		public void ToXML(XmlWriter xmlWriter)
		{
			// Any command other than $FRCMD is written as a "ret" element.
			xmlWriter.WriteStartElement(NmeaCmd=="$FRCMD"?"cmd":"ret");

			xmlWriter.WriteStartAttribute("name", null);
			xmlWriter.WriteString(Command);
			xmlWriter.WriteEndAttribute();

			if(ParameterCount > 0)
			{
				for(int i=0; i<ParameterCount; i++)
				{
					string strParam = GetParameter(i);
					// Empty parameters are left out, but the attribute name keeps the parameter
					// index, so a0 and a2 can appear without a1.
					if(strParam != "")
					{
						xmlWriter.WriteStartAttribute("a" + i, null);
						xmlWriter.WriteString(strParam);
						xmlWriter.WriteEndAttribute();
					}
				}
			}

			// Each sentence argument becomes an nmea element with one d child per field.
			for(int i=0; i<SentenceCount; i++)
			{
				xmlWriter.WriteStartElement("nmea");
				Sentence sentence = GetSentenceArgument(i);
				for(int j=0; j<sentence.FieldCount; j++)
				{
					xmlWriter.WriteStartElement("d");
					xmlWriter.WriteString(sentence.GetField(j));
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}

		protected override Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder();
			// Create a command sentence
			sb.SetCommand(m_strNmeaCmd);
			// Set username
			sb.SetField(1, m_strUsername);
			sb.SetField(2, m_strCommand);
			sb.SetField(3, ParamTypeField);
			int iOffset = 0;
			// If Nmea type parameters, set number of sentences
			if(m_paramType == ParameterType.Nmea)
			{
				// A declared count of 0 is fixed here to the number added so far, so sentences
				// added later no longer change SentenceCount.
				m_iSentenceCount = (m_iSentenceCount == 0)?m_iAddedSentenceCount:m_iSentenceCount;
				iOffset = 1;
				sb.SetField(4, m_iSentenceCount);
			}
			// Set the parameters
			for(int i=0; i<m_iParameterCount; i++)
			{
				// Parameters follow the header fields 1 to 3 and, for Nmea, the count in field 4.
				sb.SetField(i+iOffset+4, m_arrParams[i]);
			}
			return sb.ToSentence();
		}

		protected virtual string ParamTypeField
		{
			get {	return m_paramType.ToString();	}
		}

		protected override void ParseSentence(Sentence sentence)
		{
			try 
			{
				m_strNmeaCmd = sentence.GetCommand();
				if(m_strNmeaCmd != "$FRCMD" && m_strNmeaCmd != "$FRRET")
				{
					throw new NmeaFormatException("Not a $FRCMD or $FRRET sentence");
				}
				m_strUsername = sentence.GetField(1);
				m_strCommand = sentence.GetField(2);
				string strType = sentence.GetField(3);
				// Null and empty type fields are treated as Inline; any other unknown text fails
				// the parse.
				switch(strType)
				{
					case "Inline":
						m_paramType = ParameterType.Inline;
						break;
					case "Nmea":
						m_paramType = ParameterType.Nmea;
						break;
					case null:
					case "":
						m_paramType = ParameterType.Inline;
						break;
					default:
						throw new NmeaFormatException("Unknown ParameterType " + strType);
				}

				// Offset for parameters after nmea sentences arg. field?	
				int iOffset = 0;
				if(m_paramType == ParameterType.Nmea)
				{
					iOffset = 1;
					// Number of sentence arguments
					m_iSentenceCount = Parser.ParseNmeaInt(sentence.GetField(4));
				}
				// Number of parameters
				m_iParameterCount = sentence.FieldCount-4-iOffset;
			}
			catch(Exception e)
			{
				// Every failure, including the format checks above, is rethrown as
				// NmeaFormatException with the full exception text and the sentence.
				throw new NmeaFormatException(e.ToString() + " " + sentence);
			}
		}

		protected virtual void AddParameter(string strParam)
		{
			// Grows the array by one on each call by copying the existing entries, and keeps
			// ParameterCount equal to its length.
			string[] arrTo = new string[m_arrParams!=null?m_arrParams.Length+1:1];
			for(int i=0; i<arrTo.Length-1; i++)
			{
				arrTo[i] = m_arrParams[i];
			}
			arrTo[arrTo.Length-1] = strParam;

			m_iParameterCount = arrTo.Length;
			m_arrParams = arrTo;
		}

		protected void AddParameter(int iParam)
		{
			AddParameter(iParam.ToString());
		}

		protected void AddParameter(bool bParam)
		{
			AddParameter(bParam?"1":"0");
		}

		protected virtual void AddSentence(NmeaBase typedSentence)
		{
			// Null sentences are ignored, so they never add to the count.
			if(typedSentence != null)
			{
				AddSentence(typedSentence.ToSentence());
			}
		}

		protected virtual void AddSentence(Sentence sentence)
		{
			if(sentence != null)
			{
				if(m_listSentences == null)
				{
					m_listSentences = new ArrayList();
				}
				m_listSentences.Add(sentence);
				// Stays equal to the list size, since only non-null sentences reach here.
				++m_iAddedSentenceCount;
			}
		}

		protected virtual void SetRoute(ROUTE route)
		{
			m_route = route;
		}
	}
}
