using System;
using System.Data;

namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling FROWs
	/// </summary>
	public class FRROW : NmeaBase
	{
		/// <summary>
		/// Constructs a new FROW
		/// </summary>
		/// <param name="arrValues">Values of the row</param>
		public FRROW(params object[] arrValues)
		{
			m_arrValues = arrValues;
		}

		/// <summary>
		/// Construct a new FROW
		/// </summary>
		/// <param name="sentence"></param>
		public FRROW(Sentence sentence) : base(sentence)
		{
		}
	
		/// <summary>
		/// Construct a new FROW
		/// </summary>
		/// <param name="sentence">The $FROW sentence</param>
		/// <param name="schColumnsNames">The $FRSCH sentence of type ColumnsNames</param>
		/// <param name="schColumnTypes">The $FRSCH sentence of type ColumnTypes, null may be given to ignore parsing type conversion.</param>
		public FRROW(Sentence sentence, FRSCH schColumnsNames, FRSCH schColumnTypes) : base(sentence)
		{
			if (schColumnsNames != null && schColumnsNames.FRSCHType != FRSCHType.ColumnNames)
			{
				throw new ArgumentException("Column names sentence not of type column names");
			}
			if (schColumnTypes != null && schColumnTypes.FRSCHType != FRSCHType.ColumnTypes)
			{
				throw new ArgumentException("Column types sentence not of type column type");
			}
			m_schColumnNames = schColumnsNames; 
			m_schColumnTypes = schColumnTypes;
		}

		/// <summary>
		/// static check if sentence is a FRROW.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRROW, false otherwise.</returns>
		public static bool IsFRROW(Sentence sentence)
		{
			return sentence != null ? sentence.GetCommand() == "$FRROW" : false;
		}

		/// <summary>
		/// Returns the number of columns in the row
		/// </summary>
		public int ColumnCount
		{
			// Field 0 is the command, so the column count is the field count minus one.
			get { return ToSentence().FieldCount - 1; }
		}

		/// <summary>
		/// Gets the value in the column with the given name
		/// </summary>
		/// <param name="strColumnName"></param>
		/// <returns>The value</returns>
		public string GetField(string strColumnName)
		{
			if (m_schColumnNames == null)
			{
				throw new InvalidOperationException("FRSCH for column names not set");
			}
			// An unknown name gives index -1, which GetField below turns into null rather than an
			// exception.
			return this.GetField(m_schColumnNames.GetColumnIndex(strColumnName));
		}
		
		/// <summary>
		/// Gets the value in the column at the given index
		/// </summary>
		/// <param name="iIndex"></param>
		/// <returns>The value</returns>
		public string GetField(int iIndex)
		{
			string strField = null;
			// Out-of-range indexes return null instead of throwing.
			if ((iIndex >= 0) && (iIndex < ColumnCount))
			{
				// Column index 0 is sentence field 1, since field 0 holds the command.
				strField = ToSentence().GetField(iIndex + 1);
			}
			return strField;
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			
			builder.SetCommand("$FRROW");
			if (m_arrValues != null)
			{
				for (int i = 0; i < m_arrValues.Length; i++)
				{
					// Null values are written as empty fields; everything else uses its ToString
					// form.
					builder.SetField(i + 1, m_arrValues[i] != null ? m_arrValues[i].ToString() : null);
				}
			}
			return builder.ToSentence();
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			// Only the command is checked; values are read lazily from the stored sentence.
			if (!IsFRROW(sentence))
			{
				throw new NmeaFormatException("Not a FRROW sentence");
			}
		}

		private object[] m_arrValues = null;
		private FRSCH m_schColumnNames = null;
		private FRSCH m_schColumnTypes = null;
	}
}
