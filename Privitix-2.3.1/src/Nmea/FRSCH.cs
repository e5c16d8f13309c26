/*
 * Represents a $FRSCH schema sentence that lists either column names or column types for FRROW
 * rows. Field 1 marks the kind, "0" for names and "1" for types, and the entries start at field 2.
 */
namespace Privitix.Nmea
{
	using System;

	public class FRSCH : NmeaBase
	{
		private string[]			m_arrNames		= null;
		private Type[]				m_arrType		= null;
		private FRSCHType			m_schType		= FRSCHType.Unknown;

		public FRSCH( string[] arrNames )
		{
			m_arrNames = arrNames;
			m_schType = FRSCHType.ColumnNames;
		}

		public FRSCH( Type[] arrTypes )
		{
			m_arrType = arrTypes;
			m_schType = FRSCHType.ColumnTypes;
		}

		public FRSCH( Sentence sentence ) : base(sentence)
		{
		}

		/// <summary>
		/// Sentence check
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns></returns>
		public static bool IsFRSCH(Sentence sentence)
		{
			return ( sentence != null ? sentence.GetCommand() == "$FRSCH" : false );
		}

		public FRSCHType FRSCHType
		{
			get { return m_schType; }
		}

		public int ColumnCount
		{
			// Two fields come before the entries: the command and the kind marker.
			get { return ToSentence().FieldCount-2; }
		}

		/// <exception cref="InvalidOperationException">Not ColumnNames type</exception>
		public int GetColumnIndex(string strColumnName)
		{
			if(m_schType != FRSCHType.ColumnNames)
			{
				throw new InvalidOperationException("This FRSCH sentence is not of ColumnName type");
			}
			int iRet = ToSentence().FindField(strColumnName);
			if(iRet != -1)
			{
				// Subtracting 2 turns a field index into the column index FRROW uses. For example,
				// with names id and name, "name" sits at field 3 and gives 1, which FRROW reads
				// from its field 2.
				iRet -= 2;
			}
			return iRet;
		}

		protected override Sentence BuildSentence()
		{
			SentenceBuilder	sb		= new SentenceBuilder();

			sb.SetCommand ( "$FRSCH" );
			if(m_arrNames != null)
			{
				sb.SetField ( 1, "0" );
				for(int i=0; i<m_arrNames.Length; i++)
				{
					sb.SetField ( i+2, m_arrNames[i] );
				}
			}
			if(m_arrType != null)
			{
				sb.SetField ( 1, "1" );
				for(int i=0; i<m_arrType.Length; i++)
				{
					// Type.ToString gives the full type name, such as System.Int32.
					sb.SetField ( i+2, m_arrType[i].ToString() );
				}
			}
			return sb.ToSentence ();
		}
		
		protected override void ParseSentence(Sentence sentence)
		{
			if(!IsFRSCH(sentence))
			{
				throw new NmeaFormatException("Not a FRSCH sentence");
			}
			string strType = sentence.GetField ( 1 );
			switch ( strType )
			{
				case "0":
					m_schType = FRSCHType.ColumnNames;
					break;
				case "1":
					m_schType = FRSCHType.ColumnTypes;
					break;
				// An unrecognized marker is not an error here; the schema just becomes Unknown,
				// which the FRROW constructor rejects in either role.
				default:
					m_schType = FRSCHType.Unknown;
					break;
			}
		}
	}
}
