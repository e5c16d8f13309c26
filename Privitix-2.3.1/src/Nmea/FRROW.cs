/*
 * Represents a $FRROW table row whose values occupy fields 1 onward, so column i is field i+1. A
 * row is built from an object array, with each value written through ToString, or parsed from a
 * received sentence. When parsed, two FRSCH sentences can optionally name and type the columns.
 * Values are read back from the sentence, not from the array.
 */
namespace Privitix.Nmea
{
	using System;

	public class FRROW : NmeaBase
	{
		private object[]	m_arrValues	= null;
		private Privitix.Nmea.FRSCH	m_schColumnNames = null;
		private Privitix.Nmea.FRSCH	m_schColumnTypes = null;
		
		public FRROW(object[] arrValues)
		{
			m_arrValues = arrValues;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRROW(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		/// <param name="schColumnsNames"></param>
		/// <param name="schColumnTypes"></param>
		/// <exception cref="ArgumentException">Wrong type of FRSCH sentence passed</exception>
		public FRROW(Sentence sentence, Privitix.Nmea.FRSCH schColumnsNames, Privitix.Nmea.FRSCH schColumnTypes) : base(sentence)
		{
			// The base constructor has already parsed the sentence when these schema type checks
			// run.
			if(schColumnsNames != null && schColumnsNames.FRSCHType != Privitix.Nmea.FRSCHType.ColumnNames)
			{
				throw new ArgumentException("Column names sentence not of type column names");
			}
			if(schColumnTypes != null && schColumnTypes.FRSCHType != Privitix.Nmea.FRSCHType.ColumnTypes)
			{
				throw new ArgumentException("Column types sentence not of type column type");
			}
			m_schColumnNames = schColumnsNames;
			m_schColumnTypes = schColumnTypes;
		}

		public static bool IsFRROW(Sentence sentence)
		{
			return ( sentence != null ? sentence.GetCommand() == "$FRROW" : false );
		}

		public int ColumnCount
		{
			// Field 0 holds the command, so a row of three values has four fields and three
			// columns.
			get {	return ToSentence().FieldCount-1;	}
		}

		/// <exception cref="InvalidOperationException">FRSCH of type
		/// column names is not set</exception>
		public string GetField(string strColumnName)
		{
			if(m_schColumnNames == null)
			{
				throw new InvalidOperationException("FRSCH for column names not set");
			}
			// An unknown column name gives index -1, which fails the range check in GetField(int)
			// and returns null.
			return GetField(m_schColumnNames.GetColumnIndex(strColumnName));
		}

		public string GetField(int iIndex)
		{
			string strRet = null;
			if(iIndex >= 0 && iIndex < ColumnCount)
			{
				strRet = ToSentence ().GetField ( iIndex+1 );
			}
			
			return strRet;
		}

		protected override Privitix.Nmea.Sentence BuildSentence()
		{
			SentenceBuilder sb = new SentenceBuilder ();
			sb.SetCommand ( "$FRROW" );
			if(m_arrValues != null)
			{
				for(int i=0; i<m_arrValues.Length; i++)
				{
					sb.SetField ( i+1, m_arrValues[i] != null ? m_arrValues[i].ToString () : null);
				}
			}
			return sb.ToSentence ();
		}

		protected override void ParseSentence(Privitix.Nmea.Sentence sentence)
		{
			// Only the command is checked; no values are copied out here.
			if(!IsFRROW(sentence))
			{
				throw new Privitix.Nmea.NmeaFormatException("Not a FRROW sentence");	
			}
		}
	}
}
